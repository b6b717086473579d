using System;
using System.Collections.Generic;
using System.Globalization;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;

namespace FileManager
{
    /// <summary>
    /// The start argument and the small helpers the operators share.
    /// </summary>
    public static class Utility
    {
        /// <summary>The UI culture name taken from the LCID in the argument.</summary>
        public static string Culture { get; private set; }

        /// <summary>Description-file folder per operator key ("ECAT", "EIP").</summary>
        public static Dictionary<string, string> DescrFilePath { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Reads "&lt;LCID&gt;,&lt;key&gt;,'&lt;folder&gt;',[&lt;key&gt;,'&lt;folder&gt;',]". The caller passes it unquoted,
        /// so a folder with spaces arrives in several arguments: they are joined again first.
        /// </summary>
        public static bool ReadCommands()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2)
            {
                return false;
            }
            string[] fields = string.Join(" ", args, 1, args.Length - 1).Split(',');
            if (fields.Length < 3)
            {
                return false;
            }
            int lcid;
            Culture = IntTryParse(fields[0].Trim(), out lcid) ? new CultureInfo(lcid).Name : fields[0].Trim();
            DescrFilePath.Clear();
            for (int i = 1; i + 1 < fields.Length; i += 2)
            {
                DescrFilePath[fields[i].Trim()] = fields[i + 1].Trim().Trim('\'');
            }
            return DescrFilePath.Count > 0;
        }

        /// <summary>Parses decimal or "0x" hex text, as description files write numbers.</summary>
        public static bool IntTryParse(string text, out int value)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            }
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public static bool UIntTryParse(string text, out uint value)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            }
            return uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Adds a read-only column whose field name is its caption, so a column can be found again
        /// by ColumnByFieldName with the same text.
        /// </summary>
        public static TreeListColumn AddTreeColumn(TreeList treeList, string caption)
        {
            TreeListColumn column = new TreeListColumn();
            column.Caption = caption;
            column.FieldName = caption;
            column.Visible = true;
            column.OptionsColumn.AllowEdit = false;
            treeList.Columns.AddRange(new TreeListColumn[] { column });
            return column;
        }
    }
}
