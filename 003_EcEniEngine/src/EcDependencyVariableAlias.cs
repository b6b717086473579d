/*
 * Resolves variable aliases against a slave's PDO entries into full names and bit offsets, then
 * writes them as Variable elements filtered by direction. GenerateAliasOffsets must run for every
 * slave before GenerateXml, which reads each slave's Dependency.AliasList.
 */
using System;
using System.Xml;

namespace EcEniEngine
{
    class EcDependencyVariableAlias
    {
        public EcConfigVariableAlias Information { get; set; }
        public String Name { get; set; }
        public UInt32 Offset { get; set; }

        protected EcDependencyVariableAlias(EcConfigVariableAlias info)
        {
            Information = info;
        }

        /// <summary>
        /// Rebuilds the alias list from scratch. An alias whose PDO or entry is not found gets no
        /// entry.
        /// </summary>
        public static void GenerateAliasOffsets(EcDependencySlave slave)
        {
            slave.AliasList.Clear();

            // lookup the PDO entries
            foreach (EcConfigVariableAlias alias in slave.Configuration.Settings.AliasList)
            {
                // The name is CustomName.PdoName.EntryName.AliasName. A relative alias adds the
                // entry's offset: BitOffset 4 on an entry at BitOffs 32 gives 36, while an
                // absolute alias stays at 4.
                EcDependencyVariableAlias depAlias = new EcDependencyVariableAlias(alias);
                foreach (EcDependencyPdo pdo in slave.ProcessData.PdoList)
                {
                    if (pdo.Information.Index == alias.PdoIndex)
                    {
                        // now iterate through the entries
                        foreach (EcDependencyPdoEntry entry in pdo.PdoEntries)
                        {
                            // if the variable alias matches the PDO entry
                            if (entry.Information.Index == alias.PdoEntryIndex &&
                                entry.Information.Subindex == alias.PdoEntrySubIndex)
                            {
                                // compose the entire variable's name
                                depAlias.Name = slave.Configuration.Settings.CustomName + "." + pdo.Information.Name + "." + entry.Information.Name + "." + alias.Name;

                                // calculate the offset
                                if (alias.IsRelativeOffset)
                                    depAlias.Offset = alias.BitOffset + entry.BitOffs;
                                else
                                    depAlias.Offset = alias.BitOffset;

                                slave.AliasList.Add(depAlias);
                                break;
                            }
                        }
                        // Only the first PDO with a matching index is searched; when its entries
                        // don't match, the alias is dropped.
                        break;
                    }
                }
            }
        }

        /// <param name="isOutput">true to output 'isOutput = true' variables, false to output all others</param>
        public static void GenerateXml(XmlWriter writer, EcConfigDevice device, bool isOutput)
        {
            // Each call writes one direction: true writes the output aliases, false writes all the
            // rest, so two calls cover every alias once.
            foreach (EcConfigSlave slave in device.Slaves)
            {
                foreach (EcDependencyVariableAlias depAlias in slave.Dependency.AliasList)
                {
                    if ((isOutput && depAlias.Information.IsOutput) || (!isOutput && !depAlias.Information.IsOutput))
                    {
                        writer.WriteStartElement("Variable");
                        writer.WriteElementString("Name", depAlias.Name);
                        if (depAlias.Information.DataType != null)
                        {
                            writer.WriteElementString("DataType", depAlias.Information.DataType);
                        }

                        writer.WriteElementString("BitSize", depAlias.Information.BitSize.ToString());
                        writer.WriteElementString("BitOffs", depAlias.Offset.ToString());
                        writer.WriteEndElement();
                    }
                }
            }
        }
    }
}
