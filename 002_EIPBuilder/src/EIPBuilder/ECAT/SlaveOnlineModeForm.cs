/*
 * Code-behind for a borderless form with a state-machine tab and an IO-mapping tab, laid out by
 * InitializeComponent from localized resources.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Infralution.Localization;

namespace EIPBuilder.ECAT
{
    public partial class SlaveOnlineModeForm : DevExpress.XtraEditors.XtraForm
    {
        public SlaveOnlineModeForm()
        {
            InitializeComponent();
        }

        private void cultureManager1_UICultureChanged( System.Globalization.CultureInfo newCulture )
        {
            System.Globalization.CultureInfo culture = CultureManager.ApplicationUICulture;
        }

        protected override void Dispose( bool disposing )
        {
            // Owned components are released only on an explicit Dispose, not on the finalizer
            // path, while base.Dispose runs on both paths.
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
    }
}
