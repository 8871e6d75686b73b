/*
 * Walks a folder tree looking for findings, keeps system folders out of the walk, and writes
 * rename actions to a log file. Scanner.Scan normalizes the start folder, rejects it if
 * Guard.IsExcluded matches, then goes depth-first with its own stack. Each directory's entries go
 * to Analyzer.AnalyzeDirectory, and results, warnings and counts gather in one ScanResult.
 * LogCodec escapes log fields so that LogWriter can keep one tab-separated record per line. The
 * rename and undo classes are plain data holders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace GarriRia
{
    // ================================================== Sicherheit: Liste ===

    public static class Guard
    {
        // Ordner, deren Inhalt nie untersucht wird.
        static readonly List<string> Roots = BuildRoots();

        /// <summary>
        /// Folders that throw or return an empty path are skipped, so the list may hold fewer than
        /// four entries.
        /// </summary>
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
                // The added backslash stops a sibling such as "C:\Windows2" from matching the root
                // "C:\Windows".
                if (n.Equals(r, StringComparison.OrdinalIgnoreCase)
                    || n.StartsWith(r + "\\", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            // The recycle bin and volume information folders are matched by name on any drive,
            // both as the last segment and anywhere inside the path.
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
            // Surrounding quotes are removed so that a path pasted in quotes is accepted.
            string r = (root ?? "").Trim().Trim('"');
            if (r.Length == 0) throw new ArgumentException("Es wurde kein Ordner angegeben.");
            r = Lp.ToDisplay(r);
            // A path too long for GetFullPath is kept as it is, without normalization.
            try { r = Path.GetFullPath(r); }
            catch (PathTooLongException) { /* auch sehr lange Pfade akzeptieren */ }
            catch (ArgumentException) { throw new ArgumentException("Der Ordnerpfad ist ungültig: " + root); }

            // Abschließenden Backslash entfernen, außer bei einem Laufwerk ("C:\" bleibt "C:\").
            if (r.Length > 3) r = r.TrimEnd('\\');
            return r;
        }

        public static ScanResult Scan(string root, ScanOptions o, CancellationToken ct,
                                      Action<string, long, int> progress)
        {
            var res = new ScanResult();
            root = NormalizeRoot(root);
            res.Root = root;

            if (Guard.IsExcluded(root))
                throw new InvalidOperationException("Dieser Ordner gehört zum System (Windows, Programme,"
                    + " ProgramData oder Papierkorb) und wird bewusst nicht untersucht.");
            // The root is checked for exclusion before its existence, so a system folder is
            // refused even if it is missing.
            if (!Directory.Exists(Lp.ToLong(root)))
                throw new DirectoryNotFoundException("Ordner nicht gefunden: " + root);

            // An explicit stack instead of recursion means deep trees cannot overflow the call
            // stack.
            var stack = new Stack<string>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                // On cancellation the result gathered so far is still returned, with Cancelled
                // set.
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
                            // If attributes cannot be read, the entry counts as a plain file and
                            // is not descended into.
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
                        // Reparse points are listed but never entered, which keeps the walk from
                        // looping through links.
                        if (istDir && !istLink)
                        {
                            string d = Lp.Join(dir, name);
                            if (!Guard.IsExcluded(d)) unter.Add(d);
                        }
                    }
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                {
                    // If enumeration fails partway, the entries read before the failure are still
                    // counted and analyzed.
                    res.Warnings.Add("Ordner nicht lesbar: " + dir + " (" + ex.Message + ")");
                }

                res.Scanned += entries.Count;

                // The limit is checked before a directory is added, so one directory can push the
                // count past it. For example, with MaxFindings 100, a count of 98 and 5 new
                // findings, the count becomes 103 and later directories are skipped.
                if (res.Findings.Count < o.MaxFindings)
                    res.Findings.AddRange(Analyzer.AnalyzeDirectory(dir, entries, o));
                else
                    res.Truncated = true;

                // von hinten einlegen, damit in alphabetischer Reihenfolge angezeigt wird
                for (int i = unter.Count - 1; i >= 0; i--) stack.Push(unter[i]);

                if (progress != null) progress(dir, res.Scanned, res.Findings.Count);
            }

            // Cuts the overshoot from the check above back to exactly MaxFindings, e.g. 103 down
            // to 100.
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
                // Each escaped character becomes '%' plus two uppercase hex digits, e.g. tab (9)
                // becomes "%09" and '%' becomes "%25", so encoded text never holds a raw tab or
                // line break.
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
                // Decoding needs two characters after '%'. A '%' near the end or followed by
                // non-hex text is kept literally.
                if (s[i] == '%' && i + 2 < s.Length + 0 && i + 2 <= s.Length - 1
                    && int.TryParse(s.Substring(i + 1, 2), NumberStyles.HexNumber, null, out hex))
                {
                    sb.Append((char)hex);
                    // Skips the two hex digits that were just consumed.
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
            // Append mode keeps earlier records, and FileShare.Read lets other programs read the
            // log while it is open.
            fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
            sw = new StreamWriter(fs, new UTF8Encoding(false));
            // The header is written only when the file did not exist before, so appending to an
            // existing log adds no second header.
            if (neu) Raw("#DWLOG1\tPfad-Doktor\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Every line is flushed through to disk at once, so records written before a crash are
        /// kept.
        /// </summary>
        void Raw(string line) { sw.WriteLine(line); sw.Flush(); fs.Flush(true); }

        public void Write(string status, string oldPath, string newPath, string extra)
        {
            // Gives four tab-separated fields. The status is not escaped, so it must not contain
            // tabs or line breaks.
            Raw(status + "\t" + LogCodec.Enc(oldPath) + "\t" + LogCodec.Enc(newPath) + "\t"
                + LogCodec.Enc(extra ?? ""));
        }

        public void Dispose() { sw.Dispose(); fs.Dispose(); }
    }

    public class RenameItem
    {
        public string OldPath;   // Anzeigeform
        /// <summary>
        /// Holds only the new leaf name. The target folder comes from OldPath.
        /// </summary>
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
