using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Delta.IO;
using DevExpress.XtraEditors;

namespace ECATBuilder
{
    /// <summary>
    /// Adds a CoE init command to a slave, or edits one: a section of the device ini (InitCmd_<index>_<subindex>: Transition,
    /// Index, SubIndex, Data as hex digits, Comment) listed in [Device] InitCmdSections, written to
    /// the file on OK as one undo step. A new command may not repeat the index and subindex of another one.
    /// It is marked Symbol=Add (MyNativeInitCmd=F), an edited command of the device itself Symbol=Edit, as the ENI reads them.
    /// </summary>
    public class AddCoEInitCommandForm : XtraForm
    {
        private readonly InitSettingMode mode;
        private readonly ModuleECAT moduleEcat;
        private Ini deviceIni;
        private string section;
        private List<CoeInitCmdInfo> existing;
        private System.ComponentModel.IContainer components = null;
        private Label label_Transition;
        private Label label_Index;
        private Label label_SubIndex;
        private Label label_Data;
        private Label label_Comment;
        private ComboBox comboBox_Transition;
        private TextBox textBox_Index;
        private NumericUpDown numUpDown_SubIndex;
        private TextBox textBox_Data;
        private TextBox textBox_Comment;
        private SimpleButton btnOk;
        private SimpleButton btnCancel;
        private Infralution.Localization.CultureManager cultureManager1;

        public AddCoEInitCommandForm(InitSettingMode mode, ModuleECAT moduleEcat)
        {
            InitializeComponent();
            this.mode = mode;
            this.moduleEcat = moduleEcat;
            comboBox_Transition.Items.AddRange(new object[] { "PS", "SP", "SO", "OS", "IP", "PI", "PO", "OP" });
            comboBox_Transition.SelectedIndex = 0;
        }

