/*
 * The check that Program runs before anything else: the build writes the SHA-256 of the program
 * file beside it (GarriRia.exe.sha256), and Verify compares it with the file as it is now. A
 * missing or unreadable checksum, or one that differs, ends the process with exit code 1.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace GarriRia
{
    internal static class AssemblyIntegrity
    {
        public static void Verify(Assembly assembly, string appDir)
        {
            string? expected = null, actual = null;
            try
            {
                string file = assembly.Location;
                expected = File.ReadAllText(Path.Combine(appDir, Path.GetFileName(file) + ".sha256")).Trim();
                using (var sha = SHA256.Create())
                using (var stream = File.OpenRead(file))
                    actual = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
            catch (Exception) { /* bleibt ungeprüft und damit abgelehnt */ }
            if (actual != null && string.Equals(expected, actual, StringComparison.OrdinalIgnoreCase)) return;

            Console.Error.WriteLine("GarriRia: Die Programmdatei ist beschädigt oder wurde verändert. Bitte installieren Sie GarriRia neu.");
            Environment.Exit(1);
        }
    }
}
