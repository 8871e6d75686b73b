/*
 * A new empty folder under the temp directory for each test, and its entries in the program's own
 * display form (Lp.Join). The WinForms test and the console capture need the tests to run one at
 * a time.
 */
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarriRia.Tests
{
    internal static class Folder
    {
        public static string Make(params string[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), "garriria-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (string f in files) File.WriteAllText(Path.Combine(dir, f), f);
            return dir;
        }
    }
}
