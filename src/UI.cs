/*
 * Two modal dialogs. ListDialog shows rows in a detail list and returns OK or Cancel from its
 * buttons. TextDialog shows text in a scrolling box with a close button. Both apply Theme styling
 * in their Shown handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarriRia {
  public class ListDialog : Form {
    public ListDialog(string title, string intro, string[] columns, int[] widths, List<string[]> rows, string okText) {
      Text = title;
      Font = Theme.Body;
      AutoScaleMode = AutoScaleMode.Font;
      Size = new Size(980, 560);
      MinimumSize = new Size(640, 360);
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      Label lbl = new Label() { Text = intro, Dock = DockStyle.Top, Height = 72, Padding = new Padding(12, 8, 12, 8) };
      ListView lv = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
      // widths needs at least as many entries as columns, or the indexer throws.
      for (int i = 0; i < columns.Length; i++) lv.Columns.Add(columns[i], widths[i]);
      foreach (string[] r in rows) lv.Items.Add(new ListViewItem(r));
      FlowLayoutPanel panel = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 52, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
      Button cancel = new Button() { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
      Button ok = new Button() { Text = okText, DialogResult = DialogResult.OK };
      panel.Controls.Add(cancel);
      panel.Controls.Add(ok);
      // The fill list is added before the top and bottom docked controls, so docking gives it only
      // the space those two leave.
      Controls.Add(lv);
      Controls.Add(lbl);
      Controls.Add(panel);
      // With no accept button, pressing Enter in the list does not confirm the dialog.
      AcceptButton = null;
      CancelButton = cancel;
      Shown += (s, e) => {
        Theme.Apply(this);
        Theme.Primary(ok);
        Theme.Outline(cancel);
      };
    }
  }
  public class TextDialog : Form {
    public TextDialog(string title, string text) {
      Text = title;
      Font = Theme.Body;
      Size = new Size(820, 640);
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      TextBox tb = new TextBox() {
        Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
        Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n"), AccessibleName = "Hilfetext"
      };
      Button close = new Button() { Text = "Schließen", Dock = DockStyle.Bottom, Height = 36, DialogResult = DialogResult.OK };
      Controls.Add(tb);
      Controls.Add(close);
      CancelButton = close;
      Shown += (s, e) => {
        Theme.Apply(this);
        Theme.Primary(close);
        Theme.DarkReadonly(tb);
        // Clears the selection, so the text is not shown fully selected when the box gets focus.
        tb.SelectionLength = 0;
      };
    }
  }
}
