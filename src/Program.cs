/*
 * Starts the program by calling AssemblyIntegrity.Verify with the executing assembly and its base
 * directory. If the first argument begins with "--", Cli.Run takes over and its result becomes the
 * exit code; otherwise the main window runs and the program returns 0.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace GarriRia
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var appDir = AppDomain.CurrentDomain.BaseDirectory ?? "";
            AssemblyIntegrity.Verify(Assembly.GetExecutingAssembly(), appDir);

            if (args.Length > 0 && args[0].StartsWith("--", StringComparison.Ordinal))
                return Cli.Run(args);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            return 0;
        }
    }
}
