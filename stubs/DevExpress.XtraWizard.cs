// Stand-in for DevExpress.XtraWizard, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
// The wizard shows its selected page under a title (the page's Text) with Back / Next / Cancel buttons below; on the completion page
// Next reads Finish. Back and Next raise PrevClick / NextClick and, unless a handler sets Handled, move one page in Pages' order.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils;
namespace DevExpress.XtraWizard {
  public class WizardControl : Control, ISupportInitialize {
    readonly Label title = new Label { Font = new Font(SystemFonts.DefaultFont.FontFamily, 11f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(12, 0, 0, 0) };
    readonly FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6, 8, 6, 0) };
    readonly Button back = new Button { Text = "< Back" }, next = new Button { Text = "Next >" }, cancel = new Button { Text = "Cancel" };
    BaseWizardPage selectedPage;
    public WizardControl() {
      Pages = new WizardPageCollection(this);
      buttons.Controls.AddRange(new Control[] { cancel, next, back });
      Controls.Add(title);
      Controls.Add(buttons);
      back.Click += (s, e) => Go(PrevClick, -1);
      next.Click += (s, e) => { if (selectedPage is CompletionWizardPage) FinishClick?.Invoke(this, new CancelEventArgs()); else Go(NextClick, 1); };
      cancel.Click += (s, e) => CancelClick?.Invoke(this, new CancelEventArgs());
    }
    /// <summary>
    /// Both bodies are empty here, so nothing is held back while the form's setup code sets
    /// properties; DevExpress defers its updates until EndInit.
    /// </summary>
    public void BeginInit() { } public void EndInit() { }
    /// <summary>
    /// The stub never applies these appearances to the title, the pages or the buttons, whereas
    /// DevExpress paints the wizard with them.
    /// </summary>
    public WizardAppearanceCollection Appearance { get; } = new WizardAppearanceCollection();
    public WizardPageCollection Pages { get; }
    public BaseWizardPage SelectedPage {
      get { return selectedPage; }
      set {
        if (value == selectedPage) return;
        selectedPage = value;
        ShowSelectedPage();
        SelectedPageChanged?.Invoke(this, new WizardPageChangedEventArgs(value));
      }
    }
    public event WizardCommandButtonClickEventHandler NextClick, PrevClick;
    public event CancelEventHandler CancelClick, FinishClick;
    public event WizardPageChangedEventHandler SelectedPageChanged;

    void Go(WizardCommandButtonClickEventHandler handler, int step) {
      var e = new WizardCommandButtonClickEventArgs(selectedPage);
      handler?.Invoke(this, e);
      int index = Pages.IndexOf(selectedPage) + step;
      if (!e.Handled && index >= 0 && index < Pages.Count) SelectedPage = Pages[index];
    }
    internal void PageAdded(BaseWizardPage page) {
      if (!Controls.Contains(page)) Controls.Add(page);
      if (selectedPage == null) selectedPage = page;
      ShowSelectedPage();
    }
    internal void ShowSelectedPage() {
      foreach (BaseWizardPage page in Pages) page.Visible = page == selectedPage;
      if (selectedPage == null) return;
      title.Text = selectedPage.Text;
      bool completion = selectedPage is CompletionWizardPage;
      back.Visible = !(selectedPage is WelcomeWizardPage);
      back.Enabled = selectedPage.AllowBack && Pages.IndexOf(selectedPage) > 0;
      next.Text = completion ? "Finish" : "Next >";
      next.Enabled = completion ? selectedPage.AllowFinish : selectedPage.AllowNext;
      cancel.Enabled = selectedPage.AllowCancel;
      PerformLayout();
    }
    protected override void OnLayout(LayoutEventArgs e) {
      base.OnLayout(e);
      Size size = ClientSize;
      title.SetBounds(0, 0, size.Width, 40);
      buttons.SetBounds(0, size.Height - 44, size.Width, 44);
      foreach (BaseWizardPage page in Pages) page.SetBounds(0, 40, size.Width, Math.Max(0, size.Height - 84));
    }
    // Title and buttons lie under what the form puts on the wizard (its own buttons).
    protected override void OnControlAdded(ControlEventArgs e) { base.OnControlAdded(e); if (e.Control != title && e.Control != buttons) { title.SendToBack(); buttons.SendToBack(); } }
    protected override Size DefaultSize { get { return new Size(500, 360); } }
  }
  public class WizardAppearanceCollection { public AppearanceObject Page { get; } = new AppearanceObject(); public AppearanceObject PageTitle { get; } = new AppearanceObject(); public AppearanceObject ExteriorPage { get; } = new AppearanceObject(); }
  public class WizardPageCollection : System.Collections.CollectionBase {
    readonly WizardControl owner;
    internal WizardPageCollection(WizardControl owner) { this.owner = owner; }
    public void AddRange(BaseWizardPage[] pages) { foreach (BaseWizardPage page in pages) List.Add(page); }
    public BaseWizardPage this[int i] { get { return (BaseWizardPage)List[i]; } }
    public int IndexOf(BaseWizardPage page) { return List.IndexOf(page); }
    protected override void OnInsertComplete(int index, object value) { owner.PageAdded((BaseWizardPage)value); }
  }
  public class BaseWizardPage : Panel {
    bool allowBack = true, allowCancel = true, allowFinish = true, allowNext = true;
    public bool AllowBack { get { return allowBack; } set { allowBack = value; ShowState(); } }
    public bool AllowCancel { get { return allowCancel; } set { allowCancel = value; ShowState(); } }
    public bool AllowFinish { get { return allowFinish; } set { allowFinish = value; ShowState(); } }
    public bool AllowNext { get { return allowNext; } set { allowNext = value; ShowState(); } }
    void ShowState() { var wizard = Parent as WizardControl; if (wizard != null && wizard.SelectedPage == this) wizard.ShowSelectedPage(); }
  }
  public class WizardPage : BaseWizardPage { }
  /// <summary>
  /// Welcome and completion pages are laid out like any interior page here, while DevExpress draws
  /// them as exterior pages with a layout of their own.
  /// </summary>
  public class WelcomeWizardPage : BaseWizardPage { }
  public class CompletionWizardPage : BaseWizardPage { }
  public class WizardCommandButtonClickEventArgs : EventArgs { public WizardCommandButtonClickEventArgs(BaseWizardPage page) { Page = page; } public BaseWizardPage Page { get; } public bool Handled { get; set; } }
  public delegate void WizardCommandButtonClickEventHandler(object sender, WizardCommandButtonClickEventArgs e);
  /// <summary>
  /// Carries only the newly selected page; the DevExpress arguments also give the previous page and
  /// the direction of the move.
  /// </summary>
  public class WizardPageChangedEventArgs : EventArgs { public WizardPageChangedEventArgs(BaseWizardPage page) { Page = page; } public BaseWizardPage Page { get; } }
  public delegate void WizardPageChangedEventHandler(object sender, WizardPageChangedEventArgs e);
}
