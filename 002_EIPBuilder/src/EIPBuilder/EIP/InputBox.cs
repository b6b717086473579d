/*
 * Shows a modal dialog from inside its constructor and hands the result back through the ref
 * parameter. The caller's validation callback decides whether OK may close the box.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace EIPBuilder.EIP
{
    /// <summary>
    /// Asks for one line of text. The constructor shows the dialog: OK is taken only when the
    /// validation returns an empty message (else the message is shown and the box stays open);
    /// the value passed in is then set to the text entered.
    /// </summary>
    public class InputBox : XtraForm
    {
        /// <summary>
        /// Returns null or an empty string to accept the text, or a message explaining why it is
        /// rejected.
        /// </summary>
        public delegate string InputBoxValidation(string value);

        private readonly InputBoxValidation validation;
        private System.ComponentModel.IContainer components = null;
        private LabelControl labelControl_Instruction;
        private TextBox textBox_Value;
        private SimpleButton simpleButton_OK;
        private SimpleButton simpleButton_Cancel;
        private Infralution.Localization.CultureManager cultureManager1;

        public InputBox(string caption, string instruction, ref string value, InputBoxValidation validation)
        {
            InitializeComponent();
            this.validation = validation;
            this.Text = caption;
            labelControl_Instruction.Text = instruction;
            textBox_Value.Text = value;
            // ShowDialog blocks here, so the dialog has already closed when construction ends.
            // Only OK changes value; Cancel, Escape or closing the window leave the caller's value
            // as it was.
            if (ShowDialog() == DialogResult.OK)
                value = textBox_Value.Text;
        }

        private void simpleButton_OK_Click(object sender, EventArgs e)
        {
            // When no validation was given, every text is accepted, including an empty one.
            string message = validation?.Invoke(textBox_Value.Text);
            if (!string.IsNullOrEmpty(message))
            {
                XtraMessageBox.Show(this, message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returning without setting DialogResult keeps the modal dialog open so the user
                // can correct the text.
                return;
            }
            // Setting DialogResult on a modal form closes it, and ShowDialog in the constructor
            // then returns OK.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputBox));
            this.labelControl_Instruction = new DevExpress.XtraEditors.LabelControl();
            this.textBox_Value = new System.Windows.Forms.TextBox();
            this.simpleButton_OK = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton_Cancel = new DevExpress.XtraEditors.SimpleButton();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.SuspendLayout();
            // 
            // labelControl_Instruction
            // 
            this.labelControl_Instruction.AutoSize = false;
            this.labelControl_Instruction.Location = new System.Drawing.Point(12, 12);
            this.labelControl_Instruction.Name = "labelControl_Instruction";
            this.labelControl_Instruction.Size = new System.Drawing.Size(316, 20);
            // 
            // textBox_Value
            // 
            this.textBox_Value.Location = new System.Drawing.Point(12, 38);
            this.textBox_Value.Name = "textBox_Value";
            this.textBox_Value.Size = new System.Drawing.Size(316, 22);
            // 
            // simpleButton_OK
            // 
            resources.ApplyResources(this.simpleButton_OK, "simpleButton_OK");
            this.simpleButton_OK.Location = new System.Drawing.Point(162, 72);
            this.simpleButton_OK.Name = "simpleButton_OK";
            this.simpleButton_OK.Size = new System.Drawing.Size(80, 28);
            this.simpleButton_OK.Click += new System.EventHandler(this.simpleButton_OK_Click);
            // 
            // simpleButton_Cancel
            // 
            resources.ApplyResources(this.simpleButton_Cancel, "simpleButton_Cancel");
            this.simpleButton_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.simpleButton_Cancel.Location = new System.Drawing.Point(248, 72);
            this.simpleButton_Cancel.Name = "simpleButton_Cancel";
            this.simpleButton_Cancel.Size = new System.Drawing.Size(80, 28);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            // 
            // InputBox
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.simpleButton_OK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.simpleButton_Cancel;
            this.ClientSize = new System.Drawing.Size(340, 112);
            this.Controls.Add(this.simpleButton_Cancel);
            this.Controls.Add(this.simpleButton_OK);
            this.Controls.Add(this.textBox_Value);
            this.Controls.Add(this.labelControl_Instruction);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
