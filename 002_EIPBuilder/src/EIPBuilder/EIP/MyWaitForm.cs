/*
 * A small wait window with a bold caption line and a description line below it. Both lines start
 * with localized text from the resources and can be replaced while the form is shown. ControlBox
 * is off, so the window has no close button.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace EIPBuilder.EIP
{
    /// <summary>
    /// The "please wait" form the splash screen managers show while a job runs; the managers pass
    /// their description to SetDescription.
    /// </summary>
    public class MyWaitForm : XtraForm
    {
        private System.ComponentModel.IContainer components = null;
        private LabelControl labelControl_Caption;
        private LabelControl labelControl_Description;
        private Infralution.Localization.CultureManager cultureManager1;

        public MyWaitForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the bold first line.
        /// </summary>
        public void SetCaption(string caption)
        {
            labelControl_Caption.Text = caption;
        }

        /// <summary>
        /// Replaces the second line, set to the description the managers pass in.
        /// </summary>
        public void SetDescription(string description)
        {
            labelControl_Description.Text = description;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MyWaitForm));
            this.labelControl_Caption = new DevExpress.XtraEditors.LabelControl();
            this.labelControl_Description = new DevExpress.XtraEditors.LabelControl();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.SuspendLayout();
            // 
            // labelControl_Caption
            // 
            resources.ApplyResources(this.labelControl_Caption, "labelControl_Caption");
            this.labelControl_Caption.AutoSize = false;
            this.labelControl_Caption.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelControl_Caption.Location = new System.Drawing.Point(16, 14);
            this.labelControl_Caption.Name = "labelControl_Caption";
            this.labelControl_Caption.Size = new System.Drawing.Size(268, 22);
            // 
            // labelControl_Description
            // 
            resources.ApplyResources(this.labelControl_Description, "labelControl_Description");
            this.labelControl_Description.AutoSize = false;
            this.labelControl_Description.Location = new System.Drawing.Point(16, 40);
            this.labelControl_Description.Name = "labelControl_Description";
            this.labelControl_Description.Size = new System.Drawing.Size(268, 22);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            // 
            // MyWaitForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 76);
            this.ControlBox = false;
            this.Controls.Add(this.labelControl_Description);
            this.Controls.Add(this.labelControl_Caption);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "MyWaitForm";
            this.ShowIcon = false;
            this.ResumeLayout(false);
        }
    }
}
