/*
 * The look of the main window and the dialogs: fonts, a dark colour set, flat button styles, the
 * status colours and a few painters. In the system's high-contrast mode the styling methods leave
 * every control to the system colours. BrandTypography sets the header title, and ActionIcons
 * puts small drawn glyphs on the scan and cancel buttons.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GarriRia
{
    public static class Theme
    {
        public static readonly Font Body = new Font("Segoe UI", 9.5f);
        public static readonly Font BodyBold = new Font(Body, FontStyle.Bold);
        public static readonly Font Heading = new Font("Segoe UI", 17f);
        public static readonly Font Subhead = new Font("Segoe UI", 9.75f);
        public static readonly Font Mono = new Font(FontFamily.GenericMonospace, 9.5f);
        public static readonly Font Small = new Font("Segoe UI", 8.25f);

        public static readonly Color Surface = Color.FromArgb(30, 34, 41);
        public static readonly Color Surface2 = Color.FromArgb(39, 44, 53);
        public static readonly Color Border = Color.FromArgb(62, 69, 82);
        public static readonly Color Text = Color.FromArgb(230, 233, 239);
        public static readonly Color Muted = Color.FromArgb(154, 163, 178);
        public static readonly Color Accent = Color.FromArgb(63, 167, 214);
        public static readonly Color Danger = Color.FromArgb(229, 83, 75);
        public static readonly Color Warning = Color.FromArgb(227, 179, 65);

        public static bool HighContrast
        {
            get { return SystemInformation.HighContrast; }
        }

        /// <summary>Colours the control and all controls inside it; transparent ones stay transparent.</summary>
        public static void Apply(Control c)
        {
            if (HighContrast) return;
            bool input = c is TextBoxBase || c is ListView || c is ListBox || c is ComboBox;
            if (c.BackColor != Color.Transparent) c.BackColor = input ? Surface2 : Surface;
            c.ForeColor = Text;
            foreach (Control child in c.Controls) Apply(child);
        }

        public static void Primary(Button b)
        {
            Flat(b, Accent, Accent, Color.White);
        }

        public static void Outline(Button b)
        {
            Flat(b, Surface, Border, Text);
        }

        public static void DangerOutline(Button b)
        {
            Flat(b, Surface, Danger, Danger);
        }

        private static void Flat(Button b, Color back, Color border, Color fore)
        {
            b.AutoSize = true;
            if (HighContrast) return;
            b.FlatStyle = FlatStyle.Flat;
            b.FlatAppearance.BorderColor = border;
            b.BackColor = back;
            b.ForeColor = fore;
        }

        public static void DarkReadonly(TextBox tb)
        {
            tb.ReadOnly = true;
            if (HighContrast) return;
            tb.BackColor = Surface2;
            tb.ForeColor = Text;
        }

        /// <summary>Sets the text and colours it by the word before its first colon.</summary>
        public static void SetStatus(Label l, string text)
        {
            l.Text = text;
            if (HighContrast) return;
            int i = text.IndexOf(':');
            string word = i < 0 ? "" : text.Substring(0, i);
            l.ForeColor = word == "Fehler" ? Danger
                : word == "Teilweise" || word == "Abgebrochen" || word == "Hinweis – Fehler gefunden" ? Warning
                : word == "Erfolg" ? Accent
                : Muted;
        }

        public static void PaintGradientBackground(Control c, PaintEventArgs e)
        {
            if (HighContrast || c.Width <= 0 || c.Height <= 0) return;
            using (var b = new LinearGradientBrush(c.ClientRectangle, Surface, Surface2, LinearGradientMode.Vertical))
                e.Graphics.FillRectangle(b, c.ClientRectangle);
        }

        /// <summary>Draws a disabled button's face again with its image and its text in Muted.</summary>
        public static void PaintDisabledButton(object? sender, PaintEventArgs e)
        {
            if (!(sender is Button b) || b.Enabled || HighContrast) return;
            var inner = Rectangle.Inflate(b.ClientRectangle, -1, -1);
            using (var back = new SolidBrush(b.BackColor)) e.Graphics.FillRectangle(back, inner);
            var size = TextRenderer.MeasureText(b.Text, b.Font);
            int imageWidth = b.Image == null ? 0 : b.Image.Width + 4;
            int x = (b.Width - imageWidth - size.Width) / 2;
            if (b.Image != null) e.Graphics.DrawImage(b.Image, x, (b.Height - b.Image.Height) / 2);
            TextRenderer.DrawText(e.Graphics, b.Text, b.Font, new Point(x + imageWidth, (b.Height - size.Height) / 2), Muted);
        }
    }

    public static class BrandTypography
    {
        public static void StyleTitle(Label l)
        {
            l.Font = new Font(Theme.Heading, FontStyle.Bold);
        }
    }

    public enum ActionGlyph { Search, Cancel }

    public static class ActionIcons
    {
        /// <summary>Draws the glyph in the button's text colour and shows it before the text.</summary>
        public static void Attach(Button b, ActionGlyph glyph)
        {
            var bmp = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bmp))
            using (var p = new Pen(b.ForeColor, 2f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (glyph == ActionGlyph.Search)
                {
                    g.DrawEllipse(p, 2, 2, 8, 8);
                    g.DrawLine(p, 9, 9, 14, 14);
                }
                else
                {
                    g.DrawLine(p, 3, 3, 13, 13);
                    g.DrawLine(p, 13, 3, 3, 13);
                }
            }
            b.Image = bmp;
            b.TextImageRelation = TextImageRelation.ImageBeforeText;
        }
    }
}
