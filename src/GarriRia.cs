/*
 * Declares the kinds of problems a path check can report, three severity levels, and the fixed
 * German texts for the help display and the command-line help. The enums only name categories. The
 * Texts members are constants, so each use embeds their value when it is compiled. Usage describes
 * the interface workflow, and CliHelp describes the command-line options and exit codes.
 */
using System;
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
        /// <summary>
        /// CliHelp spells out the same number as literal text, so a change here must be repeated
        /// there.
        /// </summary>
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
            "GarriRia 1.2.3 - Pfadlängen und problematische Dateinamen finden\r\n\r\n" +
            "Aufruf:\r\n" +
            "  GarriRia.exe                                   Oberfläche starten\r\n" +
            "  GarriRia.exe --scan <Ordner> [--csv <Datei>] [--hinweise]\r\n" +
            "  GarriRia.exe --help | --version\r\n\r\n" +
            "--scan prüft den Ordner und gibt die Treffer aus; --csv speichert zusätzlich eine CSV-Datei;\r\n" +
            "--hinweise nimmt auch ungewöhnliche Zeichen (zum Beispiel # % & Emojis) auf.\r\n" +
            "Die Kommandozeile ändert nichts. Umbenennen gibt es nur in der Oberfläche, nach Vorschau.\r\n" +
            "Rückgabewert: 0 = geprüft, 1 = Fehler, 2 = falsche Optionen.";
    }
}
