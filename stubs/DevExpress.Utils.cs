// Stand-in for DevExpress.Utils / LookAndFeel / Skins / UserSkins, which is not to be had here: the types and members the code calls,
// on System.Windows.Forms. Appearance settings are kept and used where a stand-in draws; skins only give names for the skin menu.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils.Drawing;
namespace DevExpress.Utils {
  public class AppearanceOptions { public bool UseFont { get; set; } public bool UseBackColor { get; set; } public bool UseBorderColor { get; set; } }
  public enum HorzAlignment { Near }
  public class AppearanceObject {
    public static Font DefaultFont { get; set; }
    public Font Font { get; set; } public Color BackColor { get; set; } public Color BorderColor { get; set; } public Color BackColor2 { get; set; }
    public Image Image { get; set; }
    public System.Drawing.Drawing2D.LinearGradientMode GradientMode { get; set; }
    public FontStyle FontStyleDelta { get; set; } public int FontSizeDelta { get; set; }
    public AppearanceOptions Options { get; } = new AppearanceOptions();
    public Font GetFont() { return Font ?? DefaultFont ?? Control.DefaultFont; }
    /// <summary>
    /// Fills with BackColor alone and ignores BackColor2 and GradientMode, where DevExpress paints
    /// a gradient between the two colors.
    /// </summary>
    public void DrawBackground(GraphicsCache cache, Rectangle bounds) {
      if (!BackColor.IsEmpty) using (var b = new SolidBrush(BackColor)) GraphicsOf(cache).FillRectangle(b, bounds);
    }
    public void DrawString(GraphicsCache cache, string text, Rectangle bounds) {
      TextRenderer.DrawText(GraphicsOf(cache), text, GetFont(), bounds, SystemColors.ControlText,
        TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
    }
    // GraphicsCache belongs to the TreeList stand-in, which hands it to custom-draw handlers; its Graphics is what is drawn on.
    static Graphics GraphicsOf(GraphicsCache cache) { return cache.Graphics; }
  }
  public class SerializableAppearanceObject : AppearanceObject { }
  public enum DefaultBoolean { True, False }
  public enum VertAlignment { }
  public enum ToolTipAnchor { }
  public class SuperToolTip { }
  public class KeyShortcut { public KeyShortcut(Keys key) { Key = key; } public Keys Key { get; } }
}
namespace DevExpress.Utils.Svg { public class SvgImage { } }
namespace DevExpress.LookAndFeel {
  /// <summary>
  /// SkinName is only stored here, so nothing repaints; in DevExpress, setting it reskins the
  /// skinned controls.
  /// </summary>
  public class UserLookAndFeel { public static UserLookAndFeel Default { get; } = new UserLookAndFeel(); public string SkinName { get; set; } }
}
namespace DevExpress.Skins {
  public class SkinManager {
    public static SkinManager Default { get; } = new SkinManager();
    public SkinContainerCollection Skins { get; } = new SkinContainerCollection("DevExpress Style", "Office 2010 Blue", "Office 2010 Black", "Office 2010 Silver", "Office 2013", "Visual Studio 2013 Light");
    /// <summary>
    /// Empty here; DevExpress turns on skin-drawn form borders.
    /// </summary>
    public static void EnableFormSkins() { }
  }
  public class SkinContainer { public SkinContainer(string name) { SkinName = name; } public string SkinName { get; } }
  public class SkinContainerCollection : System.Collections.CollectionBase {
    public SkinContainerCollection(params string[] names) { foreach (string n in names) Add(n); }
    internal void Add(string name) { foreach (SkinContainer s in InnerList) if (s.SkinName == name) return; InnerList.Add(new SkinContainer(name)); }
    public SkinContainer this[int i] { get { return (SkinContainer)InnerList[i]; } }
  }
}
namespace DevExpress.UserSkins {
  public class BonusSkins {
    public static void Register() { foreach (string n in new[] { "Caramel", "Coffee", "Lilian", "Money Twins", "Springtime", "Summer 2008" }) DevExpress.Skins.SkinManager.Default.Skins.Add(n); }
  }
}
