/*
 * Walks a folder tree depth-first with an explicit stack and hands each folder's entries to
 * Analyzer.AnalyzeDirectory. The root is normalised and checked against Guard first. Subfolders
 * that are reparse points or excluded are never pushed. Unreadable folders and entries become
 * warnings instead of stopping the walk. Cancellation, the findings cap and progress are checked
 * once per folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace GarriRia {
  /// <summary>Durchlaeuft den Ordnerbaum ohne Rekursion.</summary>
  public static class Scanner {
    public static string NormalizeRoot(string root) {
      string r = (root ?? "").Trim().Trim('"');
      if (r.Length == 0) throw new ArgumentException("Es wurde kein Ordner angegeben.");
      r = Lp.ToDisplay(r);
      try {
        r = Path.GetFullPath(r);
      } catch (PathTooLongException) {
        // bleibt der angegebene Pfad
      } catch (ArgumentException) {
        throw new ArgumentException("Der Ordnerpfad ist ungültig: " + root);
      }
      // Drive roots keep their backslash: C:\ has length 3 and stays as it is, while D:\Daten\
      // becomes D:\Daten.
      if (r.Length > 3) r = r.TrimEnd('\\');
      return r;
    }

    public static ScanResult Scan(string root, ScanOptions o, CancellationToken ct, Action<string, long, int> progress) {
      ScanResult res = new ScanResult();
      root = NormalizeRoot(root);
      res.Root = root;
      if (Guard.IsExcluded(root)) {
        throw new InvalidOperationException("Dieser Ordner gehört zum System (Windows, Programme, ProgramData oder Papierkorb) und wird bewusst nicht untersucht.");
      }
      if (!Directory.Exists(Lp.ToLong(root))) throw new DirectoryNotFoundException("Ordner nicht gefunden: " + root);

      Stack<string> stack = new Stack<string>();
      stack.Push(root);

      while (stack.Count > 0) {
        // Cancellation is only seen between folders, so a folder that has been started is always
        // finished.
        if (ct.IsCancellationRequested) { res.Cancelled = true; break; }
        string dir = stack.Pop();

        List<Entry> entries = new List<Entry>();
        List<string> subdirs = new List<string>();

        try {
          foreach (string e in Directory.EnumerateFileSystemEntries(Lp.ToLong(dir))) {
            string name = Lp.Leaf(e);
            bool isDir = false, reparse = false;
            try {
              FileAttributes fa = File.GetAttributes(e);
              isDir = (fa & FileAttributes.Directory) != 0;
              reparse = (fa & FileAttributes.ReparsePoint) != 0;
            } catch (Exception ex) {
              // Eintrag weg oder gesperrt: ohne Angabe ist er kein Ordner,
              // und die Analyse laeuft trotzdem weiter.
              res.Warnings.Add("Eigenschaften nicht lesbar: " + Lp.Join(dir, name) + " (" + ex.Message + ")");
            }
            // Entries whose attributes could not be read are still recorded, as files, so their
            // names are still analysed.
            entries.Add(new Entry(name, isDir));
            // Reparsepunkte nie verfolgen.
            // Tabu-Ordner ebensowenig, der Scan ist nie in ihnen.
            if (isDir && !reparse) {
              string child = Lp.Join(dir, name);
              if (!Guard.IsExcluded(child)) subdirs.Add(child);
            }
          }
        } catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException) {
          res.Warnings.Add("Ordner nicht lesbar: " + dir + " (" + ex.Message + ")");
        }

        // Counts every listed entry, files and folders alike. If enumeration failed partway, the
        // entries already read still count.
        res.Scanned += entries.Count;

        // Jenseits der Obergrenze bringt die Analyse nichts mehr: nur zaehlen.
        if (res.Findings.Count < o.MaxFindings) {
          res.Findings.AddRange(Analyzer.AnalyzeDirectory(dir, entries, o));
        } else {
          res.Truncated = true;
        }

        // umgekehrt in den Stapel, damit die Reihenfolge der Ordnerliste bleibt
        for (int i = subdirs.Count - 1; i >= 0; i--) stack.Push(subdirs[i]);

        if (progress != null) progress(dir, res.Scanned, res.Findings.Count);
      }

      if (res.Findings.Count > o.MaxFindings) {
        res.Findings.RemoveRange(o.MaxFindings, res.Findings.Count - o.MaxFindings);
        res.Truncated = true;
      }
      return res;
    }
  }
}
