// Stand-in for Infralution.Localization, FolderSelect, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
namespace Infralution.Localization {
  public class CultureManager : Component {
    public CultureManager() { } public CultureManager(IContainer container) { }
    public static CultureInfo ApplicationUICulture { get; set; }
    public Control ManagedControl { get; set; }
    public delegate void CultureChangedHandler(CultureInfo newCulture);
    public event CultureChangedHandler UICultureChanged;
  }
}
namespace FolderSelect {
  public class FolderSelectDialog { public FolderSelectDialog() { } public string FileName { get; set; } public bool ShowDialog() { return false; } }
}
