// Stand-in for DevExpress.XtraSplashScreen, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
// The wait form is an instance of the form type handed in, shown modeless and top-most on the calling thread; as the real one takes
// no keyboard focus, the control that had it gets it back when the wait form closes (unless the focus has moved on meanwhile).
using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
namespace DevExpress.XtraSplashScreen {
  public class SplashScreenManager : Component {
    static SplashScreenManager lastShown;
    readonly Type formType;
    Form form;
    Control focused;
    public SplashScreenManager() { }
    public SplashScreenManager(Form parentForm, Type splashFormType, bool useFadeIn, bool useFadeOut) { formType = splashFormType; }
    public int ClosingDelay { get; set; }
    public bool IsSplashFormVisible { get { return form != null && !form.IsDisposed; } }
    /// <summary>Shows a new wait form of the type handed in; nothing when there is no type or one is already shown.</summary>
    public void ShowWaitForm() {
      if (formType == null || IsSplashFormVisible) return;
      form = (Form)Activator.CreateInstance(formType);
      form.ShowInTaskbar = false;
      form.TopMost = true;
      form.StartPosition = FormStartPosition.CenterScreen;
      focused = Application.OpenForms.Cast<Control>().Select(Leaf).FirstOrDefault(c => c.Focused);
      form.Show();
      form.Update();
      lastShown = this;
    }
    public void CloseWaitForm() {
      Form f = form;
      Control c = focused;
      form = null;
      focused = null;
      if (f != null && !f.IsDisposed) OnFormThread(f, () => {
        bool tookFocus = f.ContainsFocus;
        f.Close();
        if (tookFocus && c != null && !c.IsDisposed && !c.InvokeRequired && c.CanFocus) c.Focus();
      });
    }
    /// <summary>Passes the text to the wait form's SetDescription(string), where it has one.</summary>
    public void SetWaitFormDescription(string description) {
      Form f = form;
      var setDescription = f == null ? null : f.GetType().GetMethod("SetDescription", new[] { typeof(string) });
      if (setDescription != null) OnFormThread(f, () => { setDescription.Invoke(f, new object[] { description }); f.Update(); });
    }
    /// <summary>Closes the wait form last shown by any manager.</summary>
    public static void CloseForm(bool throwExceptionIfAlreadyClosed) {
      if (lastShown != null && lastShown.IsSplashFormVisible) lastShown.CloseWaitForm();
      else if (throwExceptionIfAlreadyClosed) throw new InvalidOperationException("The splash form is already closed.");
    }
    static Control Leaf(Control c) { while (c is ContainerControl cc && cc.ActiveControl != null) c = cc.ActiveControl; return c; }
    static void OnFormThread(Form f, Action action) { if (f.InvokeRequired) f.Invoke(action); else action(); }
    protected override void Dispose(bool disposing) { if (disposing) CloseWaitForm(); base.Dispose(disposing); }
  }
}
