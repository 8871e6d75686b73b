/*
 * Main window: it scans a chosen folder on a worker task, lists the findings, and turns selected
 * suggestions into renames that go through a preview. StartScan snapshots the options, clears the
 * previous result and runs Scanner.Scan off the UI thread. A 250 ms timer reports progress from
 * counters that the scan callback writes. When the task finishes, the result is marshalled back
 * with BeginInvoke, stored in last, and Fill renders it through Filtered. The rename, undo, CSV
 * and summary actions all read last or the visible list. After a rename or undo, a fresh scan
 * replaces the stale result, and UpdateButtons keeps the controls in step with busy and last.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarriRia
{
    public class MainForm : Form
    {
        private readonly TextBox txtPath = new TextBox();
        private readonly Button btnBrowse = new Button(), btnScan = new Button(), btnCancel = new Button();
        private readonly CheckBox chk255 = new CheckBox(), chk260 = new CheckBox(), chk400 = new CheckBox(), chkUnusual = new CheckBox(), chkOnlyErrors = new CheckBox();
        private readonly TextBox txtFilter = new TextBox();
        private readonly ListView list = new ListView();
        private readonly TextBox detail = new TextBox();
        private readonly Label status = new Label(), banner = new Label(), footer = new Label();
        private readonly Button btnRename = new Button(), btnUndo = new Button(), btnCsv = new Button(), btnHelp = new Button(), btnMark = new Button(), btnSummary = new Button();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Result of the last completed scan. It is null before the first scan and for the whole
        /// time a scan runs, because StartScan clears it, which also disables the result-based
        /// buttons.
        /// </summary>
        private ScanResult? last;
        /// <summary>
        /// Created anew for each scan. The cancel button only signals this source; the scan decides
        /// for itself when to observe the token.
        /// </summary>
        private CancellationTokenSource? cts;
        /// <summary>
        /// Count of checked entries. The scan thread writes it through Interlocked.Exchange and the
        /// timer reads it through Interlocked.Read, so the 64-bit value is never read half-written.
        /// </summary>
        private long curCount;
        /// <summary>
        /// Volatile because the scan thread writes it and the UI timer reads it without a lock.
        /// </summary>
        private volatile string curDir = "";
        /// <summary>
        /// Findings so far, written by the scan thread and read by the UI timer like curDir.
        /// </summary>
        private volatile int curHits;
        /// <summary>
        /// busy drives UpdateButtons and F5 handling. suppressCheck lets code set or rebuild
        /// checkmarks without the ItemCheck veto interfering.
        /// </summary>
        private bool busy, suppressCheck;

        public MainForm()
        {
            Text = "GarriRia " + Texts.Version;
            Font = Theme.Body;
            AutoScaleMode = AutoScaleMode.Font;
            MinimumSize = new Size(960, 620);
            Size = new Size(1180, 760);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            // Extracting the icon can throw, for example when the executable path cannot be read;
            // the window then keeps its default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // Six rows: header, path bar, option checkboxes, the result list taking all remaining
            // height, the detail and actions block, and the footer line.
            var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 6, Padding = new Padding(20, 12, 20, 8) };
            root.Paint += (s, e) => Theme.PaintGradientBackground(root, e);
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 68));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 74));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 182));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));

            // Kopf
            var header = new Panel { Dock = DockStyle.Fill, BackColor = Color.Transparent, Margin = new Padding(0, 0, 0, 8) };
            // Draws a small accent dot left of the title and a separator line along the bottom
            // edge of the header.
            header.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using var b = new SolidBrush(Theme.Accent);
                e.Graphics.FillEllipse(b, 0, 12, 14, 14);
                using var p = new Pen(Theme.Border);
                e.Graphics.DrawLine(p, 0, header.Height - 1, header.Width, header.Height - 1);
            };
            var hdrTitle = new Label { Text = "GarriRia", Font = Theme.Heading, ForeColor = Theme.Text, AutoSize = true, Location = new Point(26, 4), BackColor = Color.Transparent };
            var hdrSub = new Label { Text = "Zu lange Pfade und problematische Namen · lokal, ohne Konto", Font = Theme.Subhead, ForeColor = Theme.Muted, AutoSize = true, Location = new Point(28, 40), BackColor = Color.Transparent };
            BrandTypography.StyleTitle(hdrTitle);
            header.Controls.Add(hdrTitle);
            header.Controls.Add(hdrSub);
            root.Controls.Add(header, 0, 0);

            // Leiste
            var bar = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 6, RowCount = 1, Padding = new Padding(0, 8, 0, 0), BackColor = Color.Transparent };
            // Only column 1, the path box, stretches; the label and buttons size to their content.
            for (int i = 0; i < 6; i++) bar.ColumnStyles.Add(i == 1 ? new ColumnStyle(SizeType.Percent, 100) : new ColumnStyle(SizeType.AutoSize));

            var lblPath = new Label { Text = "Ordner:", AutoSize = true, Margin = new Padding(0, 10, 8, 0), BackColor = Color.Transparent };
            txtPath.Dock = DockStyle.Fill; txtPath.Margin = new Padding(0, 5, 8, 0); txtPath.Height = 32;
            txtPath.AccessibleName = "Ordnerpfad";
            txtPath.AccessibleDescription = "Pfad des Ordners, der geprüft werden soll";
            Setup(btnBrowse, "Ordner wählen …", (s, e) => Browse());
            Setup(btnScan, "Prüfen", (s, e) => StartScan());
            Setup(btnCancel, "Abbrechen", (s, e) => cts?.Cancel());
            btnCancel.Enabled = false;
            Setup(btnHelp, "Hilfe", (s, e) =>
            {
                using var d = new TextDialog("GarriRia – Hilfe",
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
                    "- 'Rückgängig ...' wählt ein Protokoll (das letzte ist vorbelegt), zeigt eine Vorschau und benennt zurück. Das geht nur, wenn der neue Name noch existiert und der alte Name frei ist.\r\n\r\n" +
                    "EXPORT\r\n" +
                    "- 'CSV speichern ...' schreibt die Liste (Semikolon, UTF-8) für Excel.\r\n\r\n" +
                    "KOMMANDOZEILE\r\n" +
                    "  GarriRia.exe --scan <Ordner> [--csv <Datei>] [--hinweise]\r\n" +
                    "  GarriRia.exe --help\r\n" +
                    "  GarriRia.exe --version\r\n" +
                    "Die Kommandozeile prüft nur und ändert nichts.\r\n\r\n" +
                    "DATENSCHUTZ\r\n" +
                    "- Es werden nur Namen und Pfade gelesen, nie Dateiinhalte. Keine Netzwerkverbindung, keine Telemetrie.\r\n\r\n" +
                    "Lizenz: MIT. Keine Gewährleistung.\r\n" +
                    "Kontakt: https://hersteller.example/");
                d.ShowDialog(this);
            });
            // Makes Enter in the path box start a scan, in the same way F5 does.
            AcceptButton = btnScan;

            bar.Controls.AddRange(new Control[] { lblPath, txtPath, btnBrowse, btnScan, btnCancel, btnHelp });
            root.Controls.Add(bar, 0, 1);

            // Filterleiste
            var filters = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(0, 2, 0, 0), WrapContents = true, BackColor = Color.Transparent };
            chk255.Text = "Warnung ab 255"; chk260.Text = "Fehler ab 260"; chk400.Text = "OneDrive-Fehler ab 400"; chkUnusual.Text = "Sonderzeichen melden";
            // The three length checks start enabled and the unusual-character hint starts off;
            // Options reads these states when a scan starts.
            foreach (var c in new CheckBox[] { chk255, chk260, chk400 }) c.Checked = true;
            foreach (var c in new CheckBox[] { chk255, chk260, chk400, chkUnusual })
            {
                c.AutoSize = true; c.Margin = new Padding(0, 8, 12, 0); c.BackColor = Color.Transparent; filters.Controls.Add(c);
            }

            var lblFilter = new Label { Text = "Filter:", AutoSize = true, Margin = new Padding(12, 10, 8, 0), BackColor = Color.Transparent };
            txtFilter.Width = 90;
            txtFilter.AccessibleName = "Filter";
            txtFilter.AccessibleDescription = "Ergebnisse nach Text filtern";
            // Every keystroke rebuilds the whole list through Fill. Because items are recreated,
            // all rename checkmarks are lost whenever the filter text or the "Nur Fehler" box
            // changes.
            txtFilter.TextChanged += (s, e) => Fill();
            chkOnlyErrors.Text = "Nur Fehler"; chkOnlyErrors.AutoSize = true; chkOnlyErrors.Margin = new Padding(8, 8, 0, 0); chkOnlyErrors.BackColor = Color.Transparent;
            chkOnlyErrors.CheckedChanged += (s, e) => Fill();
            filters.Controls.AddRange(new Control[] { lblFilter, txtFilter, chkOnlyErrors });
            root.Controls.Add(filters, 0, 2);

            // Liste
            var listPanel = new Panel { Dock = DockStyle.Fill, BackColor = Color.Transparent, Padding = new Padding(0, 8, 0, 0) };
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.FullRowSelect = true;
            list.GridLines = true;
            list.HideSelection = false;
            // Checkmarks select entries for renaming; the ItemCheck handler below limits them to
            // entries that have a suggestion.
            list.CheckBoxes = true;
            list.MultiSelect = false;
            list.ShowItemToolTips = true;
            list.Columns.Add("Grad", 80);
            list.Columns.Add("Typ", 60);
            list.Columns.Add("Länge", 60);
            list.Columns.Add("Pfad", 430);
            list.Columns.Add("Problem", 260);
            list.Columns.Add("Vorschlag (neuer Name)", 240);
            list.AccessibleName = "Ergebnisse";
            list.AccessibleDescription = "Gefundene Pfadprobleme. Doppelklick öffnet den Eintrag im Explorer.";
            // Vetoes checking any row whose Finding has no Suggested name by forcing the new state
            // back to unchecked. The veto is skipped while suppressCheck is set.
            list.ItemCheck += (s, e) =>
            {
                if (suppressCheck) return;
                var f = list.Items[e.Index].Tag as Finding;
                if (f == null || f.Suggested == null) e.NewValue = CheckState.Unchecked;
            };
            list.SelectedIndexChanged += (s, e) => ShowDetail();
            // Owner drawing is turned off in high contrast, so the system colours apply there and
            // DrawFinding and the header painter are not used.
            list.OwnerDraw = !Theme.HighContrast;
            list.DrawColumnHeader += (s, e) =>
            {
                using (var b = new SolidBrush(Theme.Surface2)) e.Graphics.FillRectangle(b, e.Bounds);
                using (var p = new Pen(Theme.Border)) e.Graphics.DrawRectangle(p, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
                var r = new Rectangle(e.Bounds.X + 6, e.Bounds.Y, e.Bounds.Width - 8, e.Bounds.Height);
                TextRenderer.DrawText(e.Graphics, e.Header.Text, Theme.Body, r, Theme.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            };
            // In details view the subitems carry the custom look through DrawFinding, so the item
            // pass is left to the default drawing.
            list.DrawItem += (s, e) => { e.DrawDefault = true; };
            list.DrawSubItem += DrawFinding;
            list.DoubleClick += (s, e) => OpenSelected();
            listPanel.Controls.Add(list);
            root.Controls.Add(listPanel, 0, 3);

            // Untere Leiste
            var bottom = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, BackColor = Color.Transparent };
            // Detail text takes the spare height, with fixed rows below it for the action buttons
            // and the status area.
            bottom.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            bottom.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
            bottom.RowStyles.Add(new RowStyle(SizeType.Absolute, 54));

            detail.Multiline = true; detail.Dock = DockStyle.Fill; detail.ScrollBars = ScrollBars.Vertical;
            detail.AccessibleName = "Erklärung";
            detail.AccessibleDescription = "Detaillierte Erklärung zum ausgewählten Eintrag";
            bottom.Controls.Add(detail, 0, 0);

            var actions = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(0, 8, 0, 0), WrapContents = false, BackColor = Color.Transparent };
            Setup(btnMark, "Vorschläge markieren", (s, e) => MarkAll());
            Setup(btnRename, "Vorschau: Umbenennen …", (s, e) => RenamePreview());
            Setup(btnUndo, "Rückgängig …", (s, e) => UndoDialog());
            Setup(btnCsv, "CSV speichern …", (s, e) => SaveCsv());
            Setup(btnSummary, "Kurzbericht kopieren", (s, e) => CopySummary());
            foreach (var b in new Button[] { btnMark, btnRename, btnUndo, btnCsv, btnSummary })
                b.Paint += Theme.PaintDisabledButton;
            btnCancel.Paint += Theme.PaintDisabledButton;
            btnSummary.AccessibleName = "Kurzbericht ohne Pfade kopieren";
            actions.Controls.AddRange(new Control[] { btnMark, btnRename, btnUndo, btnCsv, btnSummary });
            bottom.Controls.Add(actions, 0, 1);

            banner.Dock = DockStyle.Top; banner.Height = 24; banner.Padding = new Padding(0, 2, 0, 0); banner.Visible = false; banner.BackColor = Color.Transparent;
            status.Dock = DockStyle.Fill; status.Padding = new Padding(0, 2, 0, 0);
            Theme.SetStatus(status, "Bereit: Ordner wählen und auf „Prüfen“ klicken. Das Prüfen verändert nichts.");
            status.AccessibleName = "Prüfstatus";
            status.AccessibleRole = AccessibleRole.StatusBar;
            var statusPanel = new Panel { Dock = DockStyle.Fill, BackColor = Color.Transparent };
            statusPanel.Controls.Add(status);
            statusPanel.Controls.Add(banner);
            bottom.Controls.Add(statusPanel, 0, 2);

            root.Controls.Add(bottom, 0, 4);
            // Fußzeile
            footer.Text = "GarriRia " + Texts.Version + "  ·  RaldaZo-Ware  ·  nur nach Vorschau umbenennen";
            footer.Dock = DockStyle.Fill;
            footer.ForeColor = Theme.HighContrast ? SystemColors.WindowText : Theme.Muted;
            footer.Font = Theme.Small;
            footer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            footer.BackColor = Color.Transparent;
            root.Controls.Add(footer, 0, 5);

            Controls.Add(root);

            // Prefills the user's documents folder so that a scan can start straight away.
            txtPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            timer.Interval = 250;
            // Updates the status only while busy, four times a second. It reads the counter
            // atomically and shows the current directory shortened to 50 characters.
            timer.Tick += (s, e) =>
            {
                if (!busy) return;
                Theme.SetStatus(status, "Läuft: Geprüft " + Interlocked.Read(ref curCount).ToString("N0") + " Dateien · Gefunden " + curHits.ToString("N0") + " · " + ShortPath(curDir, 50));
            };

            var tip = new ToolTip();
            tip.SetToolTip(btnBrowse, "Ordner wählen, der geprüft werden soll. Es wird nichts verändert.");
            tip.SetToolTip(btnScan, "Prüft Pfadlängen und problematische Namen (F5 / Eingabe). Verändert nichts.");
            tip.SetToolTip(btnCancel, "Bricht die laufende Prüfung ab. Bereits gefundene Treffer bleiben unvollständig.");
            tip.SetToolTip(btnHelp, "Zeigt die Nutzungshinweise zu diesem Programm.");
            tip.SetToolTip(btnMark, "Markiert alle angezeigten Einträge, für die ein Namensvorschlag vorliegt.");
            tip.SetToolTip(btnRename, "Zeigt eine Vorschau und benennt erst nach Bestätigung um. Nie überschreiben.");
            tip.SetToolTip(btnUndo, "Nimmt eine frühere Umbenennung anhand des Protokolls zurück.");
            tip.SetToolTip(btnCsv, "Speichert die angezeigte Liste als CSV-Datei (UTF-8, Semikolon).");
            tip.SetToolTip(chk255, "Warnt, wenn ein Pfad 255 Zeichen erreicht (knapp an der Windows-Grenze).");
            tip.SetToolTip(chk260, "Meldet Fehler, wenn ein Pfad die klassische Grenze von 260 Zeichen überschreitet.");
            tip.SetToolTip(chk400, "Meldet Fehler ab 400 Zeichen (OneDrive/SharePoint).");
            tip.SetToolTip(chkUnusual, "Zusätzlich ungewöhnliche Zeichen wie # % & oder Emojis als Hinweis auflisten.");
            tip.SetToolTip(chkOnlyErrors, "Blendet Warnungen und Hinweise aus, zeigt nur Fehler.");

            // KeyPreview is set, so F5 reaches the form even when a child control has focus. The
            // busy check keeps it from starting a second scan.
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.F5 && !busy) { StartScan(); e.Handled = true; }
            };

            // Sets the initial state: no result yet, so only scan, browse, undo and the path box
            // are usable.
            UpdateButtons();

            // Theme.Apply runs once the window is shown, and the lines after it set button styles,
            // icons and label colours so that these win over whatever Apply set.
            Shown += (sender, args) =>
            {
                Theme.Apply(this);
                foreach (var b in new Button[] { btnBrowse, btnHelp, btnMark, btnRename, btnUndo, btnCsv, btnSummary })
                    Theme.Outline(b);
                Theme.Primary(btnScan);
                Theme.DangerOutline(btnCancel);
                // Symbole für Prüfen und Abbrechen
                ActionIcons.Attach(btnScan, ActionGlyph.Search);
                ActionIcons.Attach(btnCancel, ActionGlyph.Cancel);
                Theme.DarkReadonly(detail);
                txtPath.Font = Theme.Mono;
                txtPath.BackColor = Theme.HighContrast ? SystemColors.Window : Theme.Surface2;
                txtPath.ForeColor = Theme.HighContrast ? SystemColors.WindowText : Theme.Text;
                // Sets the current status text again so that SetStatus can style it under the
                // theme that has just been applied.
                Theme.SetStatus(status, status.Text);
                status.BackColor = Color.Transparent;
                footer.ForeColor = Theme.HighContrast ? SystemColors.WindowText : Theme.Muted;
                hdrTitle.ForeColor = Theme.HighContrast ? SystemColors.WindowText : Theme.Text;
                hdrTitle.BackColor = Color.Transparent;
                hdrSub.ForeColor = Theme.HighContrast ? SystemColors.WindowText : Theme.Muted;
                hdrSub.BackColor = Color.Transparent;
            };
        }

        // ---------- Aufbau ----------

        private static string ShortPath(string p, int max)
        {
            // Null or empty input yields "", and text within max comes back unchanged.
            if (string.IsNullOrEmpty(p) || p.Length <= max) return p ?? "";
            // half is the share of the kept characters that goes to the front. For max 50: half =
            // 23, the tail keeps 50 - 3 - 23 = 24 characters, and the result is exactly 50 long.
            int half = (max - 3) / 2;
            // For small limits (max below 19, so half below 8) the text is only cut at the end.
            // For max 15, that gives the first 12 characters plus "...".
            if (half < 8) return p.Substring(0, max - 3) + "...";
            return p.Substring(0, half) + "..." + p.Substring(p.Length - (max - 3 - half));
        }

        /// <summary>
        /// Gives a button its text, autosizing, spacing and click handler.
        /// </summary>
        private void Setup(Button b, string text, EventHandler click)
        {
            b.Text = text; b.AutoSize = true; b.Margin = new Padding(0, 0, 8, 0);
            b.Click += click;
        }

        /// <summary>
        /// Everything that starts work or changes the list is locked while busy. The result actions
        /// also need last, but undo does not, because it works from log files alone.
        /// </summary>
        private void UpdateButtons()
        {
            btnScan.Enabled = !busy;
            btnBrowse.Enabled = !busy;
            btnCancel.Enabled = busy;
            bool have = last != null && !busy;
            btnRename.Enabled = have;
            btnMark.Enabled = have;
            btnCsv.Enabled = have;
            btnUndo.Enabled = !busy;
            btnSummary.Enabled = have;
            txtPath.Enabled = !busy;
            txtFilter.Enabled = !busy;
            UseWaitCursor = busy;
        }

        private void Browse()
        {
            using (var d = new FolderBrowserDialog { Description = "Ordner zum Prüfen wählen", SelectedPath = txtPath.Text })
                if (d.ShowDialog(this) == DialogResult.OK) txtPath.Text = d.SelectedPath;
        }

        /// <summary>
        /// Takes a snapshot of the checkbox states so that the worker never touches controls;
        /// changes during a running scan have no effect on it.
        /// </summary>
        private ScanOptions Options()
        {
            return new ScanOptions
            {
                Check255 = chk255.Checked,
                Check260 = chk260.Checked,
                Check400 = chk400.Checked,
                UnusualChars = chkUnusual.Checked
            };
        }

        // ---------- Prüfung ----------

        private void StartScan()
        {
            // The root text is passed unchecked; an invalid or missing folder surfaces as a
            // faulted task below.
            string root = txtPath.Text;
            var opt = Options();
            cts = new CancellationTokenSource();
            var token = cts.Token;

            // busy must be set before UpdateButtons, so the scan button is already disabled before
            // the task starts.
            busy = true;
            curCount = 0; curDir = ""; curHits = 0;
            UpdateButtons();
            timer.Start();
            list.Items.Clear();
            detail.Text = "";
            // Clearing the previous result keeps stale findings from feeding the rename, CSV and
            // summary actions during the scan.
            last = null;
            banner.Visible = false;
            Theme.SetStatus(status, "Läuft: Prüfung startet …");

            // The progress callback runs on the scan thread, so it only writes the shared fields;
            // the UI timer displays them.
            Task.Run(() => Scanner.Scan(root, opt, token, (dir, n, hits) => { curDir = dir; Interlocked.Exchange(ref curCount, n); curHits = hits; }))
                .ContinueWith(t =>
                {
                    // The continuation runs on a pool thread and may finish after the window has
                    // closed; BeginInvoke needs a live handle, so it is skipped then.
                    if (IsDisposed || !IsHandleCreated) return;
                    BeginInvoke((Action)(() =>
                    {
                        timer.Stop();
                        busy = false;
                        // On failure, last stays null, so the result buttons remain disabled and
                        // only a message is shown.
                        if (t.IsFaulted)
                        {
                            UpdateButtons();
                            var ex = t.Exception!.GetBaseException();
                            // The checks run in order: DirectoryNotFoundException first, then
                            // access denied, then any ArgumentException such as a malformed path.
                            // Any other exception gets the generic message.
                            string msg = ex is System.IO.DirectoryNotFoundException ? "Ordner nicht gefunden."
                                : ex is UnauthorizedAccessException ? "Zugriff auf den Ordner verweigert."
                                : ex is ArgumentException ? "Ungültiger Ordnerpfad." : "Ordner konnte nicht geprüft werden.";
                            Theme.SetStatus(status, "Fehler: " + msg + " Wählen Sie einen anderen Ordner und prüfen Sie erneut.");
                            return;
                        }
                        // Only a successful run sets last. UpdateButtons then enables the result
                        // actions, and Fill renders the list through the current filters.
                        last = t.Result;
                        UpdateButtons();
                        Fill();
                        Theme.SetStatus(status, Summary.State(last) + ": " + Summary.Text(last));
                        ShowBanner();
                    }));
                });
        }

        // ---------- Liste ----------

        private IEnumerable<Finding> Filtered()
        {
            // Applies the "Nur Fehler" box and the free-text filter. The text matches, ignoring
            // case, in either the full path or the short text. SaveCsv uses the same sequence, so
            // the export matches what is visible.
            if (last == null) return Array.Empty<Finding>();
            IEnumerable<Finding> q = last.Findings;
            if (chkOnlyErrors.Checked) q = q.Where(f => f.Max == Severity.Fehler);
            string t = txtFilter.Text.Trim();
            if (t.Length > 0)
                q = q.Where(f => f.FullPath.IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0
                              || f.ShortText.IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0);
            // Sorts by Max descending in the order of the Severity enum, then by path ignoring
            // case, so that equal severities group alphabetically.
            return q.OrderByDescending(f => f.Max).ThenBy(f => f.FullPath, StringComparer.OrdinalIgnoreCase);
        }

        private void Fill()
        {
            // Keeps the ItemCheck handler out of the rebuild. Row colours follow the theme, or the
            // system text colour in high contrast.
            suppressCheck = true;
            list.BeginUpdate();
            list.Items.Clear();
            foreach (var f in Filtered())
            {
                var li = new ListViewItem(f.Max.ToString());
                li.SubItems.Add(f.IsDirectory ? "Ordner" : "Datei");
                li.SubItems.Add(f.PathLength.ToString());
                li.SubItems.Add(f.FullPath);
                li.SubItems.Add(f.ShortText);
                li.SubItems.Add(f.Suggested ?? "");
                li.Tag = f;
                li.ToolTipText = f.FullPath;
                li.ForeColor = Theme.HighContrast ? SystemColors.WindowText : StripeColor(f);
                li.BackColor = Theme.Surface2;
                list.Items.Add(li);
            }
            list.EndUpdate();
            suppressCheck = false;
        }

        private static Color StripeColor(Finding f)
        {
            // Colour precedence: any of these kinds makes the row danger-coloured, whatever else
            // it has. A finding with both PathLen260 and TrailingDot is therefore danger, not
            // warning.
            if (f.Issues.Any(i => i.Kind == IssueKind.InvalidChar || i.Kind == IssueKind.ControlChar || i.Kind == IssueKind.ReservedName
                || i.Kind == IssueKind.TrailingSpace || i.Kind == IssueKind.TrailingDot || i.Kind == IssueKind.LeadingSpace || i.Kind == IssueKind.PathLen400))
                return Theme.Danger;
            // Reached only when no danger kind is present; a case conflict or a path over the 260
            // limit shows as warning.
            if (f.Issues.Any(i => i.Kind == IssueKind.CaseConflict || i.Kind == IssueKind.PathLen260))
                return Theme.Warning;
            if (f.Issues.Any(i => i.Kind == IssueKind.PathLen255 || i.Kind == IssueKind.UnusualChar)) return Theme.Muted;
            // Fallback for findings with none of the listed kinds, chosen by Max alone.
            return f.Max == Severity.Fehler ? Theme.Danger : f.Max == Severity.Warnung ? Theme.Warning : Theme.Accent;
        }

        private void DrawFinding(object? sender, DrawListViewSubItemEventArgs e)
        {
            var f = e.Item.Tag as Finding;
            // Alternates the row background by index, so striping follows the current filtered
            // order.
            using (var bg = new SolidBrush(e.ItemIndex % 2 == 0 ? Theme.Surface : Theme.Surface2))
                e.Graphics.FillRectangle(bg, e.Bounds);
            // A 3-pixel strip at the left of the first column marks the row colour from
            // StripeColor.
            if (e.ColumnIndex == 0 && f != null)
                using (var stripe = new SolidBrush(StripeColor(f)))
                    e.Graphics.FillRectangle(stripe, e.Bounds.X, e.Bounds.Y, 3, e.Bounds.Height);
            var font = list.Font;
            var color = Theme.Text;
            if (e.ColumnIndex == 3) font = Theme.Mono; // Pfade
            // The length column is drawn bold in the row colour, and the path column uses the
            // monospace font.
            if (e.ColumnIndex == 2) { font = Theme.BodyBold; color = f != null ? StripeColor(f) : Theme.Text; }
            if (e.ColumnIndex == 0 && f != null) color = StripeColor(f);
            var r = e.Bounds;
            // The first column's text is indented 6 pixels so it clears the colour strip.
            if (e.ColumnIndex == 0) r = new Rectangle(r.X + 6, r.Y, r.Width - 6, r.Height);
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, font, r, color, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        }

        private void ShowBanner()
        {
            if (last == null) { banner.Visible = false; return; }
            // Counts are grouped by the same colour precedence as the rows: danger counts as
            // critical, warning as warnings, and accent or muted as hints. The three counts
            // together cover every finding unless theme colours coincide.
            int red = last.Findings.Count(f => StripeColor(f) == Theme.Danger);
            int warn = last.Findings.Count(f => StripeColor(f) == Theme.Warning);
            int info = last.Findings.Count(f => StripeColor(f) == Theme.Accent || StripeColor(f) == Theme.Muted);
            banner.Visible = true;
            banner.BackColor = Color.Transparent;
            banner.ForeColor = Theme.Text;
            banner.Text = "Hinweis: Scan abgeschlossen — " + red.ToString() + " kritisch · " + warn.ToString() + " Warnungen · " + info.ToString() + " Hinweise";
        }

        private void OpenSelected()
        {
            if (list.SelectedItems.Count == 0) return;
            var f = list.SelectedItems[0].Tag as Finding;
            if (f == null || string.IsNullOrEmpty(f.FullPath)) return;
            try
            {
                // Opens Explorer with the entry selected. The path is quoted so that spaces stay
                // inside the single /select argument.
                Process.Start("explorer.exe", "/select,\"" + f.FullPath + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Ordner öffnen", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private static bool HasCharIssue(Finding f)
        {
            if (f.Issues.Any(i => i.Kind == IssueKind.InvalidChar || i.Kind == IssueKind.ControlChar || i.Kind == IssueKind.UnusualChar))
                return true;
            if (f.Max == Severity.Hinweis && f.ShortText.IndexOf("Zeichen", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            return false;
        }

        private void ShowDetail()
        {
            // Shows the full path with its length, then the long explanation, then either the
            // suggestion (plus any note), the note alone, or a line saying there is no automatic
            // suggestion.
            if (list.SelectedItems.Count == 0) { detail.Text = ""; return; }
            var f = list.SelectedItems[0].Tag as Finding;
            if (f == null) return;
            string text = f.FullPath + "  (" + f.PathLength.ToString() + " Zeichen)\r\n\r\n" + f.LongText;
            if (f.Suggested != null)
                text += "\r\n\r\nVorschlag: " + f.Suggested + (f.Note != null ? "\r\n" + f.Note : "");
            else if (f.Note != null)
                text += "\r\n\r\n" + f.Note;
            else
                text += "\r\n\r\nDafür gibt es keinen automatischen Vorschlag.";
            detail.Text = text;
        }

        // ---------- Umbenennen / Rückgängig / Export ----------

        private void MarkAll()
        {
            // Checks exactly the visible rows that have a suggestion and unchecks all others.
            // suppressCheck is set while this happens, so the veto does not run.
            suppressCheck = true;
            foreach (ListViewItem li in list.Items)
            {
                var f = li.Tag as Finding;
                li.Checked = f != null && f.Suggested != null;
            }
            suppressCheck = false;
        }

        private void RenamePreview()
        {
            // Rows hidden by a filter have no ListViewItem, so only visible checked entries can be
            // renamed.
            var marked = list.CheckedItems.Cast<ListViewItem>().Select(i => i.Tag as Finding)
                .Where(f => f != null && f.Suggested != null).ToList();
            if (marked.Count == 0)
            {
                MessageBox.Show(this, "Es ist nichts zum Umbenennen markiert. Nur Einträge mit Vorschlag lassen sich markieren.",
                    "Umbenennen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Each item keeps the full old path and only the new name.
            var items = marked.Select(f => new RenameItem { OldPath = f.FullPath, NewName = f.Suggested!, IsDirectory = f.IsDirectory }).ToList();
            var rows = new List<string[]>();
            // Preview rows go deepest path first, then by path. Renaming a parent before its child
            // would leave the child's OldPath pointing to a path that no longer exists.
            foreach (var it in items.OrderByDescending(i => Lp.Depth(i.OldPath)).ThenBy(i => i.OldPath, StringComparer.Ordinal))
            {
                // A null result means the item is ready; any message marks it as skipped in the
                // preview.
                string? err = Renamer.Validate(it);
                rows.Add(new[] { it.OldPath, it.NewName, err == null ? "bereit" : "wird übersprungen: " + err });
            }

            // The log path is chosen before the dialog so the user can see where the undo data
            // will go, and the same path is then given to Apply.
            string logFile = Renamer.NewLogPath();

            using (var d = new ListDialog("Umbenennen – Vorschau",
                   marked.Count.ToString() + " Einträge. Es wird nichts überschrieben. Zuerst die tiefsten Einträge, damit Pfade gültig bleiben. " +
                   "Das Protokoll zum Rückgängigmachen wird vorher geschrieben nach:\r\n" + logFile +
                   "\r\nVerknüpfungen und Verweise in anderen Dokumenten werden nicht angepasst.",
                   new[] { "Aktueller Pfad", "Neuer Name", "Status" }, new[] { 520, 260, 160 }, rows, "Jetzt umbenennen"))
                if (d.ShowDialog(this) != DialogResult.OK) return;

            // Nothing on disk changes unless the preview is confirmed with OK.
            List<RenameResult> results;
            try { results = Renamer.Apply(items, logFile); }
            catch (Exception ex)
            {
                // Kein Protokoll, nichts umbenannt
                MessageBox.Show(this, "Das Protokoll konnte nicht geschrieben werden, es wurde nichts umbenannt:\r\n" + ex.Message,
                    "Umbenennen nicht möglich", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Counts successes. Failed entries are shown, but the operation as a whole is not
            // treated as failed.
            int ok = results.Count(r => r.Ok);
            string msg = ok.ToString() + " von " + results.Count.ToString() + " Einträgen umbenannt.";
            // Only the first eight failures are listed, so the message box stays readable for
            // large batches.
            var skipped = results.Where(r => !r.Ok).Take(8).Select(r => r.OldPath + ": " + r.Error).ToList();
            if (skipped.Count > 0) msg += "\r\n\r\nNicht umbenannt:\r\n" + string.Join("\r\n", skipped);
            msg += "\r\n\r\nProtokoll: " + logFile + "\r\nMit 'Rückgängig …' lässt sich das zurücknehmen. Der Ordner wird jetzt erneut geprüft.";
            MessageBox.Show(this, msg, "Umbenennen", MessageBoxButtons.OK, ok == results.Count ? MessageBoxIcon.Information : MessageBoxIcon.Warning);

            // Paths have changed, so the old findings are stale; a new scan replaces them and also
            // clears the checkmarks.
            StartScan();
        }

        private void UndoDialog()
        {
            // Passing null as InitialDirectory when the log folder does not exist leaves the
            // starting folder to the dialog.
            string initial = System.IO.Directory.Exists(Renamer.LogDir) ? Renamer.LogDir : null!;
            // The newest log, if any, is preselected by file name.
            string latest = Renamer.LatestLog();
            using var dlg = new OpenFileDialog
            {
                Title = "Protokoll wählen",
                Filter = "Protokolle (*.tsv)|*.tsv",
                InitialDirectory = initial,
                FileName = latest != null ? System.IO.Path.GetFileName(latest) : ""
            };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            string file = dlg.FileName;

            List<UndoStep> steps;
            // Reads the chosen log without changing anything; an unreadable or malformed file ends
            // here with its message.
            try { steps = Renamer.UndoPreview(file); }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, "Protokoll nicht lesbar", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

            if (steps.Count == 0)
            {
                MessageBox.Show(this, "Das Protokoll enthält keine Umbenennungen.", "Rückgängig", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Each row shows the current (renamed) path and the name it would return to, together
            // with the step's Possible flag or its reason.
            var rows = steps.Select(s => new[] { s.NewPath, s.OldPath, s.Possible ? "bereit" : "wird übersprungen: " + s.Reason }).ToList();
            int possible = steps.Count(s => s.Possible);
            // When no step can be undone, a dialog with only an OK button shows the reasons, and
            // nothing is executed.
            if (possible == 0)
            {
                using (var d = new ListDialog("Rückgängig – nichts möglich", "In diesem Protokoll lässt sich nichts zurücknehmen.",
                       new[] { "Aktueller Pfad", "Zurück zu", "Status" }, new[] { 400, 400, 160 }, rows, "OK"))
                    d.ShowDialog(this);
                return;
            }

            using (var d = new ListDialog("Rückgängig – Vorschau",
                   possible.ToString() + " von " + steps.Count.ToString() + " Umbenennungen lassen sich zurücknehmen (in umgekehrter Reihenfolge).",
                   new[] { "Aktueller Pfad", "Zurück zu", "Status" }, new[] { 400, 400, 160 }, rows, "Jetzt rückgängig machen"))
                if (d.ShowDialog(this) != DialogResult.OK) return;

            List<RenameResult> results;
            // Undo works from the file again rather than from the previewed steps, so the state on
            // disk is evaluated at the moment of execution.
            try { results = Renamer.Undo(file); }
            catch (Exception ex) { MessageBox.Show(this, "Rückgängig nicht möglich: " + ex.Message, "Rückgängig", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

            int ok = results.Count(r => r.Ok);
            MessageBox.Show(this, ok.ToString() + " von " + results.Count.ToString() + " Einträgen zurückbenannt.",
                "Rückgängig", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // A new scan runs only if results were already on screen; otherwise the window stays
            // as it is.
            if (last != null) StartScan();
        }

        private void CopySummary()
        {
            // Does nothing without a finished result or while a scan runs, matching the disabled
            // button.
            if (last == null || busy) return;
            try
            {
                // Nur Zusammenfassung, keine konkreten Pfade
                Clipboard.SetText(Summary.State(last) + ": " + Summary.Text(last));
                Theme.SetStatus(status, "Erfolg: Kurzbericht ohne persönliche Pfade kopiert.");
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                // Clipboard.SetText throws ExternalException when another process holds the
                // clipboard; other exceptions are not caught here.
                Theme.SetStatus(status, "Fehler: Zwischenablage belegt. Bitte erneut versuchen.");
            }
        }

        private void SaveCsv()
        {
            using var d = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "pfad-doktor-ergebnis.csv" };
            if (d.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // Exports Filtered(), so text and error filters apply and the file matches the
                // visible list, not the full result.
                Csv.Save(d.FileName, Filtered());
                Theme.SetStatus(status, "Erfolg: CSV gespeichert. Sie enthält Pfade; vor dem Weitergeben prüfen.");
            }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, "Speichern fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
    }
}
