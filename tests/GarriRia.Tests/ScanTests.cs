/*
 * A scan through Scanner.Scan on a real folder, and the Analyzer's length rules that the
 * window's 255/260/400 boxes switch.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GarriRia.Tests
{
    public class ScanTests
    {
        [Fact]
        public void Scan_finds_problem_names_and_long_paths()
        {
            // "Foto.JPG" and "foto.jpg" differ only in case, so one of them needs a new name.
            string dir = Folder.Make("Bericht: Q1.txt", "CON.txt", "ende.", "Foto.JPG", "foto.jpg", "gut.txt");
            // The two 120-character folders plus "lang.txt" add 251 characters to a folder name of
            // at least 21, so the file's path is over 260 wherever the temp directory is.
            string deep = Path.Combine(dir, new string('a', 120), new string('b', 120));
            Directory.CreateDirectory(deep);
            File.WriteAllText(Path.Combine(deep, "lang.txt"), "");

            var r = Scanner.Scan(dir, new ScanOptions(), CancellationToken.None, null);
            // Single also fails the test if a name is missing or found twice.
            Finding Get(string name) => r.Findings.Single(f => f.Name == name);

            Assert.Equal(IssueKind.InvalidChar, Get("Bericht: Q1.txt").Issues.Single().Kind);
            Assert.Equal("Bericht- Q1.txt", Get("Bericht: Q1.txt").Suggested);
            Assert.Equal(IssueKind.ReservedName, Get("CON.txt").Issues.Single().Kind);
            Assert.Equal(IssueKind.TrailingDot, Get("ende.").Issues.Single().Kind);
            // Of the case-only pair, "Foto.JPG" keeps its name and "foto.jpg" gets the counter
            // with its own spelling kept.
            Assert.Null(Get("Foto.JPG").Suggested);
            Assert.Equal("foto (2).jpg", Get("foto.jpg").Suggested);
            Assert.Contains(Get("lang.txt").Issues, i => i.Kind == IssueKind.PathLen260);
            // An entry with no problem produces no finding at all.
            Assert.DoesNotContain(r.Findings, f => f.Name == "gut.txt");

            // An already cancelled token gives a result marked Cancelled instead of an exception;
            // a missing root does throw.
            Assert.True(Scanner.Scan(dir, new ScanOptions(), new CancellationToken(true), null).Cancelled);
            Assert.Throws<DirectoryNotFoundException>(() =>
                Scanner.Scan(Path.Combine(dir, "fehlt"), new ScanOptions(), CancellationToken.None, null));
        }

        [Fact]
        public void Length_rules_follow_the_options()
        {
            // The directory is 3 + 265 = 268 characters, so "\x.txt" makes the path 274.
            // AnalyzeDirectory works on the strings alone, so no such folder has to exist.
            string dir = "C:\\" + new string('d', 265);
            var entries = new[] { new Entry("x.txt", false) };
            // The helper expects exactly one finding with exactly one issue, so a path over 400
            // reports only PathLen400 and not 260 as well.
            IssueKind Kind(string d, ScanOptions o) => Analyzer.AnalyzeDirectory(d, entries, o).Single().Issues.Single().Kind;

            Assert.Equal(IssueKind.PathLen260, Kind(dir, new ScanOptions()));
            Assert.Equal(IssueKind.PathLen400, Kind(dir + new string('e', 140), new ScanOptions()));
            // A disabled 260 check lets the 255 warning stand in for it; with both off nothing is found.
            Assert.Equal(IssueKind.PathLen255, Kind(dir, new ScanOptions { Check260 = false }));
            // With both checks off, a 274-character path produces no finding.
            Assert.Empty(Analyzer.AnalyzeDirectory(dir, entries, new ScanOptions { Check260 = false, Check255 = false }));
        }
    }
}
