/*
 * Decides whether a path lies in a protected system location, so that scanning and renaming can
 * refuse it. The public system folders are looked up once, when the class is first used.
 * IsExcluded matches a path against them by prefix. It also rejects any recycle-bin or
 * volume-information folder by name, wherever it sits.
 */
using System;
using System.Collections.Generic;

namespace GarriRia {
  /// <summary>Ordner, die das Programm weder untersucht noch anbietet zu ändern.</summary>
  public static class Guard {
    /// <summary>
    /// Built once at type initialisation. Entries carry no trailing backslash, so the prefix test
    /// in IsExcluded can append exactly one.
    /// </summary>
    private static readonly List<string> Roots = BuildRoots();

    private static List<string> BuildRoots() {
      List<string> r = new List<string>();
      Environment.SpecialFolder[] oeffentlich = {
        Environment.SpecialFolder.Windows,
        Environment.SpecialFolder.ProgramFiles,
        Environment.SpecialFolder.ProgramFilesX86,
        Environment.SpecialFolder.CommonApplicationData
      };
      foreach (Environment.SpecialFolder f in oeffentlich) {
        try {
          string p = Environment.GetFolderPath(f);
          // A folder that resolves to empty or throws is left out, so the list may hold fewer than
          // four roots.
          if (!string.IsNullOrEmpty(p)) r.Add(p.TrimEnd('\\'));
        } catch { /* Ordner nicht bestimmbar - einfach weglassen */ }
      }
      return r;
    }

    /// <summary>
    /// true = dieser Pfad ist tabu. Gilt fuer ihn selbst und fuer alles
    /// darunter, denn er liegt innerhalb des Ordners. Groß/Klein ist egal.
    /// </summary>
    public static bool IsExcluded(string displayPath) {
      string p = displayPath.TrimEnd('\\');
      foreach (string root in Roots) {
        if (p.Equals(root, StringComparison.OrdinalIgnoreCase) ||
            p.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase)) {
          return true;
        }
      }
      string leaf = Lp.Leaf(p);
      if (leaf.Equals("$Recycle.Bin", StringComparison.OrdinalIgnoreCase) ||
          leaf.Equals("System Volume Information", StringComparison.OrdinalIgnoreCase)) {
        return true;
      }
      if (p.IndexOf("\\$Recycle.Bin\\", StringComparison.OrdinalIgnoreCase) >= 0 ||
          p.IndexOf("\\System Volume Information\\", StringComparison.OrdinalIgnoreCase) >= 0) {
        return true;
      }
      return false;
    }
  }
}
