/*
 * The start check: the built program beside its checksum starts, beside a changed checksum it
 * stops with exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GarriRia.Tests
{
    public class IntegrityTests
    {
        /// <summary>
        /// Runs the copied program under mono with "--version" and captures both streams. Both are
        /// read to the end before WaitForExit, and the exit code and standard error are returned.
        /// </summary>
        private static (int code, string error) Start(string exe)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" --version")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                string error = p.StandardError.ReadToEnd();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, error);
            }
        }

        [Fact]
        public void Changed_checksum_stops_the_program()
        {
            string dir = Folder.Make();
            string exe = Path.Combine(dir, "GarriRia.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarriRia.exe"), exe);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarriRia.exe.sha256"), exe + ".sha256");

            Assert.Equal(0, Start(exe).code);

            char[] sum = File.ReadAllText(exe + ".sha256").ToCharArray();
            // Switching the first character to '1' if it is '0', and to '0' otherwise, always
            // makes it differ from the real hash, even under a case-insensitive compare.
            sum[0] = sum[0] == '0' ? '1' : '0';
            File.WriteAllText(exe + ".sha256", new string(sum));
            var (code, error) = Start(exe);
            Assert.Equal(1, code);
            // Verify writes its German message to standard error before it exits with code 1.
            Assert.Contains("Die Programmdatei ist", error);
        }
    }
}
