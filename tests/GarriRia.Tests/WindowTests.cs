/*
 * The main window under Xvfb: a folder typed into the path box and "Prüfen" clicked fill the list
 * through the window's own scan; then a row's explanation, "Vorschläge markieren" (rows with a
 * suggestion only) and the text filter. Any exception of the theme or the window fails the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GarriRia.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// A depth-first search through nested controls that returns the first match or null.
        /// Callers use the result directly, so a control that cannot be found throws on the UI
        /// thread.
        /// </summary>
        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T t && match(t)) return t;
                var inner = Find(c, match);
                if (inner != null) return inner;
            }
            return null!;
        }

        [Fact]
        public void Scan_fills_the_list_for_filter_detail_and_marks()
        {
            string dir = Folder.Make("CON.txt", "ende.", "Foto.JPG", "foto.jpg");
            Exception? error = null;
            string[] rows = new string[0];
            int filtered = 0, marked = 0;
            string detail = "";
            // The form runs on its own STA thread with its own message loop. The test thread waits
            // in Join and then reads the values captured there.
            var ui = new Thread(() =>
            {
                var form = new MainForm();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                int ticks = 0;
                // Exceptions from event handlers reach Application.ThreadException. Storing the
                // exception and closing the form ends Application.Run, so Join still returns.
                Application.ThreadException += (s, e) => { error = e.Exception; form.Close(); };
                // Shown fires once the window is visible and its controls exist; the list fills
                // later, so the timer polls for it.
                form.Shown += (s, e) =>
                {
                    Find<TextBox>(form, t => t.AccessibleName == "Ordnerpfad").Text = dir;
                    Find<Button>(form, b => b.Text == "Prüfen").PerformClick();
                    timer.Start();
                };
                timer.Tick += (s, e) =>
                {
                    var list = Find<ListView>(form, l => l.AccessibleName == "Ergebnisse");
                    // The timer waits up to 200 ticks of 100 ms for rows. After that it goes on
                    // with an empty list, and Items[1] then throws.
                    if (list.Items.Count == 0 && ++ticks < 200) return;
                    timer.Stop();
                    // Column 3 holds the full path, which is compared with the Lp.Join paths
                    // below.
                    rows = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToArray();

                    // In the expected order row 1 is "ende.", and selecting it fills the
                    // explanation box.
                    list.Items[1].Selected = true;
                    detail = Find<TextBox>(form, t => t.AccessibleName == "Erklärung").Text;
                    // Three rows have a suggestion: CON.txt, "ende." and "foto.jpg"; "Foto.JPG"
                    // keeps its name and has none.
                    Find<Button>(form, b => b.Text == "Vorschläge markieren").PerformClick();
                    marked = list.CheckedItems.Count;

                    var filter = Find<TextBox>(form, t => t.AccessibleName == "Filter");
                    // "foto" keeps both case variants, so the filter ignores case, and the count
                    // is read right after the text changes.
                    filter.Text = "foto";
                    filtered = list.Items.Count;
                    form.Close();
                };
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();

            // The assertions run only after Join, once the UI thread has written every captured
            // value.
            Assert.Null(error);
            Assert.Equal(new[] { "CON.txt", "ende.", "Foto.JPG", "foto.jpg" }.Select(n => Lp.Join(dir, n)), rows);
            Assert.Contains("Der Name endet mit einem Punkt.", detail);
            Assert.EndsWith("Vorschlag: ende", detail);
            Assert.Equal(3, marked);
            Assert.Equal(2, filtered);
        }
    }
}
