/*
 * Two modal forms: one lists rows under fixed columns with confirm and cancel buttons, the other
 * shows read-only text with a close button. Both open centered over their parent, report their
 * outcome through DialogResult and apply the theme only once shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarriRia
{
    public class ListDialog : Form
    {
        /// <summary>
        /// widths needs at least as many entries as columns, and each row fills one item with its
        /// first element in the first column.
        /// </summary>
        public ListDialog(string title, string intro, string[] columns, int[] widths,
                          List<string[]> rows, string okText)
        {
            Text = title;
            Font = new Font("Segoe UI", 9.5f);
            AutoScaleMode = AutoScaleMode.Font;
            Size = new Size(980, 560);
            MinimumSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            var lblIntro = new Label
            {
                Text = intro, Dock = DockStyle.Top, Height = 64,
                Padding = new Padding(10, 8, 10, 4)
            };
            var list = new ListView
            {
                Dock = DockStyle.Fill, View = View.Details,
                FullRowSelect = true, GridLines = true
            };
            for (int i = 0; i < columns.Length; i++) list.Columns.Add(columns[i], widths[i]);
            foreach (string[] row in rows) list.Items.Add(new ListViewItem(row));
            var bottom = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 46,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(8)
            };
            // The panel flows right to left, so Cancel, which is added first, sits rightmost with
            // OK to its left.
            var btnCancel = new Button { Text = "Abbrechen", AutoSize = true,
                DialogResult = DialogResult.Cancel };
            var btnOk = new Button { Text = okText, AutoSize = true,
                DialogResult = DialogResult.OK };
            bottom.Controls.Add(btnCancel);
            bottom.Controls.Add(btnOk);
            // The Fill list is added before the Top and Bottom controls so that docking gives it
            // only the space they leave.
            Controls.Add(list);
            Controls.Add(lblIntro);
            Controls.Add(bottom);
            // Enter does not confirm the dialog, while Escape triggers Cancel.
            AcceptButton = null;
            CancelButton = btnCancel;
            Shown += (s, e) => { Theme.Apply(this); Theme.Primary(btnOk); };
        }
    }

    public class TextDialog : Form
    {
        public TextDialog(string title, string text)
        {
            Text = title;
            Font = new Font("Segoe UI", 9.5f);
            Size = new Size(820, 640);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            // Line endings are first reduced to LF and then widened to CRLF, since a multiline
            // TextBox only breaks lines at CRLF.
            var tb = new TextBox
            {
                Multiline = true, ReadOnly = true,
                ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n")
            };
            var close = new Button { Text = "Schließen", Dock = DockStyle.Bottom,
                Height = 34, DialogResult = DialogResult.OK };
            Controls.Add(tb);
            Controls.Add(close);
            CancelButton = close;
            // Clearing the selection keeps the text from opening highlighted.
            Shown += (s, e) => { Theme.Apply(this); Theme.Primary(close);
                                 tb.SelectionLength = 0; };
        }
    }
}
