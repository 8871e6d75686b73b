/*
 * Declares the kinds of problems a path check can report, three severity levels, and the fixed
 * German texts for the help display and the command-line help. The enums only name categories. The
 * Texts members are constants, so each use embeds their value when it is compiled. Usage describes
 * the interface workflow, and CliHelp describes the command-line options and exit codes. Below them
 * stand the model of a scan, the path helpers (Lp), the name rules and the per-folder Analyzer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GarriRia
{
    /// <summary>Problemarten.</summary>
    public enum IssueKind
    {
        /// <summary>
        /// The three length kinds match the thresholds the help text names: a warning from 255
        /// characters, and errors from 260 and from 400.
        /// </summary>
        PathLen255, PathLen260, PathLen400,
        InvalidChar, ControlChar, ReservedName, TrailingSpace, TrailingDot, LeadingSpace,
        /// <summary>
        /// CaseConflict stands for names that differ only in letter case. UnusualChar fits the
        /// characters such as # % &amp; and emojis, which the help says are listed only with
        /// --hinweise.
        /// </summary>
        CaseConflict, UnusualChar
    }

    /// <summary>
    /// Declared from mildest to most severe, so their underlying values 0, 1 and 2 rise with
    /// severity.
    /// </summary>
    public enum Severity { Hinweis, Warnung, Fehler }

    public static class Texts
    {
        public const string Version = "1.2.3";

        /// <summary>
        /// Lines are separated by \r\n because a multiline Windows Forms TextBox breaks lines only
        /// on that pair. The doubled backslashes yield the literal \\?\ prefix and path separators.
        /// </summary>
        public const string Usage =
            "GarriRia - Nutzung\r\n\r\n" +
            "PRÜFEN\r\n" +
            "- Ordner wählen (Schaltfläche 'Ordner wählen ...' oder Pfad eintragen) und auf 'Prüfen' klicken. Das Prüfen verändert nichts.\r\n" +
            "- Geprüft werden Pfadlänge (Warnung ab 255, Fehler ab 260 und ab 400 Zeichen), unzulässige Sonderzeichen, reservierte Namen (CON, PRN, AUX, NUL, COM1-9, LPT1-9), Leerzeichen oder Punkt am Namensende und Namen, die sich nur in der Groß-/Kleinschreibung unterscheiden.\r\n" +
            "- Sehr lange Pfade (über 259 Zeichen) werden mit dem Präfix \\\\?\\ gelesen. Dafür ist keine Einstellung in Windows nötig.\r\n" +
            "- Systemordner (Windows, Programme, ProgramData, Papierkorb, System Volume Information) und Verknüpfungspunkte werden übersprungen.\r\n\r\n" +
            "ERGEBNIS\r\n" +
            "- Die Liste zeigt Schweregrad, Pfadlänge, Pfad, eine Kurzbeschreibung und gegebenenfalls einen Namensvorschlag.\r\n" +
            "- Eine Zeile anklicken: unten steht die Erklärung in Klartext.\r\n" +
            "- Filter: Suchtext und 'Nur Fehler'.\r\n\r\n" +
            "UMBENENNEN (NUR NACH VORSCHAU)\r\n" +
            "- Einträge mit Vorschlag per Häkchen markieren, dann 'Umbenennen (Vorschau) ...'.\r\n" +
            "- In der Vorschau steht alt und neu. Erst 'Umbenennen' führt es aus. Vorher wird das Protokoll geschrieben:\r\n" +
            "  %LOCALAPPDATA%\\GarriRia\\Protokolle\r\n" +
            "- Es wird nie überschrieben: Ist der neue Name schon vergeben, wird der Eintrag übersprungen.\r\n" +
            "- Verknüpfungen und Verweise in anderen Dokumenten werden nicht angepasst.\r\n\r\n" +
            "RÜCKGÄNGIG\r\n" +
            "- 'Rückgängig ...' wählt ein Protokoll (das letzte ist vorbelegt), zeigt eine Vorschau und benennt zurück. " +
            "Das geht nur, wenn der neue Name noch existiert und der alte Name frei ist.\r\n\r\n" +
            "EXPORT\r\n" +
            "- 'CSV speichern ...' schreibt die Liste (Semikolon, UTF-8) für Excel.\r\n\r\n" +
            "KOMMANDOZEILE\r\n" +
            "  GarriRia.exe --scan <Ordner> [--csv <Datei>] [--hinweise]\r\n" +
            "  GarriRia.exe --help\r\n" +
            "  GarriRia.exe --version\r\n" +
            "Die Kommandozeile prüft nur und ändert nichts.\r\n\r\n" +
            "DATENSCHUTZ\r\n" +
            "- Es werden nur Namen und Pfade gelesen, nie Dateiinhalte. Keine Netzwerkverbindung, keine Telemetrie.\r\n\r\n" +
            "Lizenz: MIT. Keine Gewährleistung.\r\nKontakt: https://kontakt.example/";

        /// <summary>
        /// The closing line documents the exit codes for callers of the command line: 0 after a
        /// check, 1 on an error, and 2 for wrong options.
        /// </summary>
        public const string CliHelp =
            "GarriRia " + Version + " - Pfadlängen und problematische Dateinamen finden\r\n\r\n" +
            "Aufruf:\r\n" +
            "  GarriRia.exe                                   Oberfläche starten\r\n" +
            "  GarriRia.exe --scan <Ordner> [--csv <Datei>] [--hinweise]\r\n" +
            "  GarriRia.exe --help | --version\r\n\r\n" +
            "--scan prüft den Ordner und gibt die Treffer aus; --csv speichert zusätzlich eine CSV-Datei;\r\n" +
            "--hinweise nimmt auch ungewöhnliche Zeichen (zum Beispiel # % & Emojis) auf.\r\n" +
            "Die Kommandozeile ändert nichts. Umbenennen gibt es nur in der Oberfläche, nach Vorschau.\r\n" +
            "Rückgabewert: 0 = geprüft, 1 = Fehler, 2 = falsche Optionen.";
    }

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
            if (p.StartsWith(Prefix, StringComparison.Ordinal)) return p.Substring(Prefix.Length);
            return p;
        }

        public static string Join(string dir, string name)
        {
            return dir.TrimEnd('\\') + "\\" + name;
        }

        public static string Leaf(string p)
        {
            int i = p.LastIndexOfAny(new[] { '\\', '/' });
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
                        string gekuerzt = NameRules.Shorten(basis, e.IsDirectory, dir, NameRules.TargetMax);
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
}
