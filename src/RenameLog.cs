/*
 * Applies renames, records each one in an append-only tab-separated log, and undoes them later
 * from that log. Apply writes PLAN before each move and OK or FEHLER after it. ReadLog pairs these
 * lines by old and new path. UndoPreview works out where each path is now, and Undo reverses the
 * moves newest first, appending RUECK lines. Csv and Summary turn a ScanResult into an export file
 * and a status text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GarriRia {
  public static class LogCodec {
    public static string Enc(string s) {
      StringBuilder b = new StringBuilder();
      foreach (char c in s) {
        // Tab, CR, LF and DEL become %09, %0D, %0A and %7F, and a literal percent becomes %25.
        // This way no path can break a tab-separated line, and Dec can tell escapes from text.
        if (c < 0x20 || c == '%' || c == 0x7F) {
          b.Append('%').Append(((int)c).ToString("X2"));
        } else {
          b.Append(c);
        }
      }
      return b.ToString();
    }
    public static string Dec(string s) {
      StringBuilder b = new StringBuilder();
      for (int i = 0; i < s.Length; i++) {
        // A percent followed by two hex digits is turned back into that character. Any other
        // percent is copied as it stands.
        if (s[i] == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2])) {
          b.Append((char)Convert.ToInt32(s.Substring(i + 1, 2), 16));
          i += 2;
        } else {
          b.Append(s[i]);
        }
      }
      return b.ToString();
    }
  }

  public class LogWriter : IDisposable {
    private readonly FileStream fs;
    private readonly StreamWriter sw;

    public LogWriter(string path) {
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      bool neu = !File.Exists(path);
      // Append mode keeps earlier runs in the file, which Undo relies on when it adds RUECK lines
      // to the same log. FileShare.Read lets the log be read while it is open.
      fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
      sw = new StreamWriter(fs, new UTF8Encoding(false));
      if (neu) Raw("#DWLOG1\tPfad-Doktor\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
    }

    // Flush MIT FlushFileBuffers: was hier schon im Puffer feststeckt,
    // waere sonst weg, wenn das Programm nach dieser Zeile beendet wird.
    private void Raw(string line) {
      sw.WriteLine(line);
      sw.Flush();
      fs.Flush(true);
    }

    /// <summary>
    /// The status stays unescaped. ReadLog splits the line back into kind, old path, new path and
    /// extra, where extra is D or F on PLAN, OK and RUECK lines.
    /// </summary>
    public void Write(string status, string oldPath, string newPath, string extra) {
      Raw(status + "\t" + LogCodec.Enc(oldPath) + "\t" + LogCodec.Enc(newPath) + "\t" + LogCodec.Enc(extra ?? ""));
    }

    public void Dispose() {
      sw.Dispose();
      fs.Dispose();
    }
  }

  public class RenameItem {
    public string OldPath;
    public string NewName;
    public bool IsDirectory;
  }

  public class RenameResult {
    public string OldPath;
    public string NewPath;
    public string Error;
    public bool Ok;
  }

  public class UndoStep {
    public string OldPath;
    public string NewPath;
    public bool IsDirectory;
    public string State;     // PLAN, OK, FEHLER, RUECK
    public bool Possible;
    public string Reason;
  }

  public static class Renamer {
    public static string LogDir {
      get {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarriRia", "Protokolle");
      }
    }

    public static string NewLogPath(string dir = null) {
      // The timestamp has one-second resolution. Two calls in the same second give the same path,
      // and the second run then appends to that log.
      return Path.Combine(dir ?? LogDir, "umbenennen-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".tsv");
    }

    public static string LatestLog(string dir = null) {
      dir = dir ?? LogDir;
      if (!Directory.Exists(dir)) return null;
      // Ordinal descending order puts the newest log first, because the yyyyMMdd-HHmmss stamp
      // sorts in time order. The result is null when there is no folder or no matching file.
      return Directory.GetFiles(dir, "umbenennen-*.tsv")
        .OrderByDescending(f => f, StringComparer.Ordinal).FirstOrDefault();
    }

    // Gibt es einen Grund, diesen Eintrag nicht umzubenennen? null = nein.
    public static string Validate(RenameItem it) {
      // The checks run from name rules to file-system lookups. Example: Foto.JPG renamed to
      // foto.jpg differs ordinally, so it passes the unchanged-name test. Its full paths are equal
      // when case is ignored, however, so the case-only test rejects it.
      if (it == null || string.IsNullOrEmpty(it.OldPath)) return "Kein Eintrag.";
      string nameGrund = NameRules.CheckNewName(it.NewName);
      if (nameGrund != null) return nameGrund;
      if (Guard.IsExcluded(it.OldPath)) return "Systemordner werden nicht verändert.";
      string parent = Lp.Parent(it.OldPath);
      if (parent.Length == 0) return "Der übergeordnete Ordner ist nicht bestimmbar.";
      string target = Lp.Join(parent, it.NewName);
      if (string.Equals(Lp.Leaf(it.OldPath), it.NewName, StringComparison.Ordinal)) return "Der Name ändert sich nicht.";
      if (string.Equals(it.OldPath, target, StringComparison.OrdinalIgnoreCase)) return "Eine reine Änderung der Groß-/Kleinschreibung wird nicht unterstützt.";
      if (!Lp.Exists(it.OldPath)) return "Der Eintrag existiert nicht mehr.";
      if (Lp.Exists(target)) return "Der neue Name ist im Ordner schon vergeben. Es wird nie etwas überschrieben.";
      return null;
    }

    public static List<RenameResult> Apply(IEnumerable<RenameItem> items, string logPath) {
      // tiefste Einträge zuerst, sonst stimmen die Pfade nicht mehr
      List<RenameItem> todo = items.OrderByDescending(i => Lp.Depth(i.OldPath)).ThenBy(i => i.OldPath, StringComparer.Ordinal).ToList();
      List<RenameResult> res = new List<RenameResult>();
      using (LogWriter log = new LogWriter(logPath)) {
        foreach (RenameItem it in todo) {
          RenameResult r = new RenameResult() { OldPath = it.OldPath };
          string parent = Lp.Parent(it.OldPath);
          r.NewPath = Lp.Join(parent, it.NewName ?? "");
          try {
            string grund = Validate(it);
            // A validation failure logs FEHLER without a PLAN line, so ReadLog never turns it into
            // an undo step.
            if (grund != null) {
              r.Error = grund;
              log.Write("FEHLER", r.OldPath, r.NewPath, grund);
              res.Add(r);
              continue;
            }
            // PLAN reaches the disk before the move. If the program stops between the two, ReadLog
            // finds a PLAN without an answer and checks the file system instead.
            log.Write("PLAN", r.OldPath, r.NewPath, it.IsDirectory ? "D" : "F");
            if (it.IsDirectory) Directory.Move(Lp.ToLong(r.OldPath), Lp.ToLong(r.NewPath));
            else File.Move(Lp.ToLong(r.OldPath), Lp.ToLong(r.NewPath));
            r.Ok = true;
            try { log.Write("OK", r.OldPath, r.NewPath, it.IsDirectory ? "D" : "F"); }
            catch (Exception) { /* Rueckweg steht im Plan-Schritt - Datei ist umbenannt */ }
          } catch (Exception ex) {
            // A failed PLAN write also lands here, before any move, so the item is reported as
            // failed and nothing is renamed.
            r.Error = ex.Message;
            try { log.Write("FEHLER", r.OldPath, r.NewPath, ex.Message); } catch { }
          }
          res.Add(r);
        }
      }
      return res;
    }

    public static List<UndoStep> ReadLog(string logPath) {
      List<UndoStep> all = new List<UndoStep>();
      Dictionary<string, UndoStep> open = new Dictionary<string, UndoStep>();
      foreach (string line in File.ReadAllLines(logPath, Encoding.UTF8)) {
        if (line.Length == 0 || line[0] == '#') continue;
        string[] f = line.Split('\t');
        if (f.Length < 3) continue;
        string kind = f[0];
        string o = LogCodec.Dec(f[1]); string n = LogCodec.Dec(f[2]);
        string dir = f.Length > 3 ? LogCodec.Dec(f[3]) : "";
        // Status lines find their step through this old-plus-new key. A later PLAN for the same
        // pair replaces the open entry, and status lines with no matching PLAN are ignored.
        string key = o + "\n" + n;
        UndoStep u;
        if (kind == "PLAN") { u = new UndoStep() { OldPath = o, NewPath = n, IsDirectory = dir == "D", State = "PLAN" }; all.Add(u); open[key] = u; }
        else if (open.TryGetValue(key, out u)) {
          // The last recognised status wins. Undo writes RUECK with old and new in the same order
          // as PLAN, so the RUECK line lands on the same step.
          if (kind == "OK") u.State = "OK";
          else if (kind == "FEHLER") u.State = "FEHLER";
          else if (kind == "RUECK") u.State = "RUECK";
        }
      }
      // PLAN ohne Antwort: Ergebnis anhand des Dateisystems erkennen
      foreach (UndoStep u in all) {
        if (u.State != "PLAN") continue;
        // A step counts as renamed only when the new path exists and the old one is gone. Any
        // other combination leaves it at PLAN.
        try { if (Lp.Exists(u.NewPath) && !Lp.Exists(u.OldPath)) u.State = "OK"; }
        catch (Exception) { /* unbekannt - bleibt PLAN */ }
      }
      return all;
    }

    // Pfad durch alle spaeteren Umbenennungen folgen, damit Rueckgaengig weiss, wo er heute ist.
    private static string Translate(string p, IEnumerable<UndoStep> later) {
      foreach (UndoStep u in later) {
        if (u.State != "OK") continue;
        // Example: with a later OK step from D:\A to D:\B, the path D:\A\y becomes D:\B\y through
        // the prefix branch. Steps are applied in log order, so chains of renames are followed.
        if (string.Equals(p, u.OldPath, StringComparison.OrdinalIgnoreCase)) p = u.NewPath;
        else if (p.StartsWith(u.OldPath + "\\", StringComparison.OrdinalIgnoreCase)) p = u.NewPath + p.Substring(u.OldPath.Length);
      }
      return p;
    }

    public static List<UndoStep> UndoPreview(string logPath) {
      List<UndoStep> all = ReadLog(logPath);
      for (int i = 0; i < all.Count; i++) {
        UndoStep u = all[i];
        if (u.State == "FEHLER") { u.Possible = false; u.Reason = "Wurde damals nicht umbenannt."; continue; }
        if (u.State == "RUECK") { u.Possible = false; u.Reason = "Bereits rückgängig gemacht."; continue; }
        List<UndoStep> later = all.Skip(i + 1).ToList();
        string newNow = Translate(u.NewPath, later);
        string oldNow = Translate(u.OldPath, later);
        if (!Lp.Exists(newNow)) { u.Possible = false; u.Reason = "Der neue Name existiert nicht mehr."; continue; }
        if (Lp.Exists(oldNow)) { u.Possible = false; u.Reason = "Der alte Name ist inzwischen belegt."; continue; }
        u.Possible = true;
      }
      // Reversing puts the newest rename first. Because Apply renamed deeper entries first,
      // parents are undone before their children, and each child's logged paths are valid again by
      // the time its turn comes.
      all.Reverse();
      return all;
    }

    public static List<RenameResult> Undo(string logPath) {
      List<RenameResult> res = new List<RenameResult>();
      List<UndoStep> steps = UndoPreview(logPath);
      using (LogWriter log = new LogWriter(logPath)) {
        foreach (UndoStep u in steps) {
          RenameResult r = new RenameResult() { OldPath = u.NewPath, NewPath = u.OldPath };
          if (u.State == "FEHLER" || u.State == "RUECK") {
            r.Error = u.Reason;
            res.Add(r);
            continue;
          }
          // These checks use the logged paths rather than the preview's translated ones. Earlier
          // steps in this loop have already moved parents back, so the logged paths apply again.
          if (!Lp.Exists(u.NewPath)) {
            r.Error = "Der neue Name existiert nicht mehr.";
            res.Add(r);
            continue;
          }
          if (Lp.Exists(u.OldPath)) {
            r.Error = "Der alte Name ist inzwischen belegt.";
            res.Add(r);
            continue;
          }
          try {
            if (u.IsDirectory) Directory.Move(Lp.ToLong(u.NewPath), Lp.ToLong(u.OldPath));
            else File.Move(Lp.ToLong(u.NewPath), Lp.ToLong(u.OldPath));
            r.Ok = true;
            log.Write("RUECK", u.OldPath, u.NewPath, u.IsDirectory ? "D" : "F");
          } catch (Exception ex) {
            r.Error = ex.Message;
          }
          res.Add(r);
        }
      }
      return res;
    }
  }

  public static class Csv {
    // Fuer Excel: Semikolon, Anfuehrungszeichen und Formeln vermeiden
    public static string Cell(string v) {
      string s = (v ?? "").Replace("\r", " ").Replace("\n", " ");
      // A leading =, +, -, @ or tab gets an apostrophe, so a spreadsheet shows the text instead of
      // evaluating it: =1+1 becomes '=1+1.
      if (s.Length > 0 && "=+-@\t".IndexOf(s[0]) >= 0) s = "'" + s;
      // A cell holding a semicolon or a quote is wrapped in quotes, with inner quotes doubled:
      // a;"b" becomes "a;""b""".
      if (s.IndexOfAny(new[] { ';', '"' }) >= 0) s = "\"" + s.Replace("\"", "\"\"") + "\"";
      return s;
    }

    public static string Build(IEnumerable<Finding> findings) {
      StringBuilder sb = new StringBuilder();
      sb.Append("Schweregrad;Typ;Pfad;Name;Pfadlänge;Probleme;Vorgeschlagener neuer Name;Hinweis zum Vorschlag\r\n");
      foreach (Finding f in findings) {
        sb.Append(Cell(f.Max.ToString())).Append(';')
          .Append(f.IsDirectory ? "Ordner" : "Datei").Append(';')
          .Append(Cell(f.FullPath)).Append(';')
          .Append(Cell(f.Name)).Append(';')
          .Append(f.PathLength).Append(';')
          .Append(Cell(f.LongText)).Append(';')
          .Append(Cell(f.Suggested)).Append(';')
          .Append(Cell(f.Note))
          .Append("\r\n");
      }
      return sb.ToString();
    }

    // UTF-8 mit BOM, damit Excel die Umlaute richtig liest
    public static void Save(string path, IEnumerable<Finding> findings) {
      File.WriteAllText(path, Build(findings), new UTF8Encoding(true));
    }
  }

  public static class Summary {
    public static string State(ScanResult result) {
      // The first matching rule decides: a cancelled scan outranks a partial one, and a partial
      // one outranks one with an error finding.
      if (result.Cancelled) return "Abgebrochen";
      if (result.Truncated || result.Warnings.Count > 0) return "Teilweise";
      if (result.Findings.Any(f => f.Max == Severity.Fehler)) return "Hinweis – Fehler gefunden";
      return "Erfolg";
    }

    public static string Text(ScanResult r) {
      int err = r.Findings.Count(f => f.Max == Severity.Fehler);
      int warn = r.Findings.Count(f => f.Max == Severity.Warnung);
      int info = r.Findings.Count(f => f.Max == Severity.Hinweis);
      // Only findings are counted, so long paths that produced no finding, or that fell beyond the
      // cap, are not included.
      int longp = r.Findings.Count(f => f.PathLength >= 260);
      int special = r.Findings.Count(f => f.Issues.Any(i => i.Kind == IssueKind.UnusualChar || i.Kind == IssueKind.InvalidChar || i.Kind == IssueKind.ControlChar));

      string s = "Geprüft: " + r.Scanned.ToString("N0") + " Einträge. Gefunden: " +
        err + " mit Fehler, " + warn + " mit Warnung, " + info + " Hinweise. " +
        longp + " Pfade ab 260 Zeichen, " + special + " mit Sonderzeichen.";
      if (r.Cancelled) s += " (Abgebrochen, Ergebnis unvollständig.)";
      if (r.Truncated) s += " (Anzeige auf " + r.Findings.Count.ToString("N0") + " Treffer begrenzt.)";
      if (r.Warnings.Count > 0) s += " " + r.Warnings.Count + " Ordner/Einträge nicht lesbar.";
      return s;
    }
  }
}
