/*
 * Builds an in-memory network configuration from one Info block, one Master and an ordered list of
 * slaves, and writes it out as an indented XML document. CreateXml first runs CheckContent over
 * every part and writes nothing if any check fails. Otherwise it writes a Config root holding
 * Info, Master and a Slaves element, and each part serialises itself into the shared writer. The
 * slave list order is the wiring order: inserting or removing a slave rewrites the PreviousPort
 * link of the slave that follows, using the station address of the slave before it.
 */
using Delta.PLC.Common.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ECATBuilder.ConfigGenerator
{
    class Configuration
    {
        public Info Info { get; set; }
        public Master Master { get; set; }
        /// <summary>
        /// Order matters: for link purposes, a slave's predecessor is the entry at the previous
        /// index.
        /// </summary>
        public List<Slave> Slaves { get; set; }

        public Configuration()
        {
            this.Info = new Info();
            this.Master = new Master();
            this.Slaves = new List<Slave>();
        }

        /// <summary>
        /// 建立Eni xml 
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool CreateXml(string fileName)
        {
            // Validation runs before the writer opens, so a failed check returns false without
            // creating or touching the file.
            if (this.CheckContent() == false)
            {
                //輸入條件不符合
                return false;
            }

            using (XmlTextWriter xml = new XmlTextWriter(fileName, null))
            {
                xml.Formatting = Formatting.Indented;

                xml.WriteStartDocument();
                xml.WriteStartElement("Config"); //Root

                this.Info.CreateXml(xml);
                this.Master.CreateXml(xml);

                xml.WriteStartElement("Slaves");
                // Slaves are written in list order, which is the order that AddSlave and
                // RemoveSlave maintain.
                foreach (var item in this.Slaves)
                {
                    item.CreateXml(xml);
                }
                xml.WriteEndElement();

                // Closes the Config root; the using block then flushes and closes the file.
                xml.WriteEndElement();
                xml.WriteEndDocument();
            }

            return true;
        }

        public bool ParseXml()
        {
            return true;
        }

        /// <summary>
        /// Check forEni file export available
        /// </summary>
        /// <returns></returns>
        public bool CheckContent()
        {
            // Stops at the first failing part, checking Info, then Master, then each slave in list
            // order; an empty slave list passes.
            if (this.Info.CheckContent() == false)
                return false;
            if (this.Master.CheckContent() == false)
                return false;
            foreach (var item in this.Slaves)
            {
                if (item.CheckContent() == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Add a Slave
        /// </summary>
        /// <param name="isConnectMaster">Slave直接連到Master</param>
        /// <param name="slave"></param>
        /// <param name="previousPhyAddress">isConnectMaster = false時設定的上一層前一個Slave的PhyAddress</param>
        /// <param name="previousPort">isConnectMaster = false時設定的上一層前一個Slave的Port</param>
        /// <returns></returns>
        public bool AddSlave(bool isConnectMaster, Slave slave, uint previousPhyAddress, string previousPort)
        {
            // Appends at the end without touching neighbours; when the slave is not wired directly
            // to the master, its link comes from the caller's address and port rather than from
            // the list.
            if (isConnectMaster == false)
            {
                slave.PreviousPort = new Slave.SlavePreviousPort();
                slave.PreviousPort.PhysAddr = previousPhyAddress;
                slave.PreviousPort.Port = previousPort;
            }
            Slaves.Add(slave);
            return true;
        }

        /// <summary>
        /// Insert a slave in to index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="slave"></param>
        /// <returns></returns>
        public bool AddSlave(int index, Slave slave, bool IsHotconnect = false)
        {
            // An index equal to Count is allowed and appends at the end.
            if (index < 0 || index > Slaves.Count)
            {
                return false;
            }

            // A hot-connect slave gets a HotConnect record and no PreviousPort, and a slave at
            // position 0 gets no link at all.
            if (IsHotconnect)
            {
                slave.HotConnect = new Slave.SlaveHotConnect();
            }
            else if (index == 0)
            {
                //do not anything
            }
            else
            {
                // Before the insert, index - 1 is still the slave that will precede the new one.
                // For example, with [A, B], inserting C at 1 links C to A's StationAddress with
                // port "B".
                slave.PreviousPort = new Slave.SlavePreviousPort();
                slave.PreviousPort.PhysAddr = GetPreviousPhyAddr(index);
                slave.PreviousPort.Port = GetPreviousOutputPort(index);
            }

            Slaves.Insert(index, slave);
            // The slave pushed from index to index + 1 (B in the example above) is relinked to the
            // new slave; slaves further down keep their links.
            UpdatePrevious(index + 1);
            return true;
        }

        public bool RemoveSlave(int index)
        {
            if (index < 0 || index >= Slaves.Count)
            {
                return false;
            }

            Slaves.RemoveAt(index);
            // The slave that moved into the freed index is relinked to its new predecessor, or
            // unlinked if it is now first.
            UpdatePrevious(index);
            return true;
        }

        /// <summary>
        /// Returns "B" whenever a predecessor exists at currentIndex - 1, and an empty string
        /// otherwise, for example at index 0 or at Count + 1.
        /// </summary>
        public string GetPreviousOutputPort(int currentIndex)
        {
            if (currentIndex - 1 < 0 || currentIndex - 1 >= Slaves.Count)
            {
                return string.Empty;
            }

            Slave slave = Slaves[currentIndex - 1];

            string productCode = slave.Description.ProductCode.ToString();
            string revisionNo = slave.Description.RevisionNo.ToString();
            return "B";
        }

        /// <summary>
        /// Returns 0 when there is no predecessor, which UpdatePrevious reads as "no link".
        /// </summary>
        private ushort GetPreviousPhyAddr(int currentIndex)
        {
            if (currentIndex - 1 < 0 || currentIndex - 1 >= Slaves.Count)
            {
                return 0;
            }
            else
            {
                return this.Slaves[currentIndex - 1].StationAddress;
            }
        }

        /// <summary>
        /// Rewrites only the single slave at index. Its PreviousPort is cleared when the
        /// predecessor address is 0, which covers index 0 and a predecessor whose StationAddress is
        /// 0. Otherwise the address and port are overwritten, even if the link was supplied by a
        /// caller or the slave is hot-connect.
        /// </summary>
        private void UpdatePrevious(int index)
        {
            if (index >= Slaves.Count)
            {
                return;
            }

            var next = Slaves[index];
            if (next.PreviousPort == null)
            {
                next.PreviousPort = new Slave.SlavePreviousPort();
            }
            ushort previousPhyAddr = GetPreviousPhyAddr(index);
            string prevOutputPort = GetPreviousOutputPort(index);

            if (previousPhyAddr == 0)
            {
                next.PreviousPort = null;
            }
            else
            {
                next.PreviousPort.PhysAddr = previousPhyAddr;
                next.PreviousPort.Port = prevOutputPort;
            }

        }

    }

    class Info
    {
        public string EsiPath { get; set; }
        public string EniFileName { get; set; }
        public Version FileVersion { get; set; }

        public Info()
        {
            // FileVersion defaults to 1.1, which CreateXml writes as FileFormatVersion "1.1".
            this.FileVersion = new Version("1.1");
        }

        public bool CheckContent()
        {
            // Both EsiPath and EniFileName must be non-blank for export to go ahead.
            if (string.IsNullOrWhiteSpace(this.EsiPath))
            {
                //路徑有問題
                return false;
            }
            if (string.IsNullOrWhiteSpace(this.EniFileName))
            {
                //ENI Name 有問題
                return false;
            }
            if (string.IsNullOrWhiteSpace(this.FileVersion.Major.ToString()))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.FileVersion.Minor.ToString()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 產生XML文件給 .Net來使用
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public bool CreateXml(XmlTextWriter xml)
        {
            // Without a writer it writes nothing and returns false. Otherwise it appends an Info
            // element with three child strings at the writer's current position, so the caller
            // controls the nesting.
            if (xml == null)
            {
                return false;
            }

            xml.WriteStartElement("Info");
            xml.WriteElementString("EsiPath", this.EsiPath);
            xml.WriteElementString("EniFileName", this.EniFileName);
            xml.WriteElementString("FileFormatVersion", this.FileVersion.ToString());
            xml.WriteEndElement();
            return true;
        }

    }


}
