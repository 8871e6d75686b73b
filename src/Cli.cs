/*
 * The command line that Program hands every "--" argument to. It prints the help or the version,
 * or checks a folder with Scanner.Scan, writes one line a finding and the summary, and with --csv
 * also saves the findings. It renames nothing. The result is the exit code: 0 after a check, 1 on
 * an error, 2 for wrong options.
 */
using System;
using System.Threading;

namespace GarriRia
{
    public static class Cli
    {
        public static int Run(string[] args)
        {
            string? root = null, csv = null;
            bool hints = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--help":
                        Console.WriteLine(Texts.CliHelp);
                        return 0;
                    case "--version":
                        Console.WriteLine("GarriRia " + Texts.Version);
                        return 0;
                    case "--hinweise":
                        hints = true;
                        break;
                    case "--scan":
                    case "--csv":
                        if (i + 1 >= args.Length || args[i + 1].StartsWith("--", StringComparison.Ordinal))
                            return WrongOptions(args[i] + " braucht einen Wert.");
                        if (args[i] == "--scan") root = args[++i];
                        else csv = args[++i];
                        break;
                    default:
                        return WrongOptions("Unbekannte Option: " + args[i]);
                }
            }
            if (root == null) return WrongOptions("--scan <Ordner> fehlt.");

            try
            {
                var r = Scanner.Scan(root, new ScanOptions { UnusualChars = hints }, CancellationToken.None, null);
                foreach (var f in r.Findings)
                    Console.WriteLine(f.Max + "\t" + f.PathLength + "\t" + f.FullPath + "\t" + f.ShortText
                        + (f.Suggested != null ? "\tVorschlag: " + f.Suggested : ""));
                Console.WriteLine(Summary.State(r) + ": " + Summary.Text(r));
                if (csv != null)
                {
                    Csv.Save(csv, r.Findings);
                    Console.WriteLine("CSV gespeichert: " + csv);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Fehler: " + ex.Message);
                return 1;
            }
        }

        private static int WrongOptions(string message)
        {
            Console.Error.WriteLine(message);
            Console.Error.WriteLine(Texts.CliHelp);
            return 2;
        }
    }
}
