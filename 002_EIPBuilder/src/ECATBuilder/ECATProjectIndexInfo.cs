/*
 * Keeps one shared index of an ECAT project's files and packs those files into a single byte
 * buffer. FileExists checks that the network file, the tag file and one ini file per non-master
 * node are on disk. CompressProject compresses each of these files through one temporary file,
 * appends the results to a memory stream, and records each piece's name, start offset and size in
 * NetworkFile, EsiIniFiles and TagFile. Save and Load write or read the shared instance as XML, in
 * plain or security-file form, and report any exception in an error box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EIPBuilder.Utility;
using Utility = EIPBuilder.Utility;

namespace ECATBuilder
{
    /// <summary>
    /// 專案Index信息
    /// </summary>
    class ECATProjectIndexInfo
    {
        #region Static
        /// <summary>
        /// Shared object returned by GetInstance; Load replaces it, so a reference fetched before a
        /// Load still points to the old object.
        /// </summary>
        private static ECATProjectIndexInfo instance = new ECATProjectIndexInfo();
        #endregion Static

        /// <summary>
        /// 專案索引版本編號
        /// </summary>
        public Version VersionNo { get; private set; }
        /// <summary>
        /// Setting檔
        /// </summary>
        public ProjectFileInfo NetworkFile { get; set; }
        /// <summary>
        /// ESI設定文件列表
        /// </summary>
        public List<ProjectFileInfo> EsiIniFiles { get; set; } 
        /// <summary>
        /// ECAT TAG檔
        /// </summary>
        public ProjectFileInfo TagFile { get; set; }

        #region Private Members
        /// <summary>
        /// Built once when the object is created, so a later change to ProjectInfo.ProjectPath does
        /// not change these paths.
        /// </summary>
        private String NetworkFilePath = ProjectInfo.ProjectPath + "\\" + ProjectInfo.ECAT_NETWORK;
        private String TagFilePath = ProjectInfo.ProjectPath + "\\" + ProjectInfo.ECAT_TAG;
        #endregion Private Members

        #region Public Methods
        /// <summary>
        /// constructor
        /// </summary>
        public ECATProjectIndexInfo()
        {
            VersionNo = new Version("0.1");
            EsiIniFiles = new List<ProjectFileInfo>();
            NetworkFile = new ProjectFileInfo();
            TagFile = new ProjectFileInfo();
        }

        public static ECATProjectIndexInfo GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 檢查檔案存在
        /// </summary>
        public bool FileExists()
        {
            // Any missing file makes the check fail at once, with no further checks.
            if (!File.Exists(NetworkFilePath))
                return false;
            if (!File.Exists(TagFilePath))
                return false;

            var op = ProjectInfo.GetOperator();
            var nodeIds = op.GetAllNodeId();
            foreach (int nodeId in nodeIds)
            {
                var node = op.GetNode(nodeId);
                // Master nodes have no ini file; each other node's file is named after its CPU
                // module's CreateTime.
                if (!node.IsMaster)
                {
                    var createTime = node.CpuModule.CreateTime;
                    if (!File.Exists(ProjectInfo.ProjectPath + "\\" + createTime + ".ini"))
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 壓縮專案至byte[]
        /// </summary>
        public bool CompressProject(ref Byte[] pakData)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // Every Compress call writes this same file, so each result is read into memory before
            // the next compression overwrites it.
            String tempFile = ProjectInfo.EcatProjectPath + "\\ECATTEMP\\Temp_CompressFile";
            //壓縮ECAT Network
            if (!Utility.Compression.Compress(NetworkFilePath, tempFile))
                return false;
            byte[] netwrokdata = File.ReadAllBytes(tempFile);
            NetworkFile.FileName = ProjectInfo.ECAT_NETWORK;
            // The network file always comes first in the buffer, so its offset is zero.
            NetworkFile.BeginPostion = 0;
            NetworkFile.FileSize = (UInt32)netwrokdata.Length;
            bw.Write(netwrokdata, 0, netwrokdata.Length);
            //壓縮各個CPU Module ini
            EsiIniFiles.Clear();
            var op = ProjectInfo.GetOperator();
            var nodeIds = op.GetAllNodeId();
            foreach (int nodeId in nodeIds)
            {
                var node = op.GetNode(nodeId);
                if (!node.IsMaster)
                {
                    var createTime = node.CpuModule.CreateTime;
                    // On a failed compression the method returns false and pakData keeps its old
                    // value, while the index entries already written stay changed.
                    if (!Utility.Compression.Compress(ProjectInfo.ProjectPath + "\\" + createTime + ".ini", tempFile))
                        return false;
                    byte[] tempdata = File.ReadAllBytes(tempFile);
                    ProjectFileInfo projectIni = new ProjectFileInfo();
                    projectIni.FileName = createTime + ".ini";
                    // The offset is the stream length before this write. For example, a 120-byte
                    // network block and an 80-byte first ini place that ini at 120 and the next
                    // piece at 200.
                    projectIni.BeginPostion = (uint)ms.Length;
                    projectIni.FileSize = (uint)tempdata.Length;
                    EsiIniFiles.Add(projectIni);
                    bw.Write(tempdata, 0, tempdata.Length);
                }
            }
            //壓縮ECAT TAG
            if (!Utility.Compression.Compress(TagFilePath, tempFile))
                return false;
            byte[] tagdata = File.ReadAllBytes(tempFile);
            TagFile.FileName = ProjectInfo.ECAT_TAG;
            // The tag block goes after all ini blocks, so its offset is the total size of
            // everything before it.
            TagFile.BeginPostion = (uint)ms.Length;
            TagFile.FileSize = (uint)tagdata.Length;
            bw.Write(tagdata, 0, tagdata.Length);

            // Copied out before the writer and stream are closed.
            pakData = ms.ToArray();
            bw.Close();
            ms.Close();
            return true;
        }
        /// <summary>
        /// 儲存專案File
        /// </summary>
        public bool Save(String fileName, bool isSecurity = true)
        {
            try
            {
                using (Delta.IO.XmlSerializer serializer = new Delta.IO.XmlSerializer())
                {
                    serializer.SerializationIgnoredAttributeType = null;
                    // isSecurity defaults to true, which selects the security-file format; Load
                    // must use the same flag to read the file back.
                    if (!isSecurity)
                        serializer.Serialize(instance, fileName);
                    else
                        serializer.SerializeToSecurityFile(instance, fileName);
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and reported as false rather than thrown.
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message, "ECAT Builder", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 載入專案File
        /// </summary>
        public bool Load(String fileName, bool isSecurity = true)
        {
            try
            {
                using (Delta.IO.XmlDeserializer deserializer = new Delta.IO.XmlDeserializer())
                {
                    // A missing file leaves the shared instance unchanged and still returns true.
                    if (File.Exists(fileName))
                    {
                        object projectInfo;
                        if (!isSecurity)
                            projectInfo = deserializer.Deserialize(fileName);
                        else
                            projectInfo = deserializer.DeserializeFromSecurityFile(fileName);
                        // If the file holds some other type, the cast throws, and the catch below
                        // reports it as false.
                        instance = (ECATProjectIndexInfo)projectInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message, "ECAT Builder", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }            
            return true;
        }
        #endregion Public Methods
    }
}