        /// <summary>section is null for a new command.</summary>
        internal void InitCmdAttach(Ini deviceIni, string section, ref List<CoeInitCmdInfo> initCmdList)
        {
            this.deviceIni = deviceIni;
            this.section = section;
            this.existing = initCmdList;
            if (section == null)
                return;
            string transition = deviceIni.ReadString(section, "Transition", "PS");
            comboBox_Transition.SelectedIndex = Math.Max(0, comboBox_Transition.Items.IndexOf(transition));
            textBox_Index.Text = "0x" + deviceIni.ReadInteger(section, "Index", 0).ToString("X4");
            numUpDown_SubIndex.Value = Math.Max(0, deviceIni.ReadInteger(section, "SubIndex", 0));
            textBox_Data.Text = deviceIni.ReadString(section, "Data", "");
            textBox_Comment.Text = deviceIni.ReadString(section, "Comment", "");
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string indexText = textBox_Index.Text.Trim();
            if (indexText.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || indexText.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
                indexText = indexText.Substring(2);
            string data = textBox_Data.Text.Trim();
            if (data.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                data = data.Substring(2);
            int index;
            if (!int.TryParse(indexText, NumberStyles.HexNumber, null, out index) || index > 0xFFFF
                || data.Any(c => !Uri.IsHexDigit(c)))
            {
                XtraMessageBox.Show(this, label_Index.Text + " / " + label_Data.Text, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            int subIndex = (int)numUpDown_SubIndex.Value;
            if (mode == InitSettingMode.Add && existing != null && existing.Any(x => x.Index == index && x.SubIndex == subIndex))
            {
                XtraMessageBox.Show(this, label_Index.Text + " 0x" + index.ToString("X4") + ":" + subIndex, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            PushUndo(true);
            if (section == null)
            {
                string sections = deviceIni.ReadString("Device", "InitCmdSections", "");
                var names = sections.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                section = "InitCmd_" + index + "_" + subIndex;
                for (int n = 1; names.Contains(section); n++)
                    section = "InitCmd_" + index + "_" + subIndex + "_" + n;
                names.Add(section);
                deviceIni.WriteString("Device", "InitCmdSections", string.Join(",", names));
                existing?.Add(new CoeInitCmdInfo { Index = index, SubIndex = subIndex });
                deviceIni.WriteString(section, "Symbol", "Add");
                deviceIni.WriteString(section, "MyNativeInitCmd", "F");
            }
            else if (deviceIni.ReadString(section, "MyNativeInitCmd", "") == "T")
            {
                deviceIni.WriteString(section, "Symbol", "Edit");
            }
            deviceIni.WriteString(section, "Transition", comboBox_Transition.Text);
            deviceIni.WriteString(section, "Index", index.ToString());
            deviceIni.WriteString(section, "SubIndex", subIndex.ToString());
            deviceIni.WriteString(section, "Data", data);
            deviceIni.WriteString(section, "Comment", textBox_Comment.Text);
            deviceIni.SaveToFile();
            PushUndo(false);
            EIPBuilder.Utility.ProjectInfo.IsOperated = true;
            DialogResult = DialogResult.OK;
        }

        /// <summary>One half of an undo step: the device ini before (true) or after (false) the change.</summary>
        private void PushUndo(bool isBefore)
        {
            int nodeId, moduleId;
            EcatUtility.GetNodeIdModuleIdFromModuleECAT(moduleEcat, out nodeId, out moduleId);
            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(deviceIni.IniPath);
            EcatUtility.SlaveSettingTabState.DeviceIniPath = deviceIni.IniPath;
            EcatUtility.UndoRedoMemonto.Push(EIPBuilder.Utility.ProjectInfo.GetOperator().GetNetwork(), nodeId, moduleId, true, isBefore);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddCoEInitCommandForm));
            this.label_Transition = new System.Windows.Forms.Label();
            this.label_Index = new System.Windows.Forms.Label();
            this.label_SubIndex = new System.Windows.Forms.Label();
            this.label_Data = new System.Windows.Forms.Label();
            this.label_Comment = new System.Windows.Forms.Label();
            this.comboBox_Transition = new System.Windows.Forms.ComboBox();
            this.textBox_Index = new System.Windows.Forms.TextBox();
            this.numUpDown_SubIndex = new System.Windows.Forms.NumericUpDown();
            this.textBox_Data = new System.Windows.Forms.TextBox();
            this.textBox_Comment = new System.Windows.Forms.TextBox();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.SuspendLayout();
            resources.ApplyResources(this.label_Transition, "label_Transition");
            this.label_Transition.Location = new System.Drawing.Point(12, 15);
            this.label_Transition.Size = new System.Drawing.Size(90, 20);
            resources.ApplyResources(this.label_Index, "label_Index");
            this.label_Index.Location = new System.Drawing.Point(12, 45);
            this.label_Index.Size = new System.Drawing.Size(90, 20);
            resources.ApplyResources(this.label_SubIndex, "label_SubIndex");
            this.label_SubIndex.Location = new System.Drawing.Point(12, 75);
            this.label_SubIndex.Size = new System.Drawing.Size(90, 20);
            resources.ApplyResources(this.label_Data, "label_Data");
            this.label_Data.Location = new System.Drawing.Point(12, 105);
            this.label_Data.Size = new System.Drawing.Size(90, 20);
            resources.ApplyResources(this.label_Comment, "label_Comment");
            this.label_Comment.Location = new System.Drawing.Point(12, 135);
            this.label_Comment.Size = new System.Drawing.Size(90, 20);
            this.comboBox_Transition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Transition.Location = new System.Drawing.Point(108, 12);
            this.comboBox_Transition.Size = new System.Drawing.Size(220, 22);
            this.textBox_Index.Location = new System.Drawing.Point(108, 42);
            this.textBox_Index.Size = new System.Drawing.Size(220, 22);
            this.numUpDown_SubIndex.Location = new System.Drawing.Point(108, 72);
            this.numUpDown_SubIndex.Maximum = 255;
            this.numUpDown_SubIndex.Size = new System.Drawing.Size(220, 22);
            this.textBox_Data.Location = new System.Drawing.Point(108, 102);
            this.textBox_Data.Size = new System.Drawing.Size(220, 22);
            this.textBox_Comment.Location = new System.Drawing.Point(108, 132);
            this.textBox_Comment.Size = new System.Drawing.Size(220, 22);
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Location = new System.Drawing.Point(162, 168);
            this.btnOk.Size = new System.Drawing.Size(80, 28);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(248, 168);
            this.btnCancel.Size = new System.Drawing.Size(80, 28);
            this.cultureManager1.ManagedControl = this;
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(340, 208);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.btnCancel, this.btnOk, this.textBox_Comment, this.textBox_Data, this.numUpDown_SubIndex,
                this.textBox_Index, this.comboBox_Transition, this.label_Comment, this.label_Data, this.label_SubIndex, this.label_Index, this.label_Transition });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddCoEInitCommandForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
