using System.Windows.Forms;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010.Views;

namespace EIPBuilder.EIP
{
    /// <summary>
    /// Holds a form inside a dock panel or a document tab: the form is shown borderless and fills
    /// this control, which fills the panel (a document already shows the control it was added with).
    /// </summary>
    public class UserControl_Form : UserControl
    {
        public Form ChildForm { get; private set; }

        public UserControl_Form()
        {
            this.Dock = DockStyle.Fill;
        }

        public void EmbedForm(Form form, BaseDocument document)
        {
            Embed(form);
            document.Caption = form.Text;
        }

        public void EmbedForm(Form form, DockPanel panel)
        {
            Embed(form);
            panel.Controls.Add(this);
        }

        private void Embed(Form form)
        {
            ChildForm = form;
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            this.Controls.Add(form);
            form.Show();
        }
    }
}
