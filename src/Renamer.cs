/*
 * Renames files and folders to requested new names, logs each step to a tab-separated file, and
 * can reverse a logged run. Apply checks each item with Validate, works deepest paths first, and
 * writes a PLAN line before each move and an OK or FEHLER line after it. ReadLog rebuilds the
 * steps from PLAN lines and their later status. UndoPreview judges each step against the current
 * disk through Translate, and Undo moves entries back newest first, recording each success as
 * RUECK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GarriRia
{
    public static class Renamer
    {
        // Protokolle tragen einen Zeitstempel und leben nur unter Benutzer-Rechten.
        public static string LogDir
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "GarriRia", "Protokolle");
            }
        }

        /// <summary>
        /// Names differ only by a timestamp with one-second resolution, so two logs started in the
        /// same second share one path. A null dir falls back to LogDir.
        /// </summary>
        public static string NewLogPath(string dir)
        {
            return Path.Combine(dir ?? LogDir,
                "umbenennen-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".tsv");
        }

        /// <summary>
        /// The timestamp digits have a fixed width, so a descending ordinal sort of the full paths
        /// puts the newest log first. The method returns null when the folder is missing or holds
        /// no matching log.
        /// </summary>
        public static string LatestLog(string dir)
        {
            dir = dir ?? LogDir;
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, "umbenennen-*.tsv")
                .OrderByDescending(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        // Was vor dem Umbenennen noch einmal zu prüfen ist.
        public static string Validate(RenameItem it)
        {
            // Returns null when the rename may go ahead, otherwise a message for the user. The
            // name checks run before the disk is touched, and the existence checks come last.
            if (it == null || string.IsNullOrEmpty(it.OldPath)) return "Kein Eintrag.";
            string bad = NameRules.CheckNewName(it.NewName);
            if (bad != null) return bad;
            if (Guard.IsExcluded(it.OldPath)) return "Systemordner werden nicht verändert.";
            string parent = Lp.Parent(it.OldPath);
            if (parent.Length == 0) return "Der übergeordnete Ordner ist nicht bestimmbar.";
            string dest = Lp.Join(parent, it.NewName);
            if (string.Equals(Lp.Leaf(it.OldPath), it.NewName, StringComparison.Ordinal))
                return "Der Name ändert sich nicht.";
            // This is reached only after the exact-name check, so paths that are equal here differ
            // in letter case alone.
            if (string.Equals(it.OldPath, dest, StringComparison.OrdinalIgnoreCase))
                return "Eine reine Änderung der Groß-/Kleinschreibung wird nicht unterstützt.";
            if (!Lp.Exists(it.OldPath)) return "Der Eintrag existiert nicht mehr.";
            if (Lp.Exists(dest)) return "Der neue Name ist im Ordner schon vergeben. Es wird nie etwas überschrieben.";
            return null;
        }

        public static List<RenameResult> Apply(IEnumerable<RenameItem> items, string logPath)
        {
            // Deepest paths go first so that renaming a folder never invalidates paths still
            // queued below it. With C:\a\b\c.txt and C:\a\b both queued, the file moves before its
            // folder.
            var list = items.OrderByDescending(i => Lp.Depth(i.OldPath))
                            .ThenBy(i => i.OldPath, StringComparer.Ordinal).ToList();
            var results = new List<RenameResult>();
            using (var log = new LogWriter(logPath))
            {
                foreach (RenameItem it in list)
                {
                    var r = new RenameResult { OldPath = it.OldPath };
                    string parent = Lp.Parent(it.OldPath);
                    // The target is built before validation, using an empty name for null, so
                    // rejected items also carry it into the result and the log.
                    r.NewPath = Lp.Join(parent, it.NewName ?? "");
                    try
                    {
                        string why = Validate(it);
                        if (why != null)
                        {
                            r.Error = why;
                            log.Write("FEHLER", r.OldPath, r.NewPath, why);
                            results.Add(r);
                            continue;
                        }
                        // Die Absicht kommt vor der Aktion ins Protokoll.
                        log.Write("PLAN", r.OldPath, r.NewPath, it.IsDirectory ? "D" : "F");
                        // If the process stops after the PLAN line, the log keeps a step without
                        // OK, and ReadLog leaves that step in state PLAN.
                        if (it.IsDirectory) Directory.Move(Lp.ToLong(r.OldPath), Lp.ToLong(r.NewPath));
                        else File.Move(Lp.ToLong(r.OldPath), Lp.ToLong(r.NewPath));
                        r.Ok = true;
                        log.Write("OK", r.OldPath, r.NewPath, it.IsDirectory ? "D" : "F");
                    }
                    catch (Exception ex)
                    {
                        // Läuft ein späterer Schritt schief, stehen die schon gemachten
                        // Änderungen trotzdem im Protokoll. Sonst ließen sie sich nicht
                        // rückgängig machen.
                        r.Error = ex.Message;
                        // A failing log write is swallowed here, so the item still gets its result
                        // and the loop goes on.
                        try { log.Write("FEHLER", r.OldPath, r.NewPath, ex.Message); } catch { }
                    }
                    results.Add(r);
                }
            }
            return results;
        }

        // --- Rückgängig -------------------------------------------------------

        public static List<UndoStep> ReadLog(string logPath)
        {
            var steps = new List<UndoStep>();
            var byDone = new Dictionary<string, UndoStep>();
            foreach (string ln in File.ReadAllLines(logPath, Encoding.UTF8))
            {
                if (ln.Length == 0 || ln[0] == '#') continue;
                string[] c = ln.Split('\t');
                if (c.Length < 3) continue;
                string st = c[0];
                string oldPath = LogCodec.Dec(c[1]);
                string newPath = LogCodec.Dec(c[2]);
                string kind = c.Length > 3 ? LogCodec.Dec(c[3]) : "";
                // Status lines are matched to their PLAN by old and new path. A FEHLER from failed
                // validation has no PLAN before it and is ignored, so such items never become
                // steps. If the same pair was planned twice, later lines update the newer step.
                string key = oldPath + "\n" + newPath;
                if (st == "PLAN")
                {
                    var step = new UndoStep
                    {
                        OldPath = oldPath, NewPath = newPath, IsDirectory = kind == "D",
                        State = "PLAN"
                    };
                    steps.Add(step);
                    byDone[key] = step;
                }
                else if (byDone.TryGetValue(key, out UndoStep s))
                {
                    if (st == "OK") s.State = "OK";
                    else if (st == "FEHLER") s.State = "FEHLER";
                    else if (st == "RUECK") s.State = "RUECK";
                }
            }
            return steps;
        }

        // Rechnet einen Pfad auf den Stand nach den späteren, erfolgreichen Schritten um.
        static string Translate(string path, IEnumerable<UndoStep> later)
        {
            // Later successful steps are replayed in log order. The trailing backslash keeps C:\ab
            // from matching a step for C:\a, while C:\a\x under a step from C:\a to C:\b becomes
            // C:\b\x.
            foreach (UndoStep s in later)
            {
                if (s.State != "OK") continue;
                if (string.Equals(path, s.OldPath, StringComparison.OrdinalIgnoreCase))
                    path = s.NewPath;
                else if (path.StartsWith(s.OldPath + "\\", StringComparison.OrdinalIgnoreCase))
                    path = s.NewPath + path.Substring(s.OldPath.Length);
            }
            return path;
        }

        public static List<UndoStep> UndoPreview(string logPath)
        {
            List<UndoStep> steps = ReadLog(logPath);
            for (int idx = 0; idx < steps.Count; idx++)
            {
                UndoStep s = steps[idx];
                if (s.State == "FEHLER") { s.Possible = false; s.Reason = "Wurde damals nicht umbenannt."; continue; }
                if (s.State == "RUECK") { s.Possible = false; s.Reason = "Bereits rückgängig gemacht."; continue; }
                // Later steps ran after this one, so its recorded paths are carried along. A file
                // renamed to C:\a\b\n.txt before its folder C:\a\b became C:\a\c is now at
                // C:\a\c\n.txt.
                List<UndoStep> later = steps.Skip(idx + 1).ToList();
                string cur = Translate(s.NewPath, later);
                string past = Translate(s.OldPath, later);
                if (!Lp.Exists(cur)) { s.Possible = false; s.Reason = "Der neue Name existiert nicht mehr."; continue; }
                if (Lp.Exists(past)) { s.Possible = false; s.Reason = "Der alte Name ist inzwischen belegt."; continue; }
                s.Possible = true;
            }
            steps.Reverse();   // in der Ablaufreihenfolge der Umkehrung
            return steps;
        }

        public static List<RenameResult> Undo(string logPath)
        {
            var results = new List<RenameResult>();
            // Steps arrive newest first, so folders renamed later are restored before the entries
            // beneath them. This lets the recorded, untranslated paths be used directly.
            List<UndoStep> preview = UndoPreview(logPath);
            using (var log = new LogWriter(logPath))
            {
                foreach (UndoStep s in preview)
                {
                    var r = new RenameResult { OldPath = s.NewPath, NewPath = s.OldPath };
                    if (s.State == "FEHLER" || s.State == "RUECK")
                    {
                        r.Error = s.Reason; results.Add(r); continue;
                    }
                    // Existence is checked again at move time because earlier moves in this loop
                    // change the tree.
                    if (!Lp.Exists(s.NewPath)) { r.Error = "Der neue Name existiert nicht mehr."; results.Add(r); continue; }
                    if (Lp.Exists(s.OldPath)) { r.Error = "Der alte Name ist inzwischen belegt."; results.Add(r); continue; }
                    try
                    {
                        if (s.IsDirectory) Directory.Move(Lp.ToLong(s.NewPath), Lp.ToLong(s.OldPath));
                        else File.Move(Lp.ToLong(s.NewPath), Lp.ToLong(s.OldPath));
                        r.Ok = true;
                        // RUECK keeps the old-then-new order of the PLAN line, so a later ReadLog
                        // matches it and marks the step as undone. A failed move writes nothing.
                        log.Write("RUECK", s.OldPath, s.NewPath, s.IsDirectory ? "D" : "F");
                    }
                    catch (Exception ex) { r.Error = ex.Message; }
                    results.Add(r);
                }
            }
            return results;
        }
    }
}
