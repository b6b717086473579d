using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// EIPBuilder started as its host starts it: one argument "LCID x x station+board name'folder", which Program parses
    /// before it runs MainForm; MainForm's Load opens the project folder "name_ECAT" in the folder given.
    /// </summary>
    public class EipStartTests
    {
        /// <summary>EIPBuilder.exe in 002's own output folder (beside its .config, which maps user32 under Mono).</summary>
        private static string Exe()
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string framework = Path.GetFileName(testDir);
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir));
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", ".."));
            return Path.Combine(root, "002_EIPBuilder", "bin", configuration, framework, "EIPBuilder.exe");
        }

        [Fact]
        public void StartsMainFormOnTheProjectFolderOfItsArgument()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eipstart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var startInfo = new ProcessStartInfo("mono", "\"" + Exe() + "\" \"1033 0 0 10 Demo'" + folder + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(Exe()),
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(startInfo))
            {
                try
                {
                    string projectFolder = Path.Combine(folder, "Demo_ECAT");
                    DateTime end = DateTime.Now.AddSeconds(90);
                    while (!Directory.Exists(projectFolder) && !process.HasExited && DateTime.Now < end)
                        Thread.Sleep(200);
                    Assert.True(Directory.Exists(projectFolder));
                    Thread.Sleep(2000);
                    Assert.False(process.HasExited);
                }
                finally
                {
                    if (!process.HasExited)
                        process.Kill();
                }
            }
        }
    }
}
