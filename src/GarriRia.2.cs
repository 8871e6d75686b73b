using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace GarriRia
{
    // ============================================================ Modell ===

    public class Issue
    {
        public IssueKind Kind;
        public Severity Severity;
        public string Short;
        public string Text;
    }

    /// <summary>Einer der Einträge eines Ordners.</summary>
    public class Entry
    {
        public string Name;
        public bool IsDirectory;
        public Entry(string name, bool isDir) { Name = name; IsDirectory = isDir; }
    }

    public class Finding
    {
        /// <summary>Vollständiger Pfad in <b>Anzeigeform</b> (ohne das Präfix für lange Pfade).</summary>
        public string FullPath;
        public string Name;
        public string Parent;
        public bool IsDirectory;
        public int PathLength;

        public Severity Max
        {
            get { return Issues.Count == 0 ? Severity.Hinweis : Issues.Max(i => i.Severity); }
        }

        public string ShortText { get { return string.Join("; ", Issues.Select(i => i.Short)); } }
        public string LongText  { get { return string.Join(" ",  Issues.Select(i => i.Text)); } }

        /// <summary>Vorgeschlagener neuer Name, bereinigt und einzigartig im Ordner.</summary>
        public string Suggested;
        public string Note;   // Hinweis zum Vorschlag, z.B. "gekürzt, weil ..."
        public List<Issue> Issues = new List<Issue>();
    }

    public class ScanOptions
    {
        public bool UnusualChars;
        public bool Check255 = true;
        public bool Check260 = true;
        public bool Check400 = true;
        public int MaxFindings = 50000;
    }

    public class ScanResult
    {
        public List<Finding> Findings = new List<Finding>();
        public long Scanned;
        public bool Cancelled;
        public bool Truncated;
        public String Root;
        public List<String> Warnings = new List<String>();
    }

    // ===================================================== Pfad-Hilfen =====

    public static class Lp
    {
        public const string Prefix = @"\\?\";

        public static string ToLong(string p)
        {
            if (p.StartsWith(Prefix, StringComparison.Ordinal)) return p;
            if (p.StartsWith(@"\\", StringComparison.Ordinal))
                return @"\\?\UNC\" + p.Substring(2);
            return Prefix + p;
        }

        public static string ToDisplay(string p)
        {
            if (p.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase)) return @"\\" + p.Substring(8);
            if (p.StartsWith(Prefix, StringComparison.Ordinal)) return p.Substring(4);
            return p;
        }

        public static string Join(string dir, string name)
        {
            return dir.TrimEnd('\\') + "\\" + name;
        }

        public static string Leaf(string p)
        {
            int i = p.LastIndexOf('\\');
            return i < 0 ? p : p.Substring(i + 1);
        }

        public static string Parent(string p)
        {
            string t = p.TrimEnd('\\');
            int i = t.LastIndexOf('\\');
            if (i < 0) return "";
            if (i == 2 && t[1] == ':') return t.Substring(0, 3);   // C:\  bleibt C:\
            return t.Substring(0, i);
        }

        public static int Depth(string p) { return p.Count(c => c == '\\'); }

        public static bool Exists(string displayPath)
        {
            string lp = ToLong(displayPath);
            try { return File.Exists(lp) || Directory.Exists(lp); }
            catch { return false; }
        }

        /// <summary>Trennt bei Dateien die Endung ab, falls sie plausibel wirkt.</summary>
        public static string SplitExt(string name, out string ext)
        {
            int i = name.LastIndexOf('.');
            if (i > 0 && name.Length - i <= 12)
            {
                ext = name.Substring(i);
                return name.Substring(0, i);
            }
            ext = "";
            return name;
        }
    }

    // ============================================== Regeln: Namen prüfen ===

    public static class NameRules
    {
        public const int TargetMax = 250;

        /// <summary>Zeichen, die Windows in Namen nicht erlaubt. "/" und "\" können im Explorer gar nicht vorkommen und stehen zusätzlich hier.</summary>
        static readonly char[] Invalid = new char[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

        static readonly HashSet<string> Reserved = BuildReserved();

        static HashSet<string> BuildReserved()
        {
            var s = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string b in new string[] { "CON", "PRN", "AUX", "NUL", "CONIN$", "CONOUT$" })
                s.Add(b);
            for (int i = 0; i <= 9; i++)
            {
                s.Add("COM" + i.ToString());
                s.Add("LPT" + i.ToString());
            }
            s.Add("COM¹"); s.Add("COM²"); s.Add("COM³");   // hoch gestellte Ziffern
            s.Add("LPT¹"); s.Add("LPT²"); s.Add("LPT³");
            return s;
        }

        public static bool IsReserved(string name)
        {
            // Der Gerätename wird nur bis zum ersten Punkt betrachtet, auch mehrere
            // Endungen hintereinander und Leerzeichen davor machen ihn nicht unschädlich.
            int d = name.IndexOf('.');
            string basis = (d < 0 ? name : name.Substring(0, d)).TrimEnd(' ');
            return Reserved.Contains(basis);
        }

        static string Show(IEnumerable<char> cs)
        {
            return string.Join(" ", cs.Distinct().Select(c => "'" + c + "'"));
        }

        public static List<Issue> Detect(string name, ScanOptions o)
        {
            var list = new List<Issue>();

            var bad = name.Where(c => Array.IndexOf(Invalid, c) >= 0).ToList();
            if (bad.Count > 0)
                list.Add(new Issue
                {
                    Kind = IssueKind.InvalidChar, Severity = Severity.Fehler,
                    Short = "Unzulässiges Zeichen",
                    Text = "Der Name enthält Zeichen, die unter Windows in Namen nicht erlaubt sind: "
                         + Show(bad) + ". So etwas entsteht oft beim Kopieren von Linux, macOS, NAS-Laufwerken"
                         + " oder aus Archiven; viele Programme können solche Dateien dann nicht öffnen."
                });

            if (name.Any(c => c < 32))
                list.Add(new Issue
                {
                    Kind = IssueKind.ControlChar, Severity = Severity.Fehler,
                    Short = "Steuerzeichen",
                    Text = "Der Name enthält unsichtbare Steuerzeichen (zum Beispiel Zeilenumbruch oder"
                         + " Tabulator). Das kann Programme und Skripte durcheinanderbringen."
                });

            if (IsReserved(name))
                list.Add(new Issue
                {
                    Kind = IssueKind.ReservedName, Severity = Severity.Fehler,
                    Short = "Reservierter Name",
                    Text = "'" + name + "' beginnt mit einem von Windows reservierten Gerätenamen"
                         + " (CON, PRN, AUX, NUL, COM1 bis COM9, LPT1 bis LPT9)."
                         + " Auch mit Endung wie bei CON.txt lässt sich so ein Eintrag im Explorer oft weder"
                         + " öffnen noch löschen."
                });

            if (name.EndsWith(" ", StringComparison.Ordinal))
                list.Add(new Issue
                {
                    Kind = IssueKind.TrailingSpace, Severity = Severity.Fehler,
                    Short = "Leerzeichen am Ende",
                    Text = "Der Name endet mit einem Leerzeichen. Der Explorer und viele Programme schneiden es"
                         + " ab und finden den Eintrag dann nicht mehr; Kopieren und Synchronisieren schlagen"
                         + " häufig fehl."
                });
            else if (name.EndsWith(".", StringComparison.Ordinal))
                list.Add(new Issue
                {
                    Kind = IssueKind.TrailingDot, Severity = Severity.Fehler,
                    Short = "Punkt am Ende",
                    Text = "Der Name endet mit einem Punkt. Windows entfernt ihn normalerweise, Programme"
                         + " anderer Systeme legen ihn aber an. Der Eintrag wird dann oft nicht gefunden oder"
                         + " nicht synchronisiert."
                });

            if (name.StartsWith(" ", StringComparison.Ordinal))
                list.Add(new Issue
                {
                    Kind = IssueKind.LeadingSpace, Severity = Severity.Warnung,
                    Short = "Leerzeichen am Anfang",
                    Text = "Der Name beginnt mit einem Leerzeichen. Das fällt kaum auf, führt aber bei"
                         + " Sortierung, Skripten und Synchronisierung zu Überraschungen."
                });

            if (o != null && o.UnusualChars)
            {
                var odd = name.Where(c => "#%&{}~$".IndexOf(c) >= 0 || char.IsSurrogate(c)).ToList();
                if (odd.Count > 0)
                    list.Add(new Issue
                    {
                        Kind = IssueKind.UnusualChar, Severity = Severity.Hinweis,
                        Short = "Ungewöhnliche Zeichen",
                        Text = "Der Name enthält Zeichen (" + Show(odd.Where(c => !char.IsSurrogate(c)))
                             + (odd.Any(char.IsSurrogate) ? " und Sonderzeichen wie Emojis" : "")
                             + "), die in Web-Adressen, auf manchen Systemen oder in älteren Programmen"
                             + " Probleme machen können. Das ist nur ein Hinweis."
                    });
            }
            return list;
        }

        /// <summary>Prüft einen Namen, den Sie von Hand eingegeben haben. null heißt: in Ordnung.</summary>
        public static string CheckNewName(string n)
        {
            if (string.IsNullOrEmpty(n)) return "Der neue Name ist leer.";
            if (n.Length > 255) return "Der neue Name ist länger als 255 Zeichen.";
            var bad = Detect(n, null).Where(i => i.Severity >= Severity.Warnung).ToList();
            if (bad.Count > 0) return "Der neue Name ist selbst problematisch: " + bad[0].Short + ".";
            return null;
        }

        /// <summary>Macht einen Namen zulässig.</summary>
        public static string Sanitize(string name)
        {
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (c < 32) { sb.Append('_'); continue; }
                switch (c)
                {
                    case ':': sb.Append('-'); break;
                    case '"': sb.Append('\''); break;
                    case '*': sb.Append('_'); break;
                    case '?': sb.Append('_'); break;
                    case '|': sb.Append('-'); break;
                    case '<': sb.Append('('); break;
                    case '>': sb.Append(')'); break;
                    case '/': sb.Append('-'); break;
                    case '\\': sb.Append('-'); break;
                    default: sb.Append(c); break;
                }
            }
            string s = sb.ToString().TrimStart(' ').TrimEnd(' ', '.');
            if (s.Length == 0) s = "_";

            if (IsReserved(s))
            {
                // Erst am Gerätenamen direkt eingreifen, nicht am Ende, denn an die
                // endgültige Form kommt später noch eine Endung.
                int d = s.IndexOf('.');
                string basis = d < 0 ? s : s.Substring(0, d);
                string rest  = d < 0 ? "" : s.Substring(d);
                s = basis.TrimEnd(' ') + "_" + rest;
            }
            return s;
        }

        /// <summary>Kürzt einen Namen so weit, dass der Pfad nicht länger als max wird.</summary>
        public static string Shorten(string name, bool isDir, string parent, int max)
        {
            int ohne = parent.TrimEnd('\\').Length + 1;
            int zul = max - ohne;
            if (name.Length <= zul) return name;

            string ext = "";
            string basis = name;
            if (!isDir) basis = Lp.SplitExt(name, out ext);

            int ziel = zul - ext.Length;
            if (ziel < 6) return null;
            string neu = basis.Substring(0, ziel).TrimEnd(' ', '.');
            if (neu.Length < 3) return null;
            return neu + ext;
        }

        /// <summary>Hängt bei Namen, die schon vergeben sind, " (2)" und weitere an.</summary>
        public static string Uniquify(string cand, string original, HashSet<string> taken,
                                      bool force, bool isDir)
        {
            if (!force && string.Equals(cand, original, StringComparison.Ordinal))
                return cand;
            if (!taken.Contains(cand)
                && !string.Equals(cand, original, StringComparison.Ordinal))
                return cand;                      // frei

            string ext = "";
            string basis = isDir ? cand : Lp.SplitExt(cand, out ext);

            for (int k = 2; k < 10000; k++)
            {
                string versuch = basis + " (" + k.ToString() + ")" + ext;
                if (!taken.Contains(versuch)) return versuch;
            }
            return null;
        }
    }

    // ========================================================= Analyse =====

    public static class Analyzer
    {
        /// <summary>Prüft alle Einträge eines Ordners (nicht rekursiv) und baut Vorschläge.</summary>
        public static List<Finding> AnalyzeDirectory(string dir, IList<Entry> entries, ScanOptions o)
        {
            var findings = new List<Finding>();

            var ordered = entries.OrderBy(e => e.Name, StringComparer.Ordinal).ToList();
            var taken = new HashSet<string>(ordered.Select(e => e.Name), StringComparer.OrdinalIgnoreCase);

            var gruppen = ordered.GroupBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
                                 .Where(g => g.Select(x => x.Name).Distinct(StringComparer.Ordinal).Count() > 1)
                                 .ToDictionary(g => g.Key,
                                               g => g.Select(x => x.Name).Distinct(StringComparer.Ordinal)
                                                     .OrderBy(x => x, StringComparer.Ordinal).ToList(),
                                               StringComparer.OrdinalIgnoreCase);

            int ohne = dir.TrimEnd('\\').Length;

            foreach (var e in ordered)
            {
                var f = new Finding
                {
                    Name = e.Name, IsDirectory = e.IsDirectory,
                    Parent = dir, FullPath = Lp.Join(dir, e.Name)
                };
                f.PathLength = ohne + 1 + e.Name.Length;

                f.Issues.AddRange(NameRules.Detect(e.Name, o));

                bool hatPfadfehler = false;
                if (f.PathLength >= 400 && o.Check400)
                {
                    hatPfadfehler = true;
                    f.Issues.Add(new Issue
                    {
                        Kind = IssueKind.PathLen400, Severity = Severity.Fehler,
                        Short = "Pfad über 400 Zeichen (" + f.PathLength.ToString() + ")",
                        Text = "Der Pfad hat " + f.PathLength.ToString() + " Zeichen. OneDrive und SharePoint"
                             + " lassen höchstens 400 Zeichen zu (gerechnet ab dem OneDrive-Ordner);"
                             + " längere Einträge werden nicht synchronisiert. Außerdem überschreitet er die"
                             + " Windows-Grenze von 259 Zeichen, an der viele Programme scheitern."
                    });
                }
                else if (f.PathLength >= 260 && o.Check260)
                {
                    hatPfadfehler = true;
                    f.Issues.Add(new Issue
                    {
                        Kind = IssueKind.PathLen260, Severity = Severity.Fehler,
                        Short = "Pfad über 259 Zeichen (" + f.PathLength.ToString() + ")",
                        Text = "Der Pfad hat " + f.PathLength.ToString() + " Zeichen und ist damit länger als die"
                             + " klassische Windows-Grenze (260 einschließlich Endmarke). Der Explorer, viele"
                             + " Programme, Sicherungen und Synchronisierungen können den Eintrag dann nicht"
                             + " öffnen, kopieren oder löschen."
                    });
                }
                else if (f.PathLength >= 255 && o.Check255)
                {
                    hatPfadfehler = true;
                    f.Issues.Add(new Issue
                    {
                        Kind = IssueKind.PathLen255, Severity = Severity.Warnung,
                        Short = "Pfad knapp an der Grenze (" + f.PathLength.ToString() + ")",
                        Text = "Der Pfad hat " + f.PathLength.ToString() + " Zeichen. Ab 260 Zeichen scheitern"
                             + " viele Programme; schon ein etwas längerer Name oder ein zusätzlicher Ordner"
                             + " würde das Problem auslösen."
                    });
                }

                bool unveraendertNutzbar = true;
                if (gruppen.TryGetValue(e.Name, out var gruppe))
                {
                    unveraendertNutzbar = string.Equals(gruppe[0], e.Name, StringComparison.Ordinal);
                    var andere = gruppe.Where(n => !string.Equals(n, e.Name, StringComparison.Ordinal)).ToList();
                    f.Issues.Add(new Issue
                    {
                        Kind = IssueKind.CaseConflict, Severity = Severity.Fehler,
                        Short = "Groß-/Kleinschreibung-Konflikt",
                        Text = "Im selben Ordner gibt es " + (andere.Count == 1
                                ? "einen weiteren Eintrag"
                                : andere.Count.ToString() + " weitere Einträge")
                             + ", der sich nur in der Groß-/Kleinschreibung unterscheidet ("
                             + string.Join(", ", andere.Select(x => "'" + x + "'")) + "). Windows behandelt"
                             + " solche Namen als gleich; beim Kopieren oder Synchronisieren wird einer"
                             + " überschrieben oder fehlt."
                    });
                }

                // Keinen Vorschlag machen, wenn der Name bis auf "ungewöhnliche Zeichen" in Ordnung ist.
                if (f.Issues.Count > 0 && f.Issues.Any(i => i.Kind != IssueKind.UnusualChar))
                {
                    string basis = e.Name;
                    if (f.Issues.Any(i => i.Kind == IssueKind.InvalidChar
                                       || i.Kind == IssueKind.ControlChar
                                       || i.Kind == IssueKind.ReservedName
                                       || i.Kind == IssueKind.TrailingDot
                                       || i.Kind == IssueKind.TrailingSpace
                                       || i.Kind == IssueKind.LeadingSpace))
                        basis = NameRules.Sanitize(e.Name);

                    string note = null;
                    if (hatPfadfehler)
                    {
                        string gekuerzt = NameRules.Shorten(basis, e.IsDirectory, dir, 250);
                        if (gekuerzt == null)
                            note = "Kürzen dieses Namens allein reicht nicht. Kürzen Sie Ordnernamen weiter oben"
                                 + " oder verschieben Sie den Eintrag in einen Ordner mit kürzerem Pfad.";
                        else if (gekuerzt != basis)
                        {
                            basis = gekuerzt;
                            note = "Der Name wurde gekürzt, damit der Pfad höchstens "
                                 + NameRules.TargetMax.ToString() + " Zeichen hat. Bitte prüfen, ob er"
                                 + " verständlich bleibt.";
                        }
                    }

                    // Bei Groß-/Kleinschreibungs-Konflikten behält nur der erste Name seine Form.
                    bool zwingen = gruppe != null && !unveraendertNutzbar;
                    string ziel = NameRules.Uniquify(basis, e.Name, taken, zwingen, e.IsDirectory);
                    if (ziel != null && ziel != e.Name)
                    {
                        f.Suggested = ziel;
                        taken.Add(ziel);
                        if (zwingen && ziel != basis)
                            note = (note == null ? "" : note + " ") + "Zur Unterscheidung wurde eine Nummer angehängt.";
                        else if (ziel != basis)
                            note = (note == null ? "" : note + " ") + "Der gewünschte Name war schon vergeben; es wurde eine Nummer angehängt.";
                    }
                    f.Note = note;
                }

                if (f.Issues.Count > 0) findings.Add(f);
            }
            return findings;
        }
    }

    // ================================================== Sicherheit: Liste ===

    public static class Guard
    {
        // Ordner, deren Inhalt nie untersucht wird.
        static readonly List<string> Roots = BuildRoots();

        static List<string> BuildRoots()
        {
            var l = new List<string>();
            foreach (Environment.SpecialFolder sf in new Environment.SpecialFolder[] {
                Environment.SpecialFolder.Windows,
                Environment.SpecialFolder.ProgramFiles,
                Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolder.CommonApplicationData })
            {
                try
                {
                    string p = Environment.GetFolderPath(sf);
                    if (!string.IsNullOrEmpty(p)) l.Add(p.TrimEnd('\\'));
                }
                catch { }
            }
            return l;
        }

        public static bool IsExcluded(string displayPath)
        {
            string n = displayPath.TrimEnd('\\');
            foreach (string r in Roots)
            {
                if (n.Equals(r, StringComparison.OrdinalIgnoreCase)
                    || n.StartsWith(r + "\\", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            string leaf = Lp.Leaf(n);
            if (leaf.Equals("$Recycle.Bin", StringComparison.OrdinalIgnoreCase)
                || leaf.Equals("System Volume Information", StringComparison.OrdinalIgnoreCase))
                return true;
            if (n.IndexOf(@"\$Recycle.Bin\", StringComparison.OrdinalIgnoreCase) >= 0
                || n.IndexOf(@"\System Volume Information\", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            return false;
        }
    }

    // ================================================================ Scan ===

    public static class Scanner
    {
        /// <summary>Normalisiert den Ordner, z.B. "\\server\freigabe" bleibt eine UNC-Anzeige.</summary>
        public static string NormalizeRoot(string root)
        {
            string r = (root ?? "").Trim().Trim('"');
            if (r.Length == 0) throw new ArgumentException("Es wurde kein Ordner angegeben.");
            r = Lp.ToDisplay(r);
            try { r = Path.GetFullPath(r); }
            catch (PathTooLongException) { /* auch sehr lange Pfade akzeptieren */ }
            catch (ArgumentException) { throw new ArgumentException("Der Ordnerpfad ist ungültig: " + root); }

            // Abschließenden Backslash entfernen, außer bei einem Laufwerk ("C:\" bleibt "C:\").
            if (r.Length > 3) r = r.TrimEnd('\\');
            return r;
        }

        public static ScanResult Scan(string root, ScanOptions o, CancellationToken ct,
                                      Action<string, long> progress)
        {
            var res = new ScanResult();
            root = NormalizeRoot(root);
            res.Root = root;

            if (Guard.IsExcluded(root))
                throw new InvalidOperationException("Dieser Ordner gehört zum System (Windows, Programme,"
                    + " ProgramData oder Papierkorb) und wird bewusst nicht untersucht.");
            if (!Directory.Exists(Lp.ToLong(root)))
                throw new DirectoryNotFoundException("Ordner nicht gefunden: " + root);

            var stack = new Stack<string>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                if (ct.IsCancellationRequested) { res.Cancelled = true; break; }
                string dir = stack.Pop();

                var entries = new List<Entry>();
                var unter = new List<string>();
                try
                {
                    foreach (string komplett in Directory.EnumerateFileSystemEntries(Lp.ToLong(dir)))
                    {
                        string name = Lp.Leaf(komplett);
                        bool istDir = false, istLink = false;
                        try
                        {
                            FileAttributes a = File.GetAttributes(komplett);
                            istDir  = (a & FileAttributes.Directory) != 0;
                            istLink = (a & FileAttributes.ReparsePoint) != 0;   // Links nicht folgen
                        }
                        catch (Exception ex)
                        {
                            res.Warnings.Add("Eigenschaften nicht lesbar: "
                                + Lp.Join(dir, name) + " (" + ex.Message + ")");
                        }
                        entries.Add(new Entry(name, istDir));
                        if (istDir && !istLink)
                        {
                            string d = Lp.Join(dir, name);
                            if (!Guard.IsExcluded(d)) unter.Add(d);
                        }
                    }
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                {
                    res.Warnings.Add("Ordner nicht lesbar: " + dir + " (" + ex.Message + ")");
                }

                res.Scanned += entries.Count;

                if (res.Findings.Count < o.MaxFindings)
                    res.Findings.AddRange(Analyzer.AnalyzeDirectory(dir, entries, o));
                else
                    res.Truncated = true;

                // von hinten einlegen, damit in alphabetischer Reihenfolge angezeigt wird
                for (int i = unter.Count - 1; i >= 0; i--) stack.Push(unter[i]);

                if (progress != null) progress(dir, res.Scanned);
            }

            if (res.Findings.Count > o.MaxFindings)
            {
                res.Findings.RemoveRange(o.MaxFindings, res.Findings.Count - o.MaxFindings);
                res.Truncated = true;
            }
            return res;
        }
    }

    // ============================================ Protokoll und Rückgängig ===

    public static class LogCodec
    {
        // Tab, Zeilenumbruch und % müssen im Protokoll verschlüsselt werden, sonst stören
        // Dateinamen mit solchen Zeichen die Zeilen- und Spaltentrennung.
        public static string Enc(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c < 32 || c == '%' || c == 127) sb.Append('%').Append(((int)c).ToString("X2"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static string Dec(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                int hex;
                if (s[i] == '%' && i + 2 < s.Length + 0 && i + 2 <= s.Length - 1
                    && int.TryParse(s.Substring(i + 1, 2), NumberStyles.HexNumber, null, out hex))
                {
                    sb.Append((char)hex);
                    i += 2;
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }

    public class LogWriter : IDisposable
    {
        readonly FileStream fs;
        readonly StreamWriter sw;

        public LogWriter(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            bool neu = !File.Exists(path);
            fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
            sw = new StreamWriter(fs, new UTF8Encoding(false));
            if (neu) Raw("#DWLOG1\tPfad-Doktor\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        void Raw(string line) { sw.WriteLine(line); sw.Flush(); fs.Flush(true); }

        public void Write(string status, string oldPath, string newPath, string extra)
        {
            Raw(status + "\t" + LogCodec.Enc(oldPath) + "\t" + LogCodec.Enc(newPath) + "\t"
                + LogCodec.Enc(extra ?? ""));
        }

        public void Dispose() { sw.Dispose(); fs.Dispose(); }
    }

    public class RenameItem
    {
        public string OldPath;   // Anzeigeform
        public string NewName;   // nur der neue Name, nicht der ganze Pfad
        public bool IsDirectory;
    }

    public class RenameResult
    {
        public string OldPath;
        public string NewPath;
        public string Error;
        public bool Ok;
    }

    public class UndoStep
    {
        public string OldPath;   // ursprünglicher Pfad
        public string NewPath;   // aktueller Pfad
        public bool IsDirectory;
        public string State;
        public bool Possible;
        public string Reason;
    }
}
