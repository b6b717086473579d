/*
 * Runs external compression tools from the folder returned by ProjectInfo.GetEipExePath: lzma.exe
 * packs or unpacks one file, and 7za.exe builds or extracts multi-file archives. Each method first
 * checks that its input exists, then builds a command line with quoted paths. It starts the tool
 * with no window and both output streams redirected, reads both streams, and waits for the tool to
 * exit. Problems come back as false rather than as exceptions. The two lzma methods do not inspect
 * the exit code, so true from them only means the tool started and finished; the 7z methods also
 * accept exit codes 0 and 1.
 */
using System.Diagnostics;
using System.IO;
using System;

namespace EIPBuilder.Utility
{
    static class Compression
    {
        public static bool Compress(String source, String destination)
        {
            if (!File.Exists(source))
                return false;

            try
            {
                // The tool path is the folder plus a backslash and the exe name, so the exe has to
                // sit directly in that folder.
                var path = ProjectInfo.GetEipExePath();
                // UseShellExecute must be false for the streams to be redirected; the command
                // becomes e "source" "destination", and the quotes keep paths containing spaces as
                // single arguments.
                string tool = path + @"\lzma.exe";

                // http://www.7-zip.org/sdk.html, LZMA SDK 7.10 beta or later
                var process = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,

                    FileName = tool,
                    Arguments = string.Concat("e \"", source, "\" \"", destination, "\""),
                };
                using (var p = Process.Start(process))
                {
                    // Reading the redirected output before WaitForExit lets the tool keep writing
                    // instead of stalling on a full pipe.
                    p.StandardOutput.ReadToEnd();
                    p.StandardError.ReadToEnd();

                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                string exMsg = ex.Message;
                // Any exception, such as a missing lzma.exe or an invalid path, is reported only
                // as false.
                return false;
            }

            // Reached whatever exit code the tool returned.
            return true;
        }

        public static bool Decompress(String source, String destination)
        {
            if (!File.Exists(source))
                return false;
            try
            {
                var path = ProjectInfo.GetEipExePath();
                String tool = path + @"\lzma.exe";
                // Same launch as Compress, but the "d" command decodes source into destination.
                var process = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,

                    FileName = tool,
                    Arguments = string.Concat("d \"", source, "\" \"", destination, "\""),
                };
                using (var p = Process.Start(process))
                {
                    p.StandardOutput.ReadToEnd();
                    p.StandardError.ReadToEnd();

                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                string exMsg = ex.Message;
                return false;
            }

            return true;
        }

        public static bool Compress7z(String destinationName, String[] sourceAry)
        {
            // http://www.7-zip.org/sdk.html, LZMA SDK 7.10 beta or later

            foreach (String source in sourceAry)
            {
                // A path counts if it is either a file or a folder; the first missing one returns
                // false before the old archive is touched.
                if (!File.Exists(source) && !Directory.Exists(source))
                    return false;
            }

            #region 刪除舊檔
            if (File.Exists(destinationName))
            {
                // 7za's "a" command adds to an existing archive, so deleting it first makes the
                // result hold only the current sources.
                File.Delete(destinationName);
            }
            #endregion

            #region 檔案列表
            String fileList = String.Empty;

            // Each path is quoted and followed by a space, e.g. {"C:\a b", "x.txt"} gives "C:\a b"
            // "x.txt" with a trailing space, which separates the last path from the switch
            // appended later.
            foreach (String file in sourceAry)
                fileList += "\"" + file + "\" ";    // 要有 \" 
            #endregion

            // compress files
            try
            {
                var path = ProjectInfo.GetEipExePath();
                string tool = path + @"\7za.exe";

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.FileName = tool;
                // The final command reads a "dest" "src1" "src2" -mx=1, where -mx=1 selects
                // 7-Zip's fastest compression level.
                startInfo.Arguments = "a " + '"' + destinationName + '"' + " " + fileList + "-mx=1";
                using (Process p = Process.Start(startInfo))
                {
                    p.StandardOutput.ReadToEnd();
                    p.StandardError.ReadToEnd();

                    p.WaitForExit();

                    // Exit code 1 is a warning, so both 0 and 1 count as success; every other code
                    // gives false.
                    if (p.ExitCode != (int)SevenZipResult.NoError && p.ExitCode != (int)SevenZipResult.Warning)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                string exMsg = ex.Message;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Exit codes returned by 7za.exe; only NoError and Warning are tested by name.
        /// </summary>
        enum SevenZipResult
        {
            NoError = 0,
            Warning = 1,
            FatalError = 2,
            CommandLineError = 7,
            NotEnoughMemoryForOperation = 8,
            UserStoppedTheProcess = 255
        }

        public static bool Decompress7z(String sourceName, String destinationFolder = "")
        {
            // http://www.7-zip.org/sdk.html, LZMA SDK 7.10 beta or later

            if (!File.Exists(sourceName))
                return false;


            // Unzip files
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = ProjectInfo.GetEipExePath() + @"\7za.exe";
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.RedirectStandardError = true;
                // A blank or whitespace-only folder leaves out -o, so 7za extracts into the
                // process's current directory; -y answers yes to every prompt, so existing files
                // are overwritten without blocking the hidden process.
                if (string.IsNullOrWhiteSpace(destinationFolder))
                {
                    // x [檔名] -y (若不指定目的地資料夾，則在現在的路徑)
                    processStartInfo.Arguments = $"x \"{sourceName}\" -y";
                }
                else
                {
                    // x [檔名] -o"[解壓縮目的地資料夾]\[資料夾名]" -y
                    processStartInfo.Arguments = $"x \"{sourceName}\" -o\"{destinationFolder}\" -y";
                }
                using (Process process = Process.Start(processStartInfo))
                {
                    process.StandardOutput.ReadToEnd();
                    process.StandardError.ReadToEnd();

                    process.WaitForExit();

                    if (process.ExitCode != (int)SevenZipResult.NoError && process.ExitCode != (int)SevenZipResult.Warning)
                    {
                        return (false);
                    }

                }
            }
            catch (Exception e)
            {
                string exMsg = e.Message;
                return false;
            }

            return true;
        }

    }
}
