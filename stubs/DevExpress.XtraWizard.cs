// Stand-in for DevExpress.XtraWizard, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils;
namespace DevExpress.XtraWizard {
  public class WizardControl : Control, ISupportInitialize {
    public void BeginInit() { } public void EndInit() { }
    public WizardAppearanceCollection Appearance { get; }
    public WizardPageCollection Pages { get; }
    public BaseWizardPage SelectedPage { get; set; }
    public event WizardCommandButtonClickEventHandler NextClick, PrevClick;
    public event CancelEventHandler CancelClick, FinishClick;
    public event WizardPageChangedEventHandler SelectedPageChanged;
  }
  public class WizardAppearanceCollection { public AppearanceObject Page { get; } public AppearanceObject PageTitle { get; } public AppearanceObject ExteriorPage { get; } }
  public class WizardPageCollection : System.Collections.CollectionBase { public void AddRange(BaseWizardPage[] pages) { } }
  public class BaseWizardPage : Panel { public bool AllowBack { get; set; } public bool AllowCancel { get; set; } public bool AllowFinish { get; set; } public bool AllowNext { get; set; } }
  public class WizardPage : BaseWizardPage { }
  public class WelcomeWizardPage : BaseWizardPage { }
  public class CompletionWizardPage : BaseWizardPage { }
  public class WizardCommandButtonClickEventArgs : EventArgs { public BaseWizardPage Page { get; } public bool Handled { get; set; } }
  public delegate void WizardCommandButtonClickEventHandler(object sender, WizardCommandButtonClickEventArgs e);
  public class WizardPageChangedEventArgs : EventArgs { public BaseWizardPage Page { get; } }
  public delegate void WizardPageChangedEventHandler(object sender, WizardPageChangedEventArgs e);
}
