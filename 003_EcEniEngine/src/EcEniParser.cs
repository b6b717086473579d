/*
 * Loads an EtherCAT network description from a path or stream, parses it as XML and collects its
 * slaves and cyclic copy instructions, then derives slave-to-slave copy links from them.
 * Parse(Stream) buffers all bytes, ParseInternalWithEncryption rewrites an encrypted wrapper into
 * a plain document when its markers are present, and ParseInternal validates against each schema
 * set in turn, moving to the next set only after a schema validation error. Slave elements fill
 * SlaveList, while Cyclic elements pass through ParseCyclic and ParseCmd into CopyInfos.
 * CalculateSlaveToSlaveLinks must run after parsing, because it matches every copy against the bit
 * ranges of the slaves already collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Text;
using EcResources;

namespace EcEniEngine
{
    /// <summary>
    /// An instance keeps appending to its lists, and nothing here clears them at the start of
    /// Parse, so a second Parse on the same instance adds to the earlier results.
    /// </summary>
    internal class EcEniParser
    {
        /// <summary>
        /// Supplies the language tag for parsing and the engine that receives error notifications.
        /// </summary>
        public EcEniFile EniFile
        {
            get;
            private set;
        }

        public List<EcEniParserSlave> SlaveList
        {
            get;
            private set;
        }

        /// <summary>
        /// Copy instructions from all Cyclic frames and commands, in document order; they are later
        /// matched against SlaveList.
        /// </summary>
        public List<EcEniParserSlave.CopyInfo> CopyInfos
        {
            get;
            private set;
        }

        /// <summary>
        /// When true, no schema is added to the reader settings, although ValidationType stays
        /// Schema.
        /// </summary>
        public bool NoSchemaCheck
        {
            get;
            set;
        }

        public EcEniParser(EcEniFile eniFile)
        {
            // If AssertArgument returns true, the constructor returns early and leaves EniFile,
            // SlaveList and CopyInfos unset.
            if(Logger.InternalError.AssertArgument(eniFile != null, "EcEniParser: eniFile is null"))
                return;

            EniFile = eniFile;
            SlaveList = new List<EcEniParserSlave>();
            CopyInfos = new List<EcEniParserSlave.CopyInfo>();
        }

        /// <summary>
        /// Exceptions raised while opening the file are not caught here and reach the caller; the
        /// stream is closed once Parse(Stream) returns.
        /// </summary>
        public bool Parse(string eniFileName)
        {
            if(Logger.InternalError.AssertArgument(!String.IsNullOrEmpty(eniFileName), "Parse: eniFileName is null"))
                return false;

            using(Stream stream = System.IO.File.OpenRead(eniFileName))
            {
                return Parse(stream);
            }
        }

        private bool ParseInternalWithEncryption(byte[] eniBytes)
        {
            // ISO-8859-1 maps each byte to one char and back, so the round trip through a string
            // leaves every byte outside the edited text unchanged.
            Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
            string sEniFile = encoding.GetString(eniBytes);
            // Only input that contains the encrypted root name is rewritten, and every other input
            // is parsed from the original bytes. Replace changes every occurrence, so the opening
            // and closing tags both become EtherCATConfig.
            if(sEniFile.IndexOf("EncryptedEtherCATConfig") != -1)
            {
                sEniFile = sEniFile.Replace("EncryptedEtherCATConfig", "EtherCATConfig");
                if(sEniFile.IndexOf("EncryptionVersion") != -1)
                {
                    // Cuts the text from the first EncryptionVersion through the five characters
                    // after that name, then removes every occurrence of that exact text.
                    string s = sEniFile.Substring(sEniFile.IndexOf("EncryptionVersion"), "EncryptionVersion".Length + 5);
                    sEniFile = sEniFile.Replace(s, "");
                }
                if(sEniFile.IndexOf("<Manufacturer") != -1)
                {
                    // Takes the text from the first <Manufacturer up to one character past the
                    // closing tag's name and removes it from the document.
                    string s0 = sEniFile.Substring(sEniFile.IndexOf("<Manufacturer"), sEniFile.IndexOf("</Manufacturer") - sEniFile.IndexOf("<Manufacturer") + "</Manufacturer".Length + 1);
                    sEniFile = sEniFile.Replace(s0, "");
                }
                return ParseInternal(encoding.GetBytes(sEniFile));
            }
            return ParseInternal(eniBytes);
        }

        private bool ParseInternal(byte[] eniBytes)
        {
            EcSchemaErrorHandler schemaValidationHandler = new EcSchemaErrorHandler();
            // The loop stops after the first attempt that reads to the end without an exception.
            // An empty array returns true without reading anything.
            XmlSchemaSet[] schemaSets = EcEsiCache.Instance.GetSchema(EcEsiCache.ESchemaType.EConfig);
            foreach(XmlSchemaSet schemaSet in schemaSets)
            {
                XmlReaderSettings settings = new XmlReaderSettings()
                {
                    ValidationType = ValidationType.Schema,
                    ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings,
                    IgnoreWhitespace = true,
                    IgnoreComments = true
                };
                if (!NoSchemaCheck)
                {
                    settings.Schemas.Add(schemaSet);
                }

                XmlReader reader = null;
                try
                {
                    try
                    {
                        EcSerializationInfo serInfo = new EcSerializationInfo()
                        {
                            FileType = EcSerializationInfo.EFileType.EEni,
                            LanguageTag = EniFile.LanguageTag
                        };
                        reader = XmlReader.Create(new MemoryStream(eniBytes), settings);
                        // Slave and Cyclic elements are recognised by name at any depth. SlaveList
                        // and CopyInfos are appended to here and are emptied before a retry
                        // against another schema set.
                        reader.MoveToContent();
                        while (reader.Read())
                        {
                            if (reader.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }
                            switch (reader.Name)
                            {
                                case "Slave":
                                    {
                                        // ReadSubtree turns the element into a standalone
                                        // document, so SelectSingleNode steps from its root to the
                                        // element itself. Afterwards the outer reader sits on the
                                        // element's end, and the outer loop does not match
                                        // descendants again.
                                        XPathNavigator nodeSubTree = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                        nodeSubTree = nodeSubTree.SelectSingleNode("Slave");
                                        EcEniParserSlave slave = new EcEniParserSlave();
                                        slave.Parse(serInfo, nodeSubTree);
                                        SlaveList.Add(slave);
                                        break;
                                    }
                                case "Cyclic":
                                    {
                                        XPathNavigator nodeSubTree = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                        nodeSubTree = nodeSubTree.SelectSingleNode("Cyclic");
                                        ParseCyclic(serInfo, nodeSubTree);
                                        break;
                                    }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Line and position stay 0 when the reader was never created or carries no
                        // line information.
                        int line = 0;
                        int pos = 0;
                        IXmlLineInfo lineInfo = reader as IXmlLineInfo;
                        if (lineInfo != null && lineInfo.HasLineInfo())
                        {
                            line = lineInfo.LineNumber;
                            pos = lineInfo.LinePosition;
                        }
                        schemaValidationHandler.Add(line, pos, ex);
                        // Only a schema validation error on a set other than the last leads to a
                        // retry. The finally block closes the current reader before continue moves
                        // to the next set.
                        if (schemaSet != schemaSets[schemaSets.Length - 1] && ex is XmlSchemaValidationException)
                        {
                            SlaveList.Clear();
                            CopyInfos.Clear();
                            continue;
                        }
                        // In every other case parsing stops: the error that the handler selects
                        // from those collected across attempts is reported with its line and
                        // position.
                        schemaValidationHandler.Get(out line, out pos, out ex);
                        EniFile.EniEngine.Notify(EcEniEngineCode.EErrParsingEniFileFailed, new object[] {ex.Message, line, pos});
                        return false;
                    }
                }
                finally
                {
                    if (reader != null) reader.Close();
                }
                // Reached only when the document was read to the end, so later schema sets are not
                // tried.
                return true;
            }
            return true;
        }

        private void ParseCyclic(EcSerializationInfo serInfo, XPathNavigator cyclicNode)
        {
            // Only Frame children of Cyclic, and Cmd children of each frame, are searched.
            XPathNodeIterator frames = cyclicNode.Select("Frame");
            while(frames.MoveNext())
            {
                if(frames.Current == null)
                    continue;

                XPathNodeIterator cmds = frames.Current.Select("Cmd");
                while(cmds.MoveNext())
                {
                    ParseCmd(serInfo, cmds.Current);
                }
            }
        }

        private void ParseCmd(EcSerializationInfo serInfo, XPathNavigator cmdNode)
        {
            // Each CopyInfo under the command's CopyInfos element is parsed and appended on its
            // own. A command without any adds nothing.
            XPathNodeIterator copyInfoN = cmdNode.Select("CopyInfos/CopyInfo");
            while(copyInfoN.MoveNext())
            {
                EcEniParserSlave.CopyInfo copyInfo = new EcEniParserSlave.CopyInfo();
                copyInfo.Parse(serInfo, copyInfoN.Current);
                CopyInfos.Add(copyInfo);
            }
        }

        /// <summary>
        /// The whole stream is buffered because ParseInternal builds a new reader over the same
        /// bytes for each schema set. Exceptions from buffering, from the encrypted-form rewrite or
        /// from link building are reported with line and position 0.
        /// </summary>
        public bool Parse(Stream eniStream)
        {
            try
            {
                byte[] eniBytes;

                using(MemoryStream memoryStream = new MemoryStream())
                {
                    EcXmlUtility.CopyStream(eniStream, memoryStream);
                    eniBytes = memoryStream.ToArray();
                }

                bool bParseRes = ParseInternalWithEncryption(eniBytes);
                if(!bParseRes)
                    return false;

                if(!CalculateSlaveToSlaveLinks())
                    return false;

                return true;
            }
            catch(Exception ex)
            {
                EniFile.EniEngine.Notify(EcEniEngineCode.EErrParsingEniFileFailed, new object[] {ex.Message, 0, 0});
                return false;
            }
        }

        /// <summary>
        /// Uses the receive image and source offset for inputs, and the send image and destination
        /// offset for outputs. The test slaveStart &lt;= copyEnd also matches a slave that begins
        /// exactly at the copy's end: a copy at 100 with 16 bits ends at 116, so a slave starting
        /// at 116 is returned and later yields a zero-size piece.
        /// </summary>
        private IEnumerable<EcEniParserSlave> MatchSlaves(EcEniParserSlave.CopyInfo copyInfo, IEnumerable<EcEniParserSlave> slavesSorted, EcPdoType dir)
        {
            return from slave in slavesSorted
                   let slavePdi = dir == EcPdoType.EInput ? slave.Recv : slave.Send
                   let slaveStart = slavePdi.BitStart
                   let slaveEnd = slaveStart + slavePdi.BitLength
                   let copyStart = dir == EcPdoType.EInput ? copyInfo.SrcBitOffs : copyInfo.DstBitOffs
                   let copyEnd = copyStart + copyInfo.BitSize
                   where copyStart < slaveEnd && !(slaveStart > copyEnd)
                   select slave;
        }

        private bool CalculateSlaveToSlaveLinks()
        {
            // Slaves without a receive image cannot be sources, and slaves without a send image
            // cannot be destinations. Sorting by BitStart orders each source's links by
            // destination position.
            List<EcEniParserSlave> slavesRecvSorted = SlaveList.Where(slave => slave.Recv != null).OrderBy(slave => slave.Recv.BitStart).ToList();
            List<EcEniParserSlave> slavesSendSorted = SlaveList.Where(slave => slave.Send != null).OrderBy(slave => slave.Send.BitStart).ToList();

            foreach(EcEniParserSlave.CopyInfo copyInfo in CopyInfos)
            {
                // Every overlapping source is paired with every overlapping destination, so a copy
                // spanning two source slaves and three destination slaves yields six links, each
                // stored on its source slave.
                IEnumerable<EcEniParserSlave> srcSlaves = MatchSlaves(copyInfo, slavesRecvSorted, EcPdoType.EInput);
                foreach(EcEniParserSlave srcSlave in srcSlaves)
                {
                    IEnumerable<EcEniParserSlave> dstSlaves = MatchSlaves(copyInfo, slavesSendSorted, EcPdoType.EOutput);
                    foreach(EcEniParserSlave dstSlave in dstSlaves)
                    {
                        srcSlave.SlaveToSlaveCopyLinks.Add(new EcEniParserSlave.SlaveLink(srcSlave) { Dst = dstSlave, EniCopyInfo = copyInfo});
                    }
                }
            }

            // Links exist only on source slaves, and all of those come from slavesRecvSorted, so
            // this loop visits every link.
            List<EcEniParserSlave> slavesWithLinks = slavesRecvSorted.Where(slave => slave.SlaveToSlaveCopyLinks.Count > 0).ToList();

            foreach(EcEniParserSlave slave in slavesWithLinks)
            {
                foreach(EcEniParserSlave.SlaveLink link in slave.SlaveToSlaveCopyLinks)
                {
                    // Clips the copy's source and destination ranges to the image bounds of the
                    // linked pair, using exclusive ends.
                    uint srcRangeStart = Math.Max(link.EniCopyInfo.SrcBitOffs, link.Src.Recv.BitStart);
                    uint srcRangeEnd = Math.Min(link.EniCopyInfo.SrcBitOffs + link.EniCopyInfo.BitSize, link.Src.Recv.BitStart + link.Src.Recv.BitLength);

                    uint dstRangeStart = Math.Max(link.EniCopyInfo.DstBitOffs, link.Dst.Send.BitStart);
                    uint dstRangeEnd = Math.Min(link.EniCopyInfo.DstBitOffs + link.EniCopyInfo.BitSize, link.Dst.Send.BitStart + link.Dst.Send.BitLength);

                    // Each piece starts at the start of the part of the copy that both slaves of
                    // its pair cover.
                    // Example: a copy of 16 bits from source 100 to destination 200, with a source
                    // slave covering 96..111 and a destination slave covering 200..207. The source
                    // range is 100..112 (12 bits) and the destination range is 200..208 (8 bits),
                    // so 8 bits are taken.
                    uint pieceStart = Math.Max(srcRangeStart - link.EniCopyInfo.SrcBitOffs, dstRangeStart - link.EniCopyInfo.DstBitOffs);
                    uint pieceEnd = Math.Min(srcRangeEnd - link.EniCopyInfo.SrcBitOffs, dstRangeEnd - link.EniCopyInfo.DstBitOffs);
                    uint pieceSrcOffs = link.EniCopyInfo.SrcBitOffs + pieceStart;
                    uint pieceDstOffs = link.EniCopyInfo.DstBitOffs + pieceStart;
                    // Unsigned subtraction would wrap, so the size is 0 unless the end lies past
                    // the start. A link skipped for that reason stays on its slave with no
                    // RelocatedCopyInfo assigned.
                    uint bitSize = pieceEnd > pieceStart ? pieceEnd - pieceStart : 0;

                    // No overlap after clipping gives no piece.
                    if(bitSize == 0)
                        continue;

                    // Offsets become relative to each slave's own process image. In the example
                    // this gives src 100-96=4 and dst 200-200=0. The subtraction is unsigned and
                    // assumes each piece starts at or past the slave's BitStart.
                    link.RelocatedCopyInfo = new EcEniParserSlave.CopyInfo()
                    {
                        BitSize = bitSize,
                        SrcBitOffs = pieceSrcOffs - link.Src.Recv.BitStart,
                        DstBitOffs = pieceDstOffs - link.Dst.Send.BitStart
                    };
                }
            }

            // This always returns true, so Parse fails only through a parsing error or an
            // exception.
            return true;
        }


    }
}
