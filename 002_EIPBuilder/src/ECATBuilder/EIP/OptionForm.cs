/*
 * Dialog with a single checkbox for the project's attach-ESI-file option. The constructor fills
 * the checkbox from the shared settings instance, and only the OK click writes it back. When the
 * dialog is shown modally, both buttons close it through their DialogResult values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ECATBuilder.EIP
{
    public class OptionForm : DevExpress.XtraEditors.XtraForm
    {
        private IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private DevExpress.XtraEditors.SimpleButton button_Cancel;
        private DevExpress.XtraEditors.SimpleButton button_OK;
        private Infralution.Localization.CultureManager cultureManager1;
        private DevExpress.XtraEditors.CheckEdit checkEditAttachESIFIle;

        public OptionForm()
        {
            InitializeComponent();
            this.checkEditAttachESIFIle.Checked = EnviromentSetting.Instance.ProjectSetting.IsAttachESIFile;
            this.StartPosition = FormStartPosition.CenterParent;
        }
        #region Initial
        /// <summary>
        /// Only OK writes the option back; Cancel leaves the stored value as it was. The file is
        /// written when the program exits.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            EnviromentSetting.Instance.ProjectSetting.IsAttachESIFile = this.checkEditAttachESIFIle.Checked;
        }
        /// <summary>
        /// Disposes the designer container, which owns the culture manager created in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Layout, captions and images come from the form's resources, and cultureManager1 is bound
        /// to this form as its managed control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.button_Cancel = new DevExpress.XtraEditors.SimpleButton();
            this.button_OK = new DevExpress.XtraEditors.SimpleButton();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.checkEditAttachESIFIle = new DevExpress.XtraEditors.CheckEdit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditAttachESIFIle.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.checkEditAttachESIFIle);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.ImageOptions.ImageIndex = ((int)(resources.GetObject("button_Cancel.ImageOptions.ImageIndex")));
            this.button_Cancel.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("button_Cancel.ImageOptions.SvgImage")));
            this.button_Cancel.Name = "button_Cancel";
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.ImageOptions.ImageIndex = ((int)(resources.GetObject("button_OK.ImageOptions.ImageIndex")));
            this.button_OK.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("button_OK.ImageOptions.SvgImage")));
            this.button_OK.Name = "button_OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            // 
            // checkEditAttachESIFIle
            // 
            resources.ApplyResources(this.checkEditAttachESIFIle, "checkEditAttachESIFIle");
            this.checkEditAttachESIFIle.Name = "checkEditAttachESIFIle";
            this.checkEditAttachESIFIle.Properties.AccessibleDescription = resources.GetString("checkEditAttachESIFIle.Properties.AccessibleDescription");
            this.checkEditAttachESIFIle.Properties.AccessibleName = resources.GetString("checkEditAttachESIFIle.Properties.AccessibleName");
            this.checkEditAttachESIFIle.Properties.AutoHeight = ((bool)(resources.GetObject("checkEditAttachESIFIle.Properties.AutoHeight")));
            this.checkEditAttachESIFIle.Properties.Caption = resources.GetString("checkEditAttachESIFIle.Properties.Caption");
            this.checkEditAttachESIFIle.Properties.DisplayValueChecked = resources.GetString("checkEditAttachESIFIle.Properties.DisplayValueChecked");
            this.checkEditAttachESIFIle.Properties.DisplayValueGrayed = resources.GetString("checkEditAttachESIFIle.Properties.DisplayValueGrayed");
            this.checkEditAttachESIFIle.Properties.DisplayValueUnchecked = resources.GetString("checkEditAttachESIFIle.Properties.DisplayValueUnchecked");
            this.checkEditAttachESIFIle.Properties.GlyphVerticalAlignment = ((DevExpress.Utils.VertAlignment)(resources.GetObject("checkEditAttachESIFIle.Properties.GlyphVerticalAlignment")));
            // 
            // OptionForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionForm";
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.checkEditAttachESIFIle.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }

}
