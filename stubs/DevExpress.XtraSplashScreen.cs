// Stand-in for DevExpress.XtraSplashScreen, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils;
namespace DevExpress.XtraSplashScreen {
  public class SplashScreenManager : Component {
    public SplashScreenManager() { }
    public SplashScreenManager(Form parentForm, Type splashFormType, bool useFadeIn, bool useFadeOut) { }
    public int ClosingDelay { get; set; }
    public bool IsSplashFormVisible { get; }
    public void ShowWaitForm() { } public void CloseWaitForm() { } public void SetWaitFormDescription(string description) { } public static void CloseForm(bool throwExceptionIfAlreadyClosed) { }
  }
}
