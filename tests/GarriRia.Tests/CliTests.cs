/*
 * The command line through Cli.Run, with standard output and error captured.
 */
using System;
using System.IO;
using Xunit;

namespace GarriRia.Tests
{
    public class CliTests
    {
        /// <summary>
        /// Swaps Console.Out and Console.Error for string writers, runs Cli.Run and returns its
        /// exit code with both captured texts. The finally puts the old writers back even when
        /// Cli.Run throws, so later tests write to the real console again. Console is shared by the
        /// whole process, so this only holds while test parallelization stays off.
        /// </summary>
        private static (int code, string output, string error) Run(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            Console.SetOut(output);
            Console.SetError(error);
            // Tuple elements are evaluated left to right, so Cli.Run has finished before either
            // writer is read.
            try { return (Cli.Run(args), output.ToString(), error.ToString()); }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
        }

        [Fact]
        public void Scan_prints_findings_and_summary_and_saves_csv()
        {
            string dir = Folder.Make("CON.txt", "a#b.txt");
            string csv = Path.Combine(dir, "liste.csv");

            // "--hinweise" turns on the unusual-character check, which is what makes "a#b.txt" a
            // finding in this run.
            var (code, output, _) = Run("--hinweise", "--scan", dir, "--csv", csv);

            Assert.Equal(0, code);
            // The expected line is Max, path length, full path, short text and suggestion,
            // separated by tabs. The length dir.Length + 8 is the separator plus the seven
            // characters of "CON.txt".
            Assert.Contains("Fehler\t" + (dir.Length + 8) + "\t" + Lp.Join(dir, "CON.txt") + "\tReservierter Name\tVorschlag: CON_.txt", output);
            Assert.Contains("Ungewöhnliche Zeichen", output);
            Assert.Contains("Hinweis – Fehler gefunden: Geprüft: 2 Einträge.", output);
            string[] rows = File.ReadAllLines(csv);
            // A header row and one row for each of the two findings; liste.csv is written only
            // after the scan, so it is not itself scanned.
            Assert.Equal(3, rows.Length);
            Assert.StartsWith("Fehler;Datei;", rows[1]);

            // The same folder without "--hinweise" gives no unusual-character line.
            Assert.DoesNotContain("Ungewöhnliche Zeichen", Run("--scan", dir).output);
        }

        [Fact]
        public void Exit_codes_and_version()
        {
            // Scanning a folder that does not exist throws inside Scanner.Scan; Cli catches it,
            // writes "Fehler: " plus the message to standard error and returns 1.
            var missing = Run("--scan", Path.Combine(Path.GetTempPath(), "garriria-fehlt"));
            Assert.Equal(1, missing.code);
            Assert.StartsWith("Fehler: ", missing.error);

            var unknown = Run("--scan", ".", "--bunt");
            Assert.Equal(2, unknown.code);
            Assert.Contains(Texts.CliHelp, unknown.error);
            // "--scan" as the last argument has no value, which also gives exit code 2.
            Assert.Equal(2, Run("--scan").code);

            var help = Run("--help");
            // Trim drops the line break that Console.WriteLine adds after the help text.
            Assert.Equal((0, Texts.CliHelp), (help.code, help.output.Trim()));

            var version = Run("--version");
            Assert.Equal(0, version.code);
            Assert.Equal("GarriRia " + Texts.Version, version.output.Trim());
        }
    }
}
