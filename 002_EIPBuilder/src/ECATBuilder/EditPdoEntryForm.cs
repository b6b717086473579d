/*
 * Dialog that lets the user rename one PDO entry held in a device INI file; the comment and
 * swapping boxes are read-only. Attach must run before the form loads, because Load reads the name
 * and comment from DeviceIni. On OK with a changed name, the INI text is recorded for undo before
 * and after the edit. The new name is written, the I/O mapping is updated, and the file is saved.
 * Escape closes the dialog and Enter presses OK.
 */
namespace ECATBuilder
{
    using System;
    using System.Windows.Forms;
    using Delta.IO;
    using Delta.ESIPaser;
    using DevExpress.XtraEditors;
    using EIPBuilder.Utility;
    using DevExpress.Utils;
    using System.IO;
    using File = System.IO.File;

    #region EditPdoEntryForm
    public partial class EditPdoEntryForm : DevExpress.XtraEditors.XtraForm
    {
        #region Fields
        private Ini DeviceIni;
        private string EntrySectionName;
        private string PdoSectionName;
        private ModuleECAT CpuModuleECAT;
        /// <summary>
        /// Name read at Attach time; OK compares against it to decide whether anything needs to be
        /// written.
        /// </summary>
        private string InitEntryName;
        #endregion
        #region Constructors
        public EditPdoEntryForm()
        {
            InitializeComponent();
        }

        #endregion
        #region Func Methods
        /// <summary>
        /// Stores the INI and its section names and captures the current entry name; no UI is
        /// touched until Load.
        /// </summary>
        public void Attach(Ini deviceIni, string entrySectionName, string pdoSectionName, ModuleECAT cpuModuleECAT)
        {
            DeviceIni = deviceIni;
            EntrySectionName = entrySectionName;
            PdoSectionName = pdoSectionName;
            CpuModuleECAT = cpuModuleECAT;
            InitEntryName = DeviceIni.ReadString(EntrySectionName, "Name", "");
        }
        #endregion
        #region Event Handlers

        private void EditPdoEntryForm_Load(object sender, EventArgs e)
        {
            textBoxName.Text = InitEntryName;
            textBoxComment.Text = DeviceIni.ReadString(EntrySectionName, "Comment", "");
        }

        /// <summary>
        /// When the name is unchanged, nothing is written and no undo record is made.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            #region Write to DeviceIni
            if (textBoxName.Text != InitEntryName)
            {
                var op = ProjectInfo.GetOperator();
                int nodeID = -1;
                int moduleID = -1;
                var isDoComp = true;
                EcatUtility.GetNodeIdModuleIdFromModuleECAT(CpuModuleECAT, out nodeID, out moduleID);
                // The first Push (last argument true) records the INI text before the edit. The
                // second Push (false) records the text after saving.
                EcatUtility.SlaveSettingTabState.DeviceIni = File.ReadAllText(DeviceIni.IniPath);
                EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
                EcatUtility.UndoRedoMemonto.Push(op.GetNetwork(), nodeID, moduleID, isDoComp, true);
                bool isNativePdo = DeviceIni.ReadString(EntrySectionName, "MyNativePdo", "", 1000) == "T" ? true : false; //該Entry屬於廠商PDO
                if (isNativePdo == true)
                {
                    DeviceIni.WriteString(EntrySectionName, "Symbol", "Edit");
                }

                DeviceIni.WriteString(EntrySectionName, "Name", textBoxName.Text);

                //Update the I/O name when editing Entry Name.
                int pdoIndex = DeviceIni.ReadInteger(PdoSectionName, "Index", -1);
                int index = DeviceIni.ReadInteger(EntrySectionName, "Index", -1);
                int subIndex = DeviceIni.ReadInteger(EntrySectionName, "SubIndex", -1);
                string pdoName = DeviceIni.ReadString(PdoSectionName, "Name", "");
                // The mapping key is station.pdoIndex.index.subIndex in decimal; for example
                // station 1001, PDO 6656, entry 24576, subindex 1 gives "1001.6656.24576.1".
                // Missing INI values appear as -1.
                TagForIsp.UpdateEntryNameIOMappingDic(CpuModuleECAT.StationAddress.ToString() + "." + pdoIndex.ToString() + "." + index.ToString() + "." + subIndex.ToString(), textBoxName.Text, pdoName);

                // Saved before the second snapshot so that the after-state read from disk contains
                // the new name.
                DeviceIni.SaveToFile();
                EcatUtility.SlaveSettingTabState.DeviceIni = File.ReadAllText(DeviceIni.IniPath);
                EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
                EcatUtility.UndoRedoMemonto.Push(op.GetNetwork(), nodeID, moduleID, isDoComp, false);
                ProjectInfo.IsOperated = true;
            }
            #endregion
        }

        /// <summary>
        /// KeyPreview is enabled on the form, so these keys reach it even while a text box has
        /// focus.
        /// </summary>
        private void EditPdoEntryForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                this.Close();
            }
            if (e.KeyData == Keys.Enter)
            {
                btnOk.PerformClick();
            }
        }

        #endregion

        private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
        }
    }
    #endregion
}
