// Stand-in for DevExpress.Utils / LookAndFeel / Skins, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
namespace DevExpress.Utils {
  public class AppearanceOptions { public bool UseFont { get; set; } public bool UseBackColor { get; set; } public bool UseBorderColor { get; set; } }
  public enum HorzAlignment { Near}
  public class AppearanceObject {
    public static Font DefaultFont { get; set; }
    public Font Font { get; set; } public Color BackColor { get; set; } public Color BorderColor { get; set; } public Color BackColor2 { get; set; }
    public Font GetFont() { return null; } public void DrawBackground(DevExpress.Utils.Drawing.GraphicsCache cache, Rectangle bounds) { } public void DrawString(DevExpress.Utils.Drawing.GraphicsCache cache, string text, Rectangle bounds) { }
    public Image Image { get; set; }
    public System.Drawing.Drawing2D.LinearGradientMode GradientMode { get; set; }
    public FontStyle FontStyleDelta { get; set; } public int FontSizeDelta { get; set; }
    public AppearanceOptions Options { get; }   }
  public class SerializableAppearanceObject : AppearanceObject { }
  public enum DefaultBoolean { True, False }
  public enum VertAlignment { }
  public enum ToolTipAnchor { }
  public class SuperToolTip { }
  public class KeyShortcut { public KeyShortcut(Keys key) { } }
}
namespace DevExpress.Utils.Svg { public class SvgImage { } }
namespace DevExpress.LookAndFeel {
  public class UserLookAndFeel { public static UserLookAndFeel Default { get; } public string SkinName { get; set; } }
}
namespace DevExpress.Skins {
  public class SkinManager { public static void EnableFormSkins() { } public static SkinManager Default { get; } public SkinContainerCollection Skins { get; } }
  public class SkinContainer { public string SkinName { get; } }
  public class SkinContainerCollection : System.Collections.CollectionBase { public SkinContainer this[int i] { get { return null; } } }
}
namespace DevExpress.UserSkins { public class BonusSkins { public static void Register() { } } }
