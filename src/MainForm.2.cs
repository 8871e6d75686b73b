/*
 * Hosts the desktop window that scans a chosen folder for path-length and naming findings, lists
 * them, and lets the user rename or undo renames with a preview first. StartScan runs Scanner.Scan
 * on a worker task; a progress callback writes shared counters, a UI timer reads them into the
 * status line, and the completion step stores the result in last. Fill, the filter controls and
 * the owner-drawn list all read from last through Filtered. Rename and undo hand their work to
 * Renamer and then start a new scan, so the list always reflects the disk afterwards. The busy
 * flag and UpdateButtons decide which actions are available at each stage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarriRia
{
    public class MainForm : Form
    {
        private readonly TextBox txtPath = new TextBox();
        private readonly Button btnBrowse = new Button();
        private readonly Button btnScan = new Button();
        private readonly Button btnCancel = new Button();
        private readonly CheckBox chk255 = new CheckBox();
        private readonly CheckBox chk260 = new CheckBox();
        private readonly CheckBox chk400 = new CheckBox();
        private readonly CheckBox chkUnusual = new CheckBox();
        private readonly CheckBox chkOnlyErrors = new CheckBox();
        private readonly TextBox txtFilter = new TextBox();
        private readonly ListView list = new ListView();
        private readonly TextBox detail = new TextBox();
        private readonly Label status = new Label();
        private readonly Label banner = new Label();
        private readonly Button btnRename = new Button();
        private readonly Button btnUndo = new Button();
        private readonly Button btnCsv = new Button();
        private readonly Button btnHelp = new Button();
        private readonly Button btnMark = new Button();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Result of the latest finished scan; null before the first scan, while a scan runs and
        /// after a failed one, which is what disables the result actions.
        /// </summary>
        private ScanResult last;
        /// <summary>
        /// Replaced by every StartScan; the Cancel button signals whichever source is current.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Written from the worker thread and read by the timer, so it is accessed through
        /// Interlocked to keep the 64-bit read whole.
        /// </summary>
        private long curCount;
        private volatile string curDir = "";
        private volatile int curHits;
        /// <summary>
        /// True from StartScan until the completion step runs on the UI thread; used only on the UI
        /// thread.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Set while the code itself changes check states, so the ItemCheck handler does not
        /// interfere with rows being built or marked.
        /// </summary>
        private bool suppressCheck;

        public MainForm()
        {
            Text = "GarriRia 1.1.1";
            Font = Theme.Body;
            AutoScaleMode = AutoScaleMode.Font;
            MinimumSize = new Size(900, 560);
            Size = new Size(1180, 720);
            StartPosition = FormStartPosition.CenterScreen;
            // Lets the form see F5 before the focused control does.
            KeyPreview = true;
            // Icon extraction failure is ignored; the window then keeps the default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 44, Padding = new Padding(8, 8, 8, 2), WrapContents = false };
            var lbl = new Label { Text = "Ordner:", AutoSize = true, Margin = new Padding(0, 6, 4, 0) };
            txtPath.Width = 460;
            txtPath.AccessibleName = "Ordnerpfad";
            Setup(btnBrowse, "Ordner wählen ...", (s, e) => Browse());
            Setup(btnScan, "Prüfen", (s, e) => StartScan());
            // Only signals the token; the scan stops when Scanner.Scan observes it, and the
            // completion step still runs.
            Setup(btnCancel, "Abbrechen", (s, e) => { if (cts != null) cts.Cancel(); });
            btnCancel.Enabled = false;
            Setup(btnHelp, "Hilfe", (s, e) => { using (var d = new TextDialog("GarriRia - Hilfe", HelpText)) d.ShowDialog(this); });
            top.Controls.AddRange(new Control[] { lbl, txtPath, btnBrowse, btnScan, btnCancel, btnHelp });

            var opts = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 38, Padding = new Padding(8, 2, 8, 2), WrapContents = false };
            chk255.Text = "Warnung ab 255"; chk260.Text = "Fehler ab 260"; chk400.Text = "Fehler ab 400 (OneDrive)"; chkUnusual.Text = "Auch ungewöhnliche Zeichen melden";
            // The three length checks start on; the unusual-characters check starts off.
            foreach (var c in new[] { chk255, chk260, chk400 }) c.Checked = true;
            foreach (var c in new[] { chk255, chk260, chk400, chkUnusual }) { c.AutoSize = true; c.Margin = new Padding(0, 6, 12, 0); opts.Controls.Add(c); }
            var fl = new Label { Text = "Filter:", AutoSize = true, Margin = new Padding(12, 8, 4, 0) };
            // Every keystroke rebuilds the list from the stored result; no new scan is started.
            txtFilter.Width = 200; txtFilter.AccessibleName = "Filter"; txtFilter.TextChanged += (s, e) => Fill();
            chkOnlyErrors.Text = "Nur Fehler"; chkOnlyErrors.AutoSize = true; chkOnlyErrors.Margin = new Padding(10, 6, 0, 0); chkOnlyErrors.CheckedChanged += (s, e) => Fill();
            opts.Controls.AddRange(new Control[] { fl, txtFilter, chkOnlyErrors });

            list.Dock = DockStyle.Fill; list.View = View.Details; list.FullRowSelect = true; list.GridLines = true; list.HideSelection = false;
            list.CheckBoxes = true; list.MultiSelect = false; list.ShowItemToolTips = true;
            list.Columns.Add("Grad", 80);
            list.Columns.Add("Typ", 60);
            list.Columns.Add("Länge", 60);
            list.Columns.Add("Pfad", 430);
            list.Columns.Add("Problem", 260);
            list.Columns.Add("Vorschlag (neuer Name)", 240);
            list.AccessibleName = "Ergebnisse";
            list.ItemCheck += (s, e) =>
            {
                // Fill and MarkAll set the flag while they change check states, so their changes
                // pass unchanged.
                if (suppressCheck) return;
                var f = list.Items[e.Index].Tag as Finding;
                // Nur Zeilen mit Vorschlag koennen gewaehlt werden.
                if (f == null || f.Suggested == null) e.NewValue = CheckState.Unchecked;
            };
            list.SelectedIndexChanged += (s, e) => ShowDetail();

            // Header, item and sub-item drawing are all handled below; DrawItem falls back to
            // default drawing and DrawSubItem paints the cells.
            list.OwnerDraw = true;
            list.DrawColumnHeader += (s, e) =>
            {
                using (var br = new SolidBrush(Theme.Surface2)) e.Graphics.FillRectangle(br, e.Bounds);
                using (var pen = new Pen(Theme.Border)) e.Graphics.DrawRectangle(pen, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
                var r = new Rectangle(e.Bounds.X + 6, e.Bounds.Y, e.Bounds.Width - 8, e.Bounds.Height);
                TextRenderer.DrawText(e.Graphics, e.Header.Text, Theme.Body, r, Theme.Text, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            };
            list.DrawItem += (s, e) => { e.DrawDefault = true; };
            list.DrawSubItem += DrawFinding;
            list.DoubleClick += (s, e) => OpenSelected();

            detail.Multiline = true; detail.ReadOnly = true; detail.Dock = DockStyle.Bottom; detail.Height = 110;
            detail.ScrollBars = ScrollBars.Vertical; detail.AccessibleName = "Erklärung";

            var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(8, 6, 8, 2), WrapContents = false };
            Setup(btnMark, "Alle Vorschläge markieren", (s, e) => MarkAll());
            Setup(btnRename, "Umbenennen (Vorschau) ...", (s, e) => RenamePreview());
            Setup(btnUndo, "Rückgängig ...", (s, e) => UndoDialog());
            Setup(btnCsv, "CSV speichern ...", (s, e) => SaveCsv());
            actions.Controls.AddRange(new Control[] { btnMark, btnRename, btnUndo, btnCsv });

            status.Dock = DockStyle.Bottom; status.Height = 26; status.Padding = new Padding(8, 4, 0, 0);
            status.Text = "Ordner wählen und auf 'Prüfen' klicken. Das Prüfen verändert nichts.";

            banner.Dock = DockStyle.Bottom; banner.Height = 28; banner.Padding = new Padding(8, 6, 8, 4); banner.Visible = false;

            // Bottom-docked controls stack upward in reverse order of adding. BringToFront puts
            // the list first in z-order, so it is docked last and fills the space the top and
            // bottom bars leave.
            Controls.Add(list); Controls.Add(detail); Controls.Add(actions); Controls.Add(status); Controls.Add(banner); Controls.Add(opts); Controls.Add(top);
            list.BringToFront();

            txtPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            timer.Interval = 250;
            // Runs on the UI thread every 250 ms; it only shows the latest values the worker
            // reported, so the counts may lag the scan slightly.
            timer.Tick += (s, e) =>
            {
                if (!busy) return;
                int found = curHits;
                status.Text = "Geprüft: " + Interlocked.Read(ref curCount).ToString("N0") + " Dateien | Gefunden: " + found.ToString("N0") + " | " + ShortPath(curDir, 50);
            };

            var tip = new ToolTip();
            tip.SetToolTip(btnBrowse, "Ordner wählen, der geprüft werden soll. Es wird nichts verändert.");
            tip.SetToolTip(btnScan, "Prüft Pfadlängen und problematische Namen (F5). Verändert nichts.");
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

            // F5 is ignored while a scan is running, matching the disabled Scan button.
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.F5 && !busy) { StartScan(); e.Handled = true; }
            };

            // Styling waits until the window is shown, after all controls exist; the monospace
            // fonts and muted status colour are set after Theme.Apply, so they are applied last.
            Shown += (s, e) =>
            {
                Theme.Apply(this);
                foreach (var b in new[] { btnBrowse, btnHelp, btnMark, btnRename, btnUndo, btnCsv }) Theme.Outline(b);
                Theme.Primary(btnScan);
                Theme.DangerOutline(btnCancel);
                detail.Font = Theme.Mono;
                txtPath.Font = Theme.Mono;
                status.ForeColor = Theme.Muted;
            };

            // Sets the initial state: scanning, browsing and undo allowed, result actions off
            // because last is still null.
            UpdateButtons();
        }

        /// <summary>
        /// Shortens a path by cutting out its middle. For an 80-character path and max 50, half is
        /// 23, so the result is the first 23 characters, "..." and the last 24, exactly 50 in
        /// total. If max is below 19, half drops under 8 and only the head is kept plus "...". Null
        /// yields an empty string.
        /// </summary>
        private static string ShortPath(string p, int max)
        {
            if (string.IsNullOrEmpty(p) || p.Length <= max) return p ?? "";
            int half = (max - 3) / 2;
            if (half < 8) return p.Substring(0, max - 3) + "...";
            return p.Substring(0, half) + "..." + p.Substring(p.Length - (max - 3 - half));
        }

        /// <summary>
        /// Common button layout plus the click handler, so each button is set up with one call.
        /// </summary>
        private void Setup(Button b, string text, EventHandler click)
        {
            b.Text = text;
            b.AutoSize = true;
            b.Margin = new Padding(0, 0, 6, 0);
            b.Padding = new Padding(8, 2, 8, 2);
            b.Click += click;
        }

        /// <summary>
        /// Scan and browse are mutually exclusive with cancel; rename, mark and CSV need a finished
        /// result. Undo works from log files alone, so it only waits for a scan to end.
        /// </summary>
        private void UpdateButtons()
        {
            btnScan.Enabled = !busy;
            btnBrowse.Enabled = !busy;
            btnCancel.Enabled = busy;
            bool got = last != null && !busy;
            btnRename.Enabled = got;
            btnMark.Enabled = got;
            btnCsv.Enabled = got;
            btnUndo.Enabled = !busy;
        }

        private void Browse()
        {
            // Opens the dialog at the typed path; the text box changes only if the user confirms.
            using (var dlg = new FolderBrowserDialog { Description = "Ordner zum Prüfen wählen", SelectedPath = txtPath.Text })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK) txtPath.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Snapshot of the check boxes taken when a scan starts; changing them later does not
        /// affect a running scan.
        /// </summary>
        private ScanOptions Options()
        {
            return new ScanOptions { Check255 = chk255.Checked, Check260 = chk260.Checked, Check400 = chk400.Checked, UnusualChars = chkUnusual.Checked };
        }

        /// <summary>
        /// Starts a background scan of the typed path. Clears old results at once so nothing stale
        /// stays actionable, then lets the completion step restore buttons and fill the list.
        /// </summary>
        private void StartScan()
        {
            string path = txtPath.Text;
            ScanOptions opts = Options();
            // A fresh token source per scan, so cancelling one scan never affects the next.
            cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            busy = true; curCount = 0; curDir = ""; curHits = 0;
            UpdateButtons(); timer.Start();
            list.Items.Clear(); detail.Text = ""; last = null;

            // The progress callback runs on the worker thread and only stores values in the shared
            // fields; the timer shows them.
            Task.Run(() => Scanner.Scan(path, opts, token, (d, n, hits) => { curDir = d; Interlocked.Exchange(ref curCount, n); curHits = hits; }))
                .ContinueWith(t =>
                {
                    // ContinueWith runs off the UI thread, so every control update is posted back
                    // with BeginInvoke.
                    BeginInvoke((Action)(() =>
                    {
                        timer.Stop(); busy = false;
                        // On failure, last stays null and only the innermost exception message is
                        // shown, both in the status line and in a message box.
                        if (t.IsFaulted)
                        {
                            UpdateButtons();
                            string message = t.Exception.GetBaseException().Message;
                            status.Text = "Fehler: " + message;
                            MessageBox.Show(this, message, "Prüfen nicht möglich", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        // The result is read only after the fault branch has returned, so Result
                        // is not read from a faulted task.
                        last = t.Result;
                        UpdateButtons(); Fill(); status.Text = Summary.Text(last); ShowBanner();
                    }));
                });
        }

        /// <summary>
        /// Returns the rows the list should show, taken from the last result. An empty array is
        /// returned when there is no result yet.
        /// </summary>
        private IEnumerable<Finding> Filtered()
        {
            if (last == null) return new Finding[0];
            IEnumerable<Finding> q = last.Findings;
            // The "only errors" filter keeps findings whose highest severity is Fehler.
            if (chkOnlyErrors.Checked) q = q.Where(f => f.Max == Severity.Fehler);
            string t = txtFilter.Text.Trim();
            // The filter text is trimmed, so whitespace alone shows everything; it matches the
            // full path or the short description, ignoring case under the current culture.
            if (t.Length > 0) q = q.Where(f => f.FullPath.IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0 || f.ShortText.IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0);
            // Sorted by the Severity value, highest first, then by path without regard to case, so
            // the worst findings head the list.
            return q.OrderByDescending(f => f.Max).ThenBy(f => f.FullPath, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rebuilds every row from Filtered; the Tag of each row holds its Finding, which drawing,
        /// details, marking and renaming rely on. Check marks are not kept across a rebuild.
        /// </summary>
        private void Fill()
        {
            // BeginUpdate keeps the list from redrawing once per added row.
            suppressCheck = true; list.BeginUpdate(); list.Items.Clear();
            foreach (var f in Filtered())
            {
                var it = new ListViewItem(f.Max.ToString());
                it.SubItems.Add(f.IsDirectory ? "Ordner" : "Datei");
                it.SubItems.Add(f.PathLength.ToString());
                it.SubItems.Add(f.FullPath);
                it.SubItems.Add(f.ShortText);
                it.SubItems.Add(f.Suggested ?? "");
                it.Tag = f;
                it.ToolTipText = f.FullPath;
                it.ForeColor = StripeColor(f);
                it.BackColor = Theme.Surface2;
                list.Items.Add(it);
            }
            list.EndUpdate(); suppressCheck = false;
        }

        /// <summary>
        /// Chooses a finding's colour tier; the first matching tier wins. A finding with both
        /// PathLen260 and UnusualChar is Warning, because the Danger tier is checked before the
        /// Muted tier.
        /// </summary>
        private static Color StripeColor(Finding f)
        {
            if (f.Issues.Any(i => i.Kind == IssueKind.InvalidChar || i.Kind == IssueKind.ControlChar || i.Kind == IssueKind.ReservedName || i.Kind == IssueKind.TrailingSpace || i.Kind == IssueKind.TrailingDot || i.Kind == IssueKind.LeadingSpace || i.Kind == IssueKind.PathLen400)) return Theme.Danger;
            if (f.Issues.Any(i => i.Kind == IssueKind.CaseConflict || i.Kind == IssueKind.PathLen260)) return Theme.Warning;
            if (f.Issues.Any(i => i.Kind == IssueKind.PathLen255 || i.Kind == IssueKind.UnusualChar)) return Theme.Muted;
            // Used only when no issue kind matches any tier; the colour then follows the highest
            // severity.
            return (f.Max == Severity.Fehler) ? Theme.Danger : (f.Max == Severity.Warnung ? Theme.Warning : Theme.Accent);
        }

        /// <summary>
        /// Paints each cell: alternating row backgrounds, a colour stripe in the first column, the
        /// path in monospace and the length in bold in the finding's colour.
        /// </summary>
        private void DrawFinding(object sender, DrawListViewSubItemEventArgs e)
        {
            var f = e.Item.Tag as Finding;
            // Row colour alternates by display index, not by the finding, so it shifts when the
            // filter changes.
            using (var br = new SolidBrush(e.ItemIndex % 2 == 0 ? Theme.Surface : Theme.Surface2)) e.Graphics.FillRectangle(br, e.Bounds);
            if (e.ColumnIndex == 0 && f != null)
            {
                // A 3-pixel bar at the left edge of the first column shows the tier colour.
                using (var br = new SolidBrush(StripeColor(f))) e.Graphics.FillRectangle(br, e.Bounds.X, e.Bounds.Y, 3, e.Bounds.Height);
            }
            Font font = list.Font;
            Color color = Theme.Text;
            if (e.ColumnIndex == 3) font = Theme.Mono;
            if (e.ColumnIndex == 2) { font = Theme.BodyBold; color = f != null ? StripeColor(f) : Theme.Text; }
            if (e.ColumnIndex == 0 && f != null) color = StripeColor(f);
            var r = e.Bounds;
            // The first column's text is moved 6 pixels right so it clears the stripe.
            if (e.ColumnIndex == 0) r = new Rectangle(r.X + 6, r.Y, r.Width - 6, r.Height);
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, font, r, color, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        /// <summary>
        /// Summarises the whole last result, not just the filtered rows, by counting findings per
        /// colour tier. Muted and Accent findings both count as hints.
        /// </summary>
        private void ShowBanner()
        {
            if (last == null) { banner.Visible = false; return; }
            int crit = last.Findings.Count(f => StripeColor(f) == Theme.Danger);
            int warn = last.Findings.Count(f => StripeColor(f) == Theme.Warning);
            int hint = last.Findings.Count(f => StripeColor(f) == Theme.Accent || StripeColor(f) == Theme.Muted);
            banner.Visible = true;
            banner.BackColor = Theme.Surface;
            banner.ForeColor = Theme.Text;
            banner.Text = "✓ Scan abgeschlossen: " + crit.ToString() + " kritisch  ·  " + warn.ToString() + " Warnungen  ·  " + hint.ToString() + " Hinweise";
        }

        /// <summary>
        /// Opens Explorer with the selected entry highlighted; the path is quoted so spaces are
        /// kept.
        /// </summary>
        private void OpenSelected()
        {
            if (list.SelectedItems.Count == 0) return;
            var f = list.SelectedItems[0].Tag as Finding;
            if (f == null || string.IsNullOrEmpty(f.FullPath)) return;
            try { Process.Start("explorer.exe", "/select,\"" + f.FullPath + "\""); }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, "Ordner öffnen", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        }

        /// <summary>
        /// True if the finding has an invalid, control or unusual character issue, or is a Hinweis
        /// whose short text contains "Zeichen".
        /// </summary>
        private static bool HasCharIssue(Finding f)
        {
            if (f.Issues.Any(i => i.Kind == IssueKind.InvalidChar || i.Kind == IssueKind.ControlChar || i.Kind == IssueKind.UnusualChar)) return true;
            if (f.Max == Severity.Hinweis && f.ShortText.IndexOf("Zeichen", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Shows full path, length and long explanation, followed by the suggestion and note, only
        /// the note, or a line saying there is no automatic suggestion.
        /// </summary>
        private void ShowDetail()
        {
            if (list.SelectedItems.Count == 0) { detail.Text = ""; return; }
            var f = list.SelectedItems[0].Tag as Finding;
            if (f == null) return;
            string t = f.FullPath + "  (" + f.PathLength.ToString() + " Zeichen)\r\n\r\n" + f.LongText;
            if (f.Suggested != null)
            {
                t += "\r\n\r\nVorschlag: " + f.Suggested + (f.Note != null ? "\r\n" + f.Note : "");
            }
            else if (f.Note != null)
            {
                t += "\r\n\r\n" + f.Note;
            }
            else
            {
                t += "\r\n\r\nDafür gibt es keinen automatischen Vorschlag.";
            }
            detail.Text = t;
        }

        /// <summary>
        /// Checks exactly the shown rows that have a suggestion and unchecks all the others.
        /// </summary>
        private void MarkAll()
        {
            // The handler is bypassed here because this loop applies the same suggestion rule
            // itself.
            suppressCheck = true;
            foreach (ListViewItem it in list.Items)
            {
                var f = it.Tag as Finding;
                it.Checked = (f != null && f.Suggested != null);
            }
            suppressCheck = false;
        }

        /// <summary>
        /// Collects checked rows with suggestions, shows a preview with a status per row, then
        /// renames through Renamer.Apply only after the user confirms, and rescans afterwards.
        /// </summary>
        private void RenamePreview()
        {
            // Rechecks for a suggestion, even though the ItemCheck handler already blocks checking
            // rows without one.
            var checkedFindings = list.CheckedItems.Cast<ListViewItem>().Select(i => i.Tag as Finding).Where(f => f != null && f.Suggested != null).ToList();
            if (checkedFindings.Count == 0)
            {
                MessageBox.Show(this, "Es ist nichts zum Umbenennen markiert. Nur Einträge mit Vorschlag lassen sich markieren.", "Umbenennen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            var items = checkedFindings.Select(f => new RenameItem { OldPath = f.FullPath, NewName = f.Suggested, IsDirectory = f.IsDirectory }).ToList();

            // Vorschau: alt / neu / Status. Entscheidung des Anwenders, dann ausfuehren.
            var rows = new List<string[]>();
            // Preview rows are ordered deepest path first (by Lp.Depth), then by path. Renaming a
            // parent before its children would change the paths of those children.
            foreach (RenameItem it in items.OrderByDescending(i => Lp.Depth(i.OldPath)).ThenBy(i => i.OldPath, StringComparer.Ordinal))
            {
                // A null result means the item is ready; any other text is shown as the reason it
                // will be skipped.
                string problem = Renamer.Validate(it);
                rows.Add(new[] { it.OldPath, it.NewName, (problem == null) ? "bereit" : "wird übersprungen: " + problem });
            }
            // The log path is fixed before the preview, so the dialog can show it and Apply writes
            // to the same file.
            string planedLog = Renamer.NewLogPath(null);

            string note = checkedFindings.Count.ToString() + " Einträge. Es wird nichts überschrieben. Zuerst die tiefsten Einträge, damit Pfade gültig bleiben. "
                + "Das Protokoll zum Rückgängigmachen wird vorher geschrieben nach:\r\n" + planedLog + "\r\n"
                + "Verknüpfungen und Verweise in anderen Dokumenten werden nicht angepasst.";
            // Leaving the preview without confirming returns before anything is renamed.
            using (var dlg = new ListDialog("Umbenennen - Vorschau", note, new[] { "Aktueller Pfad", "Neuer Name", "Status" }, new[] { 520, 260, 160 }, rows, "Jetzt umbenennen"))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
            }

            var results = Renamer.Apply(items, planedLog);
            int ok = results.Count(r => r.Ok);
            string message = ok.ToString() + " von " + results.Count.ToString() + " Einträgen umbenannt.";
            // At most eight failures are listed, so the message box stays readable.
            var failed = results.Where(r => !r.Ok).Take(8).Select(r => r.OldPath + ": " + r.Error).ToList();
            if (failed.Count > 0) message += "\r\n\r\nNicht umbenannt:\r\n" + string.Join("\r\n", failed);
            message += "\r\n\r\nProtokoll: " + planedLog + "\r\nMit 'Rückgängig ...' lässt sich das zurücknehmen. Der Ordner wird jetzt erneut geprüft.";
            MessageBox.Show(this, message, "Umbenennen", MessageBoxButtons.OK, (ok == results.Count) ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            // A rescan replaces the list, because renamed paths would make the old findings stale.
            StartScan();
        }

        /// <summary>
        /// Lets the user pick a rename log, previews which steps can be reversed, and runs
        /// Renamer.Undo after confirmation.
        /// </summary>
        private void UndoDialog()
        {
            // If the log folder is missing, the dialog opens in its default folder.
            string dir = Directory.Exists(Renamer.LogDir) ? Renamer.LogDir : null;
            // The most recent log is preselected by file name when there is one.
            string latest = Renamer.LatestLog(null);
            using (var ofd = new OpenFileDialog
            {
                Title = "Protokoll wählen",
                Filter = "Protokolle (*.tsv)|*.tsv",
                InitialDirectory = dir,
                FileName = (latest != null) ? Path.GetFileName(latest) : ""
            })
            {
                if (ofd.ShowDialog(this) != DialogResult.OK) return;
                string logPath = ofd.FileName;
                List<UndoStep> steps;
                // A log that cannot be read is reported and nothing is undone.
                try { steps = Renamer.UndoPreview(logPath); }
                catch (Exception ex) { MessageBox.Show(this, ex.Message, "Protokoll nicht lesbar", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
                if (steps.Count == 0) { MessageBox.Show(this, "Das Protokoll enthält keine Umbenennungen.", "Rückgängig", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

                // Each row shows where the entry is now (the renamed path) and the path it would
                // return to.
                var rows = steps.Select(s => new[] { s.NewPath, s.OldPath, s.Possible ? "bereit" : "wird übersprungen: " + s.Reason }).ToList();
                int possible = steps.Count(s => s.Possible);
                // When no step is possible, only an information list is shown, with no button to
                // proceed.
                if (possible == 0)
                {
                    using (var dlg = new ListDialog("Rückgängig - nichts möglich", "In diesem Protokoll lässt sich nichts zurücknehmen.", new[] { "Aktueller Pfad", "Zurück zu", "Status" }, new[] { 400, 400, 160 }, rows, "OK")) dlg.ShowDialog(this);
                    return;
                }
                using (var dlg = new ListDialog("Rückgängig - Vorschau",
                    possible.ToString() + " von " + steps.Count.ToString() + " Umbenennungen lassen sich zurücknehmen (in umgekehrter Reihenfolge).",
                    new[] { "Aktueller Pfad", "Zurück zu", "Status" }, new[] { 400, 400, 160 }, rows, "Jetzt rückgängig machen"))
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                }

                // Renamer.Undo reads the log again itself; the preview list is not passed to it.
                var res = Renamer.Undo(logPath);
                int ok = res.Count(r => r.Ok);
                MessageBox.Show(this, ok.ToString() + " von " + res.Count.ToString() + " Einträgen zurückbenannt.", "Rückgängig", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // A rescan runs only if a result was shown before, so the list does not hold
                // renamed paths.
                if (last != null) StartScan();
            }
        }

        /// <summary>
        /// Exports exactly what Filtered returns, so the current filter and "only errors" settings
        /// shape the file; check marks play no part.
        /// </summary>
        private void SaveCsv()
        {
            using (var sfd = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "pfad-doktor-ergebnis.csv" })
            {
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // Write errors are shown in a message box and the status line stays unchanged.
                    Csv.Save(sfd.FileName, Filtered());
                    status.Text = "Gespeichert: " + sfd.FileName + " (enthält die angezeigten Treffer mit Pfaden; vor dem Weitergeben prüfen).";
                }
                catch (Exception ex) { MessageBox.Show(this, ex.Message, "Speichern fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        /// <summary>
        /// Text shown in the help dialog; it describes the checks, rename and undo rules, and
        /// command-line options for the user.
        /// </summary>
        private const string HelpText =
@"GarriRia - Nutzung

PRÜFEN
- Ordner wählen (Schaltfläche 'Ordner wählen ...' oder Pfad eintragen) und auf 'Prüfen' klicken. Das Prüfen verändert nichts.
- Geprüft werden Pfadlänge (Warnung ab 255, Fehler ab 260 und ab 400 Zeichen), unzulässige Sonderzeichen, reservierte Namen (CON, PRN, AUX, NUL, COM1-9, LPT1-9), Leerzeichen oder Punkt am Namensende und Namen, die sich nur in der Groß-/Kleinschreibung unterscheiden.
- Sehr lange Pfade (über 259 Zeichen) werden mit dem Präfix \\?\ gelesen. Dafür ist keine Einstellung in Windows nötig.
- Systemordner (Windows, Programme, ProgramData, Papierkorb, System Volume Information) und Verknüpfungspunkte werden übersprungen.

ERGEBNIS
- Die Liste zeigt Schweregrad, Pfadlänge, Pfad, eine Kurzbeschreibung und gegebenenfalls einen Namensvorschlag.
- Eine Zeile anklicken: unten steht die Erklärung in Klartext.
- Filter: Suchtext und 'Nur Fehler'.

UMBENENNEN (NUR NACH VORSCHAU)
- Einträge mit Vorschlag per Häkchen markieren, dann 'Umbenennen (Vorschau) ...'.
- In der Vorschau steht alt und neu. Erst 'Umbenennen' führt es aus. Vorher wird das Protokoll geschrieben:
  %LOCALAPPDATA%\GarriRia\Protokolle
- Es wird nie überschrieben: Ist der neue Name schon vergeben, wird der Eintrag übersprungen.
- Verknüpfungen und Verweise in anderen Dokumenten werden nicht angepasst.

RÜCKGÄNGIG
- 'Rückgängig ...' wählt ein Protokoll (das letzte ist vorbelegt), zeigt eine Vorschau und benennt zurück. Das geht nur, wenn der neue Name noch existiert und der alte Name frei ist.

EXPORT
- 'CSV speichern ...' schreibt die Liste (Semikolon, UTF-8) für Excel.

KOMMANDOZEILE
  GarriRia.exe --scan <Ordner> [--csv <Datei>] [--hinweise]
  GarriRia.exe --help
  GarriRia.exe --version
Die Kommandozeile prüft nur und ändert nichts.

DATENSCHUTZ
- Es werden nur Namen und Pfade gelesen, nie Dateiinhalte. Keine Netzwerkverbindung, keine Telemetrie.

Lizenz: MIT. Keine Gewährleistung.
Kontakt: https://pfad-hilfe.example/";
    }
}
