/*
 * Builds a one-line German summary of a scan result from counts over its findings.
 */
using System.Linq;

namespace GarriRia
{
    public static class Summary
    {
        public static string Text(ScanResult r)
        {
            int err = r.Findings.Count(f => f.Max == Severity.Fehler);
            int warn = r.Findings.Count(f => f.Max == Severity.Warnung);
            int hint = r.Findings.Count(f => f.Max == Severity.Hinweis);
            // Only lengths above 260 count, so a path of exactly 260 characters is not included.
            // All counts cover only the findings kept, which after truncation are fewer than were
            // found.
            int longp = r.Findings.Count(f => f.PathLength > 260);
            // A finding with several special-character issues is counted once.
            int special = r.Findings.Count(f => f.Issues.Any(i =>
                i.Kind == IssueKind.UnusualChar || i.Kind == IssueKind.InvalidChar ||
                i.Kind == IssueKind.ControlChar));
            string s = "Geprüft: " + r.Scanned.ToString("N0") + " Einträge. " +
                       "Gefunden: " + err + " mit Fehler, " + warn + " mit Warnung, " +
                       hint + " Hinweise. " +
                       longp + " Pfade über 260 Zeichen, " + special + " mit Sonderzeichen.";
            if (r.Cancelled) s += " (Abgebrochen, Ergebnis unvollständig.)";
            if (r.Truncated) s += " (Anzeige auf " + r.Findings.Count.ToString("N0") + " Treffer begrenzt.)";
            if (r.Warnings.Count > 0) s += " " + r.Warnings.Count + " Ordner/Einträge nicht lesbar.";
            return s;
        }
    }
}
