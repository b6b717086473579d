/*
 * Attach must be called before the form is shown, because every handler reads the ini, the section
 * and the module that it stores. Each entry action saves the device ini to disk at once and
 * brackets the change with PushUndo(true) and PushUndo(false). The entry list is rebuilt from the
 * ini after every action. Because deletions and the sub-dialogs' work are saved immediately,
 * Cancel only leaves the PDO name unwritten.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Delta.ESIPaser;
using Delta.IO;
using DevExpress.XtraEditors;
using EIPBuilder.Utility;

namespace ECATBuilder
{
    /// <summary>
    /// Edits one PDO of a slave in its section of the device ini: its name (written on OK, a
    /// device's own PDO marked Symbol=Edit) and its entries, which are added (AddPdoEntryForm),
    /// renamed (EditPdoEntryForm) or deleted at once, each as one undo step.
    /// </summary>
    public class PdoSettingForm : XtraForm
    {
        private readonly PdoSettingMode mode;
        /// <summary>
        /// Passed on to AddPdoEntryForm and to the TagForIsp I/O mapping calls.
        /// </summary>
        private readonly PdoType pdoType;
        /// <summary>
        /// Set by Attach, together with section and moduleEcat.
        /// </summary>
        private Ini deviceIni;
        private string section;
        private ModuleECAT moduleEcat;
        private System.ComponentModel.IContainer components = null;
        private Label label_Name;
        private Label label_Index;
        private TextBox textBox_Name;
        private TextBox textBox_Index;
        private SimpleButton btnOk;
        private SimpleButton btnCancel;
        private ListView listView_Entry;
        private ColumnHeader columnHeader_Name;
        private ColumnHeader columnHeader_Index;
        private ColumnHeader columnHeader_BitLen;
        private SimpleButton btnAddEntry;
        private SimpleButton btnEditEntry;
        private SimpleButton btnDeleteEntry;
        private Infralution.Localization.CultureManager cultureManager1;

        public PdoSettingForm(PdoSettingMode mode, PdoType pdoType)
        {
            InitializeComponent();
            this.mode = mode;
            this.pdoType = pdoType;
        }

        /// <summary>The module slot the PDO belongs to (null for the device's own PDOs), for the objects AddPdoEntryForm offers.</summary>
        public SlotInfo SlotInfo { get; set; }

        public void Attach(Ini deviceIni, string section, ModuleECAT moduleEcat, object deleteEsi)
        {
            this.deviceIni = deviceIni;
            this.section = section;
            this.moduleEcat = moduleEcat;
            textBox_Name.Text = deviceIni.ReadString(section, "Name", "");
            // The index is shown as 0x plus four hex digits; for example, 6656 is shown as 0x1A00.
            textBox_Index.Text = "0x" + deviceIni.ReadInteger(section, "Index", 0).ToString("X4");
            CreateEntryList();
        }

        /// <summary>The PDO's entries not marked Remove, each item tagged with its section.</summary>
        private void CreateEntryList()
        {
            listView_Entry.Items.Clear();
            // EntrySections is a comma-separated list of section names. Empty pieces, such as
            // those from an empty value or a trailing comma, are dropped.
            foreach (string entry in deviceIni.ReadString(section, "EntrySections", "", 1024).Split(',').Where(x => x.Length > 0))
            {
                // The test uses Contains, not equality, so any Symbol value that holds Remove
                // hides the entry.
                if (deviceIni.ReadString(entry, "Symbol", "").Contains("Remove"))
                    continue;
                // An entry with Index 24576 and SubIndex 1 is shown as 0x6000:1; the subindex is
                // not padded.
                string index = "0x" + deviceIni.ReadInteger(entry, "Index", 0).ToString("X4") + ":" + deviceIni.ReadInteger(entry, "SubIndex", 0).ToString("X");
                // The entry's section name goes in Tag, so the handlers find the ini section from
                // the selected row.
                listView_Entry.Items.Add(new ListViewItem(new[] { deviceIni.ReadString(entry, "Name", ""), index, deviceIni.ReadString(entry, "BitLen", "") }) { Tag = entry });
            }
            // Selecting the first row gives Edit and Delete a target without a click.
            if (listView_Entry.Items.Count > 0)
                listView_Entry.Items[0].Selected = true;
        }

        private string SelectedEntry()
        {
            // Returns null when nothing is selected; with MultiSelect off, at most one item can be
            // selected.
            return listView_Entry.SelectedItems.Count > 0 ? listView_Entry.SelectedItems[0].Tag as string : null;
        }

        private void btnAddEntry_Click(object sender, EventArgs e)
        {
            AddPdoEntryForm form = new AddPdoEntryForm(pdoType);
            form.Attach(deviceIni, section, moduleEcat, SlotInfo);
            form.ShowDialog(this);
            // The list is rebuilt however the dialog was closed.
            CreateEntryList();
        }

        private void btnEditEntry_Click(object sender, EventArgs e)
        {
            if (SelectedEntry() == null)
                return;
            EditPdoEntryForm form = new EditPdoEntryForm();
            form.Attach(deviceIni, SelectedEntry(), section, moduleEcat);
            form.ShowDialog(this);
            CreateEntryList();
        }

        /// <summary>
        /// A device's own entry (MyNativePdo=T) stays in the file marked Symbol=Remove, an added one
        /// leaves the PDO's entry list with its section; its I/O mapping row goes with it.
        /// </summary>
        private void btnDeleteEntry_Click(object sender, EventArgs e)
        {
            string entry = SelectedEntry();
            // Any answer other than Yes leaves the ini untouched.
            if (entry == null || XtraMessageBox.Show(this, Resource.Resx.MultiLanguage.GetString("PdoSetting", "SureDelEntry") + " (" + deviceIni.ReadString(entry, "Name", "") + ") ?",
                    "ECAT Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // The before-snapshot is taken before any write, so an undo restores the entry.
            PushUndo(true);
            // Index and SubIndex are read before the section may be removed below; each is -1 when
            // missing.
            int index = deviceIni.ReadInteger(entry, "Index", -1);
            int subIndex = deviceIni.ReadInteger(entry, "SubIndex", -1);
            if (deviceIni.ReadString(entry, "MyNativePdo", "") == "T")
            {
                deviceIni.WriteString(entry, "Symbol", "Remove");
            }
            else
            {
                // Example: with EntrySections "E1,E2,E3", deleting E2 writes "E1,E3".
                deviceIni.WriteString(section, "EntrySections", string.Join(",", deviceIni.ReadString(section, "EntrySections", "", 1024).Split(',').Where(x => x != entry)));
                deviceIni.RemoveSection(entry);
            }
            // The save must come before PushUndo(false), which reads the file from disk; without
            // it, the after-snapshot would still hold the old content.
            deviceIni.SaveToFile();
            // This needs a station address, because Value on a null StationAddress throws. The
            // PDO's own Index is read from its section, which stays in place.
            TagForIsp.RemoveIOMappingDic(moduleEcat.StationAddress.Value, pdoType, deviceIni.ReadInteger(section, "Index", -1), index, subIndex);
            PushUndo(false);
            // Marks the project as changed.
            ProjectInfo.IsOperated = true;
            CreateEntryList();
        }

        /// <summary>One half of an undo step: the device ini before (true) or after (false) the change.</summary>
        private void PushUndo(bool isBefore)
        {
            int nodeId, moduleId;
            EcatUtility.GetNodeIdModuleIdFromModuleECAT(moduleEcat, out nodeId, out moduleId);
            // The snapshot is the whole ini text on disk at this moment, stored in shared state
            // that Push then uses.
            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(deviceIni.IniPath);
            EcatUtility.SlaveSettingTabState.DeviceIniPath = deviceIni.IniPath;
            EcatUtility.UndoRedoMemonto.Push(ProjectInfo.GetOperator().GetNetwork(), nodeId, moduleId, true, isBefore);
        }

        /// <summary>A new name is written and given to the PDO's I/O mapping rows; a device's own PDO is marked Symbol=Edit.</summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // When the trimmed name is unchanged, nothing is written and no undo step is pushed,
            // but the dialog still closes with OK.
            string name = textBox_Name.Text.Trim();
            if (name != deviceIni.ReadString(section, "Name", ""))
            {
                PushUndo(true);
                if (deviceIni.ReadString(section, "MyNativePdo", "") == "T")
                    deviceIni.WriteString(section, "Symbol", "Edit");
                deviceIni.WriteString(section, "Name", name);
                deviceIni.SaveToFile();
                // This runs after SaveToFile, because the mapping is rebuilt from the ini at
                // IniPath.
                TagForIsp.AddIOMappingDic(pdoType, deviceIni.IniPath, moduleEcat.StationAddress.Value);
                PushUndo(false);
                ProjectInfo.IsOperated = true;
            }
            // Setting DialogResult closes the modal dialog.
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// textBox_Index is read-only, so the PDO index is shown but never edited here. btnCancel
        /// closes the form with DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdoSettingForm));
            this.label_Name = new System.Windows.Forms.Label();
            this.label_Index = new System.Windows.Forms.Label();
            this.textBox_Name = new System.Windows.Forms.TextBox();
            this.textBox_Index = new System.Windows.Forms.TextBox();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.listView_Entry = new System.Windows.Forms.ListView();
            this.columnHeader_Name = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Index = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_BitLen = new System.Windows.Forms.ColumnHeader();
            this.btnAddEntry = new DevExpress.XtraEditors.SimpleButton();
            this.btnEditEntry = new DevExpress.XtraEditors.SimpleButton();
            this.btnDeleteEntry = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            resources.ApplyResources(this.label_Name, "label_Name");
            this.label_Name.Location = new System.Drawing.Point(12, 15);
            this.label_Name.Name = "label_Name";
            this.label_Name.Size = new System.Drawing.Size(90, 20);
            resources.ApplyResources(this.label_Index, "label_Index");
            this.label_Index.Location = new System.Drawing.Point(12, 45);
            this.label_Index.Name = "label_Index";
            this.label_Index.Size = new System.Drawing.Size(90, 20);
            this.textBox_Name.Location = new System.Drawing.Point(108, 12);
            this.textBox_Name.Name = "textBox_Name";
            this.textBox_Name.Size = new System.Drawing.Size(220, 22);
            this.textBox_Index.Location = new System.Drawing.Point(108, 42);
            this.textBox_Index.Name = "textBox_Index";
            this.textBox_Index.ReadOnly = true;
            this.textBox_Index.Size = new System.Drawing.Size(220, 22);
            resources.ApplyResources(this.columnHeader_Name, "columnHeader_Name");
            this.columnHeader_Name.Width = 150;
            resources.ApplyResources(this.columnHeader_Index, "columnHeader_Index");
            this.columnHeader_Index.Width = 90;
            resources.ApplyResources(this.columnHeader_BitLen, "columnHeader_BitLen");
            this.columnHeader_BitLen.Width = 60;
            this.listView_Entry.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader_Name, this.columnHeader_Index, this.columnHeader_BitLen });
            this.listView_Entry.FullRowSelect = true;
            this.listView_Entry.HideSelection = false;
            this.listView_Entry.Location = new System.Drawing.Point(12, 74);
            this.listView_Entry.MultiSelect = false;
            this.listView_Entry.Name = "listView_Entry";
            this.listView_Entry.Size = new System.Drawing.Size(316, 150);
            this.listView_Entry.View = System.Windows.Forms.View.Details;
            resources.ApplyResources(this.btnAddEntry, "btnAddEntry");
            this.btnAddEntry.Location = new System.Drawing.Point(12, 230);
            this.btnAddEntry.Name = "btnAddEntry";
            this.btnAddEntry.Size = new System.Drawing.Size(100, 28);
            this.btnAddEntry.Click += new System.EventHandler(this.btnAddEntry_Click);
            resources.ApplyResources(this.btnEditEntry, "btnEditEntry");
            this.btnEditEntry.Location = new System.Drawing.Point(120, 230);
            this.btnEditEntry.Name = "btnEditEntry";
            this.btnEditEntry.Size = new System.Drawing.Size(100, 28);
            this.btnEditEntry.Click += new System.EventHandler(this.btnEditEntry_Click);
            resources.ApplyResources(this.btnDeleteEntry, "btnDeleteEntry");
            this.btnDeleteEntry.Location = new System.Drawing.Point(228, 230);
            this.btnDeleteEntry.Name = "btnDeleteEntry";
            this.btnDeleteEntry.Size = new System.Drawing.Size(100, 28);
            this.btnDeleteEntry.Click += new System.EventHandler(this.btnDeleteEntry_Click);
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Location = new System.Drawing.Point(162, 270);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(80, 28);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(248, 270);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 28);
            this.cultureManager1.ManagedControl = this;
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(340, 310);
            this.Controls.Add(this.btnDeleteEntry);
            this.Controls.Add(this.btnEditEntry);
            this.Controls.Add(this.btnAddEntry);
            this.Controls.Add(this.listView_Entry);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.textBox_Index);
            this.Controls.Add(this.textBox_Name);
            this.Controls.Add(this.label_Index);
            this.Controls.Add(this.label_Name);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PdoSettingForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
