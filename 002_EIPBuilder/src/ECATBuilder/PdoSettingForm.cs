using System;
using System.Windows.Forms;
using Delta.ESIPaser;
using Delta.IO;
using DevExpress.XtraEditors;

namespace ECATBuilder
{
    /// <summary>
    /// Edits the name and the index of one PDO of a slave: the PDO's section in the device ini
    /// (Name, Index as a decimal number), written to the file on OK.
    /// </summary>
    public class PdoSettingForm : XtraForm
    {
        private readonly PdoSettingMode mode;
        private readonly PdoType pdoType;
        private Ini deviceIni;
        private string section;
        private System.ComponentModel.IContainer components = null;
        private Label label_Name;
        private Label label_Index;
        private TextBox textBox_Name;
        private TextBox textBox_Index;
        private SimpleButton btnOk;
        private SimpleButton btnCancel;
        private Infralution.Localization.CultureManager cultureManager1;

        public PdoSettingForm(PdoSettingMode mode, PdoType pdoType)
        {
            InitializeComponent();
            this.mode = mode;
            this.pdoType = pdoType;
        }

        public void Attach(Ini deviceIni, string section, ModuleECAT moduleEcat, object deleteEsi)
        {
            this.deviceIni = deviceIni;
            this.section = section;
            textBox_Name.Text = deviceIni.ReadString(section, "Name", "");
            textBox_Index.Text = "0x" + deviceIni.ReadInteger(section, "Index", 0).ToString("X4");
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string text = textBox_Index.Text.Trim();
            int index;
            bool isHex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || text.StartsWith("#x", StringComparison.OrdinalIgnoreCase);
            if (!(isHex ? int.TryParse(text.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out index) : int.TryParse(text, out index))
                || index < 0 || index > 0xFFFF)
            {
                XtraMessageBox.Show(this, label_Index.Text + " " + text, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            deviceIni.WriteString(section, "Name", textBox_Name.Text.Trim());
            deviceIni.WriteString(section, "Index", index.ToString());
            deviceIni.SaveToFile();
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
            this.textBox_Index.Size = new System.Drawing.Size(220, 22);
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Location = new System.Drawing.Point(162, 78);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(80, 28);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(248, 78);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 28);
            this.cultureManager1.ManagedControl = this;
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(340, 118);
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
