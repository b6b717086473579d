/*
 * Installs the devices and modules of a parsed ESI into the ECAT data root. For each device it
 * writes an ini file and updates the ESICache, then copies the ESI file and any dictionary,
 * diagnostic or info reference files into ENIBuilder\EtherCAT. One InstallEsi overload queues the
 * cache update and the copies as actions in a ConcurrentBag for the caller to run later, and
 * reports progress through a shared counter. The other runs them inline and asks the user once
 * before the first install. Both filter work through existDevice, keyed by ini path for devices
 * and by "vendor.moduleIdent" for modules.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using Resource.Resx;

namespace Delta.ESIInstall
{
    /// <summary>
    /// Static, so ECAT_PROGRAM_DATA is shared by every caller in the process, and every derived
    /// path below is built from its value at the moment of use.
    /// </summary>
    public static class EsiInstallOperator
    {
        /// <summary>
        /// The vendor folder under the common application data folder.
        /// </summary>
        public const string VENDOR_FOLDER = "Northwind Systems";

        /// <summary>
        /// The ECAT data root (C:\ProgramData\Northwind Systems\Communication\ECAT Builder on
        /// Windows), where ini files, ESI files and ESICache.xml live; callers may point it elsewhere.
        /// </summary>
        public static string ECAT_PROGRAM_DATA =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + VENDOR_FOLDER + @"\Communication\ECAT Builder";

        /// <summary>
        /// 安裝 ESI 設備。
        /// </summary>
        /// <param name="esi">ESI.</param>
        /// <param name="existDevice">已安裝的設備集合。</param>       
        public static void InstallEsi(
            ESI esi, ESICache esiCache,
            HashSet<string> existDevice,
            ConcurrentBag<Action> updateCacheTasks,
            ref int importedDeviceCount,
            Action<int> progressNotify)
        {
            // Used both in ini file names and in module keys, so the two key forms share the same
            // vendor text.
            var vendorId = esi.Vendor.Id.ToString();

            foreach (var device in esi.Devices)
            {
                // The ini name joins vendor, product code and revision; if these format as 2, 4660
                // and 1, the path ends in ESIIni\2.4660.1.ini.
                var iniPath = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\ESIIni\\{vendorId}.{device.ProductCode}.{device.RevisionNo}.ini";
                var dbPath = iniPath.Replace(".ini", ".db");

                // The key is recorded before WriteIni runs, so a device that fails to write stays
                // marked and is not retried with the same set.
                if (existDevice.Contains(iniPath))
                {
                    continue;
                }

                existDevice.Add(iniPath);
            
                // Deferred work is queued only when the ini write succeeds.
                var isSaveIniFileOk = esi.WriteIni(iniPath, device);

                if (isSaveIniFileOk)
                {
                    // The action captures esi, esiCache and device and runs only when the caller
                    // invokes it. Here the copies follow UpdateCache whatever it returns, unlike
                    // the module action and the inline overload.
                    updateCacheTasks.Add(() =>
                    {
                        esi.UpdateCache(esiCache, device);

                        CopyFile(esi.EsiFilePath);
                        if (device.Profile != null)
                        {
                            if (!String.IsNullOrWhiteSpace(device.Profile.DictionaryFile))
                            {
                                // Reference files are read relative to the ESI file's folder and
                                // written under the same relative name below EtherCAT.
                                CopyReferenceFile(
                                    Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), device.Profile.DictionaryFile),
                                    device.Profile.DictionaryFile);
                            }
                            if (!String.IsNullOrWhiteSpace(device.Profile.DiagFile))
                            {
                                CopyReferenceFile(
                                    Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), device.Profile.DiagFile),
                                    device.Profile.DiagFile);
                            }
                        }                     
                    });
                }

                // it always assume device installation is successful
                Interlocked.Increment(ref importedDeviceCount);
                // The counter covers devices and modules together and also grows when WriteIni
                // fails, so progress tracks items visited rather than files written.
                if (progressNotify != null)
                {
                    progressNotify(importedDeviceCount);
                }
            }

            foreach (var module in esi.Modules)
            {
                // Module key example: vendor 2 with ModuleIdent 7000 gives "2.7000"; the key added
                // below uses the same text.
                if (existDevice.Contains(
                    $"{vendorId}.{module.ModuleIdent.ToString()}"))
                {
                    continue;
                }

                var moduleDB = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\ESIIni\\ModuleType.db";

                existDevice.Add($"{esi.Vendor.Id}.{module.ModuleIdent.ToString()}");

                var moduleSchemaDB = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\ESIIni\\ModuleTypeSchema.db";

                // Nothing is copied unless UpdateCache reports success for the module; the ESI
                // file itself is not copied for modules.
                updateCacheTasks.Add(() =>
                {
                    if (esi.UpdateCache(esiCache, module))
                    {
                        // Only the first InfoReference entry is copied.
                        if (esi.InfoReference.Any() && !String.IsNullOrWhiteSpace(esi.InfoReference.First()))
                        {
                            // no matter if files already exists, just overwrite it
                            CopyReferenceFile(
                                Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), esi.InfoReference.First()),
                                esi.InfoReference.First()
                                );
                        }
                        if (module.Profile != null)
                        {
                            if (!String.IsNullOrWhiteSpace(module.Profile.DictionaryFile))
                            {
                                CopyReferenceFile(
                                    Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), module.Profile.DictionaryFile),
                                    module.Profile.DictionaryFile);
                            }
                            if (!String.IsNullOrWhiteSpace(module.Profile.DiagFile))
                            {
                                CopyReferenceFile(
                                    Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), module.Profile.DiagFile),
                                    module.Profile.DiagFile);
                            }  
                        }
                    }
                });

                // it always assume module installation is successful
                Interlocked.Increment(ref importedDeviceCount);

                if (progressNotify != null)
                {
                    progressNotify(importedDeviceCount);
                }
            }
        }

        /// <summary>
        /// 安裝 ESI 設備。
        /// </summary>
        /// <param name="esi">ESI.</param>
        /// <param name="existDevice">已安裝的設備集合。</param>
        /// <param name="splashScreenManager">SplashScreenManager.</param>        
        public static bool InstallEsi(ESI esi, ESICache esiCache, HashSet<string> existDevice, ref bool isAskedInstall,
            SplashScreenManager splashScreenManager)
        {
            // Same vendor text as in the deferred overload, so keys and ini names match between
            // the two.
            var vendorId = $"{esi.Vendor.Id}";

            foreach (var device in esi.Devices)
            {
                // Devices the cache already holds are skipped before the prompt, so the question
                // is asked only when this ESI brings at least one new device.
                if (esi.IsDeviceExistInEsiCache(esiCache, device))
                {
                    continue;
                }

                // isAskedInstall is passed by ref so one flag can span several ESI files; it is
                // set before the dialog, so even a "No" keeps later calls from asking again.
                if (!isAskedInstall)
                {
                    // The wait form is closed so the dialog is not covered; the finally block
                    // reopens it on Yes, on No and on an exception.
                    if (splashScreenManager.IsSplashFormVisible)
                    {
                        splashScreenManager.CloseWaitForm();                    
                    }

                    isAskedInstall = true;

                    try
                    {
                        if (XtraMessageBox.Show(MultiLanguage.GetString("Main", "DETECTED_ATTACK_ESI_FILES"),
                            "ECAT Builder",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.No)
                        {
                            // Returning at the first new device means nothing from this ESI has
                            // been written yet when the user declines.
                            return false;
                        }
                    }
                    finally
                    {
                        splashScreenManager.ShowWaitForm();
                    }
                }

                var iniPath = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\ESIIni\\{vendorId}.{device.ProductCode}.{device.RevisionNo}.ini";
                var dbPath = iniPath.Replace(".ini", ".db");

                if (!existDevice.Contains(iniPath))
                {
                    var isSaveIniFileOk = esi.WriteIni(iniPath, device);

                    if (isSaveIniFileOk)
                    {
                        // Unlike the deferred overload, the copies here run only when the cache
                        // update succeeds.
                        bool isUpdateCacheOk = esi.UpdateCache(esiCache, device);

                        if (isUpdateCacheOk)
                        {
                            CopyFile(esi.EsiFilePath);
                            if (device.Profile != null)
                            {
                                if (!String.IsNullOrWhiteSpace(device.Profile.DictionaryFile))
                                {
                                    CopyReferenceFile(
                                        Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), device.Profile.DictionaryFile),
                                        device.Profile.DictionaryFile);
                                }
                                if (!String.IsNullOrWhiteSpace(device.Profile.DiagFile))
                                {
                                    CopyReferenceFile(
                                        Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), device.Profile.DiagFile),
                                        device.Profile.DiagFile);
                                }
                            }                         
                        }
                    }
                }
            }

            // Modules are filtered only through existDevice; the cache check and the prompt above
            // apply to devices.
            foreach (var module in esi.Modules)
            {
                if (existDevice.Contains($"{vendorId}.{module.ModuleIdent.ToString()}"))
                {
                    continue;
                }

                var moduleDB = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\ESIIni\\ModuleType.db";

                existDevice.Add($"{esi.Vendor.Id}.{module.ModuleIdent.ToString()}");

                var moduleSchemaDB = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\ESIIni\\ModuleTypeSchema.db";

                if (esi.UpdateCache(esiCache, module))
                {          
                    if (esi.InfoReference.Any() && !String.IsNullOrWhiteSpace(esi.InfoReference.First()))
                    {
                        // no matter if files already exists, just overwrite it
                        CopyReferenceFile(
                            Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), esi.InfoReference.First()),
                            esi.InfoReference.First()
                            );
                    }
                    if (module.Profile != null)
                    {
                        if (!String.IsNullOrWhiteSpace(module.Profile.DictionaryFile))
                        {
                            CopyReferenceFile(
                                Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), module.Profile.DictionaryFile),
                                module.Profile.DictionaryFile);
                        }
                        if (!String.IsNullOrWhiteSpace(module.Profile.DiagFile))
                        {
                            CopyReferenceFile(
                                Path.Combine(Path.GetDirectoryName(esi.EsiFilePath), module.Profile.DiagFile),
                                module.Profile.DiagFile);
                        }
                    }
                }
            }

            // Also true when every device and module was skipped.
            return true;
        }

        // 複製檔案到路徑，回傳檔案路徑。
        private static string CopyFile(string path)
        {
            var name = Path.GetFileName(path);
            // The target is the EtherCAT folder under the current data root, keeping only the
            // source's file name.
            var filePath = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\EtherCAT\\{name}";

            // Exact, case-sensitive string equality: when the ESI already sits at its target, a
            // plain copy onto itself would throw, so the file makes a round trip through a "~"
            // temp copy, for example EtherCAT\Foo.xml via EtherCAT\~Foo.xml.
            if (path == filePath)
            {
                filePath = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\EtherCAT\\~{name}";

                File.Copy(path, filePath, true);
                // Clearing attributes such as read-only lets the later delete and overwrite
                // succeed.
                File.SetAttributes(filePath, FileAttributes.Normal);
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                // The content is restored under the original name, and the temp copy is then
                // removed.
                File.Copy(filePath, path, true);
                File.SetAttributes(filePath, FileAttributes.Normal);
                if (File.Exists(filePath))
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }

                return path;
            }
            
            // Overwrites any earlier copy of the same name.
            File.Copy(path, filePath, true);
            File.SetAttributes(filePath, FileAttributes.Normal);

            return filePath;
        }

        // 複製檔案到路徑，回傳檔案路徑。
        private static string CopyReferenceFile(string path, string referenceFilePath)
        {
            var name = Path.GetFileName(path);
            // The reference name may hold subfolders, which are kept below EtherCAT.
            var filePath = $"{ECAT_PROGRAM_DATA}\\ENIBuilder\\EtherCAT\\{referenceFilePath}";

            // GetFullPath resolves ".." segments, so a name such as "..\..\a.xml" that lands
            // outside EtherCAT fails the case-insensitive prefix test and nothing is copied.
            var baseDir = Path.GetFullPath($"{ECAT_PROGRAM_DATA}\\ENIBuilder\\EtherCAT\\");
            if (!Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            // The source is already in place, so there is nothing to copy.
            if (path == filePath)
            {
                return filePath;
            }

            // A missing source yields an empty result instead of an exception from File.Copy.
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            // Creates any subfolders that a nested reference name needs before the copy.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            File.Copy(path, filePath, true);
            File.SetAttributes(filePath, FileAttributes.Normal);

            return filePath;
        }
    }
}
