/*
 * Runs an external ENI builder program and reads data back out of the ENI XML files it produces.
 * CreateEni launches the builder executable from the project's ENIBuilder folder with a config
 * file, and UpdateESICache deletes that folder's ESICache.xml. The three Get methods each load an
 * ENI file with XPathDocument and append parsed records to a list the caller supplies. They return
 * false when the file does not exist or parsing throws. None of them clear the list first, so
 * entries added before a failure stay in it, and repeated calls accumulate entries.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml.XPath;

namespace ECATBuilder
{
    static class ENI
    {
        /// <summary>
        /// 呼叫ENIBuilder建立ENI檔案。
        /// </summary>
        /// <param name="configFile"></param>
        /// <returns></returns>
        public static bool CreateEni(String configFile)
        {
            // Every failure ends in false and no exception reaches the caller, including a process
            // that cannot start or an error while reading its output.
            try
            {
                // A missing config file fails before the builder is looked up, so no process is
                // launched.
                if (!File.Exists(configFile))
                    return false;

                String exePath = EIPBuilder.Utility.ProjectInfo.EcatProjectPath + @"\ENIBuilder\EniBuilder.exe";
                if (!File.Exists(exePath))
                    return false;

                // The config path is wrapped in double quotes so a path containing spaces reaches
                // the builder as a single argument. Redirecting the streams requires
                // UseShellExecute to be false.
                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    // 是否在新窗口中啟動該進程的值
                    CreateNoWindow = true,
                    // 確定開啟進程時是否啟用視窗/隱藏模式 (設置隱藏)
                    WindowStyle = ProcessWindowStyle.Hidden,
                    // 確定是否透過 OS 殼層來啟動該進程
                    UseShellExecute = false,
                    // 確定狀態是否可透過來取得 ProcessStartInfo.RedirectStandardOutput
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    // 啟動程式名稱 (Mono runs a program only by a path with its own separators)
                    FileName = exePath.Replace('\\', Path.DirectorySeparatorChar),
                    // 啟動進程時傳遞給它的一組命令列引數
                    Arguments = "\"" + configFile + "\"",
                };

                using (Process process = Process.Start(processInfo))
                {
                    // Stderr is read to the end before waiting so the child cannot block on a full
                    // pipe; stdout is drained asynchronously and discarded for the same reason.
                    process.BeginOutputReadLine();
                    // ReadToEnd returns only once the child closes its stderr, which normally
                    // happens when it exits.
                    String strError = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    // Builder errors are detected by the text "ERR |" in stderr. This check comes
                    // before the exit code check and shows the whole stderr text in a modal box,
                    // which blocks the calling thread until it is dismissed.
                    if (strError.Contains("ERR |"))
                    {
                        XtraMessageBox.Show(strError, "ENI Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // A nonzero exit code without that marker returns false without showing any
                    // message.
                    if (process.ExitCode != 0)
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 移除 ESICache.xml 以產生匯出新的cache。
        /// </summary>
        public static void UpdateESICache()
        {
            // File.Delete throws nothing when the file is already absent, but it does throw if the
            // ENIBuilder directory itself is missing.
            File.Delete(EIPBuilder.Utility.ProjectInfo.EcatProjectPath + @"\ENIBuilder\ESICache.xml");
        }

        /// <summary>
        /// 取得ENI的ProcessImage。
        /// </summary>
        /// <param name="eniPath"></param>
        /// <param name="processImageList"></param>
        /// <returns></returns>
        public static bool GetProcessImage(String eniPath, ref List<VariableTypeInfo> processImageList)
        {
            if (!File.Exists(eniPath))
                return false;

            try
            {
                XPathDocument doc = new XPathDocument(eniPath);
                // If the ENI has no ProcessImage element, the method returns true and adds
                // nothing.
                XPathNavigator node = doc.CreateNavigator().SelectSingleNode("EtherCATConfig/Config/ProcessImage");
                if (node != null)
                {
                    // Inputs are parsed before Outputs, so every input variable precedes every
                    // output variable in the list. The helper's result is ignored, so a variable
                    // lacking Name, BitSize or BitOffs ends only that section, and the method
                    // still returns true.
                    ParseProcessImage("Inputs", node, ref processImageList);
                    ParseProcessImage("Outputs", node, ref processImageList);
                }
            }
            catch (Exception)
            {
                // Malformed XML, a missing Inputs or Outputs element (the helper then calls Select
                // on null), or non-numeric text all end here as false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取得ENI的所有Slave。
        /// </summary>
        /// <param name="eniPath"></param>
        /// <param name="slaveInfoList"></param>
        /// <returns></returns>
        public static bool GetSortedSlaves(String eniPath, ref List<SlaveInfo> slaveInfoList)
        {
            if (!File.Exists(eniPath))
                return false;

            try
            {
                XPathDocument doc = new XPathDocument(eniPath);
                // Slaves are added in the order their Slave elements appear in the document; no
                // sorting happens here.
                XPathNodeIterator nodeIter = doc.CreateNavigator().Select(@"EtherCATConfig/Config/Slave");
                if (nodeIter == null)
                    return false;

                while (nodeIter.MoveNext())
                {
                    if (nodeIter.Current != null)
                    {
                        XPathNavigator infoNode = nodeIter.Current.SelectSingleNode(@"Info");
                        // A Slave element without Info is skipped without affecting the result.
                        if (infoNode != null)
                        {
                            SlaveInfo slaveInfo = new SlaveInfo();

                            XPathNavigator node = infoNode.SelectSingleNode(@"Name");
                            // Any one of the six fields missing aborts the whole scan with false,
                            // and slaves read before it stay in the list.
                            if (node == null)
                                return false;
                            slaveInfo.Name = node.Value;

                            node = infoNode.SelectSingleNode(@"PhysAddr");
                            if (node == null)
                                return false;
                            // int.Parse accepts only decimal text, so a hexadecimal value throws
                            // and becomes false through the catch.
                            slaveInfo.PhysAddr = int.Parse(node.Value);

                            node = infoNode.SelectSingleNode(@"Physics");
                            if (node == null)
                                return false;
                            slaveInfo.Physics = node.Value;

                            node = infoNode.SelectSingleNode(@"VendorId");
                            if (node == null)
                                return false;
                            // A VendorId above int.MaxValue, for example 4294967295, throws
                            // OverflowException and the method returns false.
                            slaveInfo.VendorId = int.Parse(node.Value);

                            node = infoNode.SelectSingleNode(@"ProductCode");
                            if (node == null)
                                return false;
                            slaveInfo.ProductCode = int.Parse(node.Value);

                            node = infoNode.SelectSingleNode(@"RevisionNo");
                            if (node == null)
                                return false;
                            slaveInfo.RevisionNo = int.Parse(node.Value);

                            slaveInfoList.Add(slaveInfo);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The parameter is reassigned to the child named by str. There is no try block here, so
        /// parse exceptions propagate to the catch in GetProcessImage.
        /// </summary>
        private static bool ParseProcessImage(String str, XPathNavigator InOrOutNode, ref List<VariableTypeInfo> processImageList)
        {
            InOrOutNode = InOrOutNode.SelectSingleNode(str);
            XPathNodeIterator nodeIter = InOrOutNode.Select(@"Variable");
            if (nodeIter == null)
                return false;

            while (nodeIter.MoveNext())
            {
                if (nodeIter.Current != null)
                {
                    VariableTypeInfo info = new VariableTypeInfo();
                    // Only "Inputs" maps to TxPdo; any other section name is tagged RxPdo.
                    info.Type = str == "Inputs" ? Delta.ESIPaser.PdoType.TxPdo : Delta.ESIPaser.PdoType.RxPdo;

                    XPathNavigator node = nodeIter.Current;

                    XPathNavigator infoNode = node.SelectSingleNode(@"Name");
                    if (infoNode == null)
                        return false;
                    info.Name = infoNode.Value;

                    infoNode = node.SelectSingleNode(@"BitSize");
                    if (infoNode == null)
                        return false;
                    // BitSize and BitOffs are stored in bits as read; BitOffs 208 stays 208 and is
                    // not converted to bytes.
                    info.BitSize = int.Parse(infoNode.Value);

                    infoNode = node.SelectSingleNode(@"BitOffs");
                    if (infoNode == null)
                        return false;
                    info.BitOffs = int.Parse(infoNode.Value);

                    processImageList.Add(info);
                }
            }
            return true;
        }

        /// <summary>
        /// 取得ENI的INIT。
        /// </summary>
        /// <param name="eniPath"></param>
        /// <param name="stationAddr"></param>
        /// <param name="coeInitCmdList"></param>
        /// <returns></returns>
        public static bool GetCoeInitCmds(String eniPath, UInt32 stationAddr, ref List<CoeInitCmdInfo> coeInitCmdList)
        {
            if (!File.Exists(eniPath))
                return false;

            try
            {
                XPathDocument doc = new XPathDocument(eniPath);
                XPathNodeIterator nodeIter = doc.CreateNavigator().Select(@"EtherCATConfig/Config/Slave");
                // The loop scans every slave instead of stopping at the first match, so two Slave
                // elements with the same PhysAddr both append their commands.
                while (nodeIter.MoveNext())
                {
                    if (nodeIter.Current != null)
                    {
                        XPathNavigator node = nodeIter.Current;

                        // Every slave, including ones that do not match, must carry Info/PhysAddr.
                        // One that lacks it returns false at once.
                        XPathNavigator addrNode = node.SelectSingleNode(@"Info/PhysAddr");
                        if (addrNode == null)
                            return false;

                        // UInt32.Parse throws on a negative or non-decimal value, and the catch
                        // turns that into false.
                        UInt32 nodeAddr = UInt32.Parse(addrNode.Value);
                        if (nodeAddr != stationAddr)
                            continue;

                        // The helper's result is ignored. A matching slave with no
                        // Mailbox/CoE/InitCmds yields an empty iterator, adds nothing, and the
                        // method still returns true.
                        ParseCoeInitCmds(node, ref coeInitCmdList);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only Index and SubIndex are read from each InitCmd; its other child elements are not
        /// read.
        /// </summary>
        private static bool ParseCoeInitCmds(XPathNavigator slaveNode, ref List<CoeInitCmdInfo> coeInitCmdList)
        {
            XPathNodeIterator nodeIter = slaveNode.Select(@"Mailbox/CoE/InitCmds/InitCmd");
            if (nodeIter == null)
                return false;

            while (nodeIter.MoveNext())
            {
                if (nodeIter.Current != null)
                {
                    CoeInitCmdInfo info = new CoeInitCmdInfo();

                    XPathNavigator node = nodeIter.Current;

                    XPathNavigator infoNode = node.SelectSingleNode(@"Index");
                    // A command missing Index or SubIndex stops reading that slave's remaining
                    // commands, and the earlier ones stay in the list.
                    if (infoNode == null)
                        return false;
                    info.Index = int.Parse(infoNode.Value);

                    infoNode = node.SelectSingleNode(@"SubIndex");
                    if (infoNode == null)
                        return false;
                    info.SubIndex = int.Parse(infoNode.Value);

                    coeInitCmdList.Add(info);
                }
            }
            return true;
        }
    }
}
