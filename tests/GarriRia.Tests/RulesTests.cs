/*
 * The rules that scanning, renaming and the export rest on: NameRules, the rename log's escaping,
 * the CSV cells and the order of Summary.State.
 */
using System.Collections.Generic;
using Xunit;

namespace GarriRia.Tests
{
    public class RulesTests
    {
        [Fact]
        public void Name_rules()
        {
            // Reserved-name matching treats "con " before the first dot as the device name.
            // "CONSOLE" is not reserved, so the stem must match as a whole and not as a prefix.
            Assert.True(NameRules.IsReserved("con .tar.gz"));
            Assert.False(NameRules.IsReserved("CONSOLE.txt"));

            // Expected: the colon becomes '-', '*' and '?' become '_', and the leading space,
            // trailing dot and trailing space disappear.
            Assert.Equal("a-b__", NameRules.Sanitize(" a:b*?. "));
            Assert.Equal("NUL_.txt", NameRules.Sanitize("NUL.txt"));

            // The parent is 3 + 233 = 236 characters. With the separator and "abcdefghi.txt" (13
            // characters) the path is exactly 250, so the stem is cut and the extension kept.
            string parent = "C:\\" + new string('p', 233);
            Assert.Equal("abcdefghi.txt", NameRules.Shorten("abcdefghijklmnop.txt", false, parent, 250));
            // With five more characters in the parent, Shorten returns null instead of a shorter
            // name.
            Assert.Null(NameRules.Shorten("abcdefghijklmnop.txt", false, parent + "qqqqq", 250));

            // The taken set ignores case, so "A.TXT" and "a.txt" count as the same name.
            var taken = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase) { "a.txt", "a (2).txt" };
            Assert.Equal("b.txt", NameRules.Uniquify("b.txt", "x", taken, false, false));
            // "a.txt" and "a (2).txt" are both taken, so the next free number, 3, is put before
            // the extension.
            Assert.Equal("a (3).txt", NameRules.Uniquify("a.txt", "A.TXT", taken, false, false));
            // A name equal to the entry's current name is returned unchanged, even though it is in
            // the taken set.
            Assert.Equal("a.txt", NameRules.Uniquify("a.txt", "a.txt", taken, false, false));
            // With both flags set, the counter goes after the whole name, extension included.
            Assert.Equal("a.txt (2)", NameRules.Uniquify("a.txt", "a.txt", taken, true, true));

            // CheckNewName returns a message for a rejected name and null for an accepted one; '#'
            // is accepted.
            Assert.Equal("Der neue Name ist leer.", NameRules.CheckNewName(""));
            Assert.Contains("Punkt am Ende", NameRules.CheckNewName("ende."));
            Assert.Null(NameRules.CheckNewName("a#b.txt"));
        }

        [Fact]
        public void Log_codec_round_trips_tab_newline_and_percent()
        {
            string raw = "a\tb\r\nc%41";
            // Tab, CR, LF and '%' become '%' plus two upper-case hex digits. Escaping '%' itself
            // is what keeps "%41" from decoding to 'A' on the way back.
            Assert.Equal("a%09b%0D%0Ac%2541", LogCodec.Enc(raw));
            Assert.Equal(raw, LogCodec.Dec(LogCodec.Enc(raw)));
            // A '%' without two characters after it is left as it is when decoding.
            Assert.Equal("50%", LogCodec.Dec("50%"));
        }

        [Fact]
        public void Csv_quotes_cells_and_guards_formulas()
        {
            var f = new Finding { FullPath = "=1+1", Name = "a;\"b\"", PathLength = 4 };
            f.Issues.Add(new Issue { Severity = Severity.Fehler, Text = "zwei\r\nZeilen" });
            string[] lines = Csv.Build(new[] { f }).Split(new[] { "\r\n" }, System.StringSplitOptions.None);

            // Expected cells: severity, "Datei", the path with an apostrophe before the leading
            // '=', and the name quoted with its quotes doubled because it holds ';' and '"'. Then
            // come the length, the text with CR and LF each turned into a space, and two empty
            // cells.
            Assert.Equal("Fehler;Datei;'=1+1;\"a;\"\"b\"\"\";4;zwei  Zeilen;;", lines[1]);
        }

        [Fact]
        public void Summary_state_order()
        {
            // Cancelled outranks Truncated, Truncated outranks an error issue, and once the only
            // issue is a Warnung the state is "Erfolg".
            var r = new ScanResult { Cancelled = true, Truncated = true };
            r.Findings.Add(new Finding());
            r.Findings[0].Issues.Add(new Issue { Severity = Severity.Fehler });
            Assert.Equal("Abgebrochen", Summary.State(r));
            r.Cancelled = false;
            Assert.Equal("Teilweise", Summary.State(r));
            r.Truncated = false;
            Assert.Equal("Hinweis – Fehler gefunden", Summary.State(r));
            r.Findings[0].Issues[0].Severity = Severity.Warnung;
            Assert.Equal("Erfolg", Summary.State(r));
        }
    }
}
