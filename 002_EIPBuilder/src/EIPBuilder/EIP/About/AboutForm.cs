/*
 * Shows the program's name and a version line: the label's text comes from the localized
 * resources, and the version number of the running assembly is added after it. OK closes the box
 * with DialogResult.OK.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace EIPBuilder.EIP.About
{
    /// <summary>
    /// The about box: the program's name, its version (from the assembly) and a close button.
    /// </summary>
    public class AboutForm : XtraForm
    {
        private System.ComponentModel.IContainer components = null;
        private LabelControl labelControl_ProductName;
        private LabelControl labelControl_Version;
        private SimpleButton simpleButton_OK;
        private Infralution.Localization.CultureManager cultureManager1;

        public AboutForm()
        {
            InitializeComponent();
            labelControl_Version.Text += " " + Assembly.GetExecutingAssembly().GetName().Version;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.labelControl_ProductName = new DevExpress.XtraEditors.LabelControl();
            this.labelControl_Version = new DevExpress.XtraEditors.LabelControl();
            this.simpleButton_OK = new DevExpress.XtraEditors.SimpleButton();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.SuspendLayout();
            // 
            // labelControl_ProductName
            // 
            resources.ApplyResources(this.labelControl_ProductName, "labelControl_ProductName");
            this.labelControl_ProductName.AutoSize = false;
            this.labelControl_ProductName.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.labelControl_ProductName.Location = new System.Drawing.Point(20, 20);
            this.labelControl_ProductName.Name = "labelControl_ProductName";
            this.labelControl_ProductName.Size = new System.Drawing.Size(300, 26);
            // 
            // labelControl_Version
            // 
            resources.ApplyResources(this.labelControl_Version, "labelControl_Version");
            this.labelControl_Version.AutoSize = false;
            this.labelControl_Version.Location = new System.Drawing.Point(20, 54);
            this.labelControl_Version.Name = "labelControl_Version";
            this.labelControl_Version.Size = new System.Drawing.Size(300, 20);
            // 
            // simpleButton_OK
            // 
            resources.ApplyResources(this.simpleButton_OK, "simpleButton_OK");
            this.simpleButton_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.simpleButton_OK.Location = new System.Drawing.Point(240, 92);
            this.simpleButton_OK.Name = "simpleButton_OK";
            this.simpleButton_OK.Size = new System.Drawing.Size(80, 28);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            // 
            // AboutForm
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.simpleButton_OK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(340, 134);
            this.Controls.Add(this.simpleButton_OK);
            this.Controls.Add(this.labelControl_Version);
            this.Controls.Add(this.labelControl_ProductName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
