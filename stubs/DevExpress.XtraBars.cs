// Stand-in for DevExpress.XtraBars (BarManager, bars, bar items, shortcuts, layout XML) and DevExpress.Utils.Menu, which are not to be had here:
// the types and members the code calls, as plain controls on System.Windows.Forms. The main menu is a MenuStrip, the other bars
// are ToolStrips in one row along the top, the status bar is a StatusStrip. Docking and tabbed documents: DevExpress.Docking.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Linq;
using DevExpress.Utils;
namespace DevExpress.XtraBars {
  public class BarManager : Component, ISupportInitialize, IMessageFilter {
    bool initializing, filtering; Control form; FlowLayoutPanel toolRow;
    public BarManager() { Bars = new Bars(this); Items = new BarItems(this); }
    public BarManager(IContainer container) : this() { container?.Add(this); }
    public void BeginInit() { initializing = true; } public void EndInit() { initializing = false; Build(); }
    /// <summary>
    /// These are stored only in this stub, so bars cannot be customized, moved or listed in a
    /// toolbars popup, whereas DevExpress allows these at run time when they are true.
    /// </summary>
    public bool AllowCustomization { get; set; } public bool AllowQuickCustomization { get; set; } public bool AllowShowToolbarsPopup { get; set; } public bool AllowMoveBarOnToolbar { get; set; }
    public Bars Bars { get; }
    public BarAndDockingController Controller { get; set; }
    public BarManagerDockControls DockControls { get; } = new BarManagerDockControls();
    public DevExpress.XtraBars.Docking.DockManager DockManager { get; set; }
    public Control Form { get { return form; } set { form = value; Build(); } }
    /// <summary>
    /// In this stub only an ImageList gives links their images (see BarItemLink.Sync), whereas
    /// DevExpress also accepts an ImageCollection here.
    /// </summary>
    public object Images { get; set; }
    public BarItems Items { get; }
    public Bar MainMenu { get; set; } public Bar StatusBar { get; set; }
    public int MaxItemId { get; set; }
    public event ShortcutItemClickEventHandler ShortcutItemClick;

    // The strips are made once the form is known and the designer code is done, in whatever order it set things.
    internal void Build() {
      if (initializing || form == null) return;
      if (!filtering) { filtering = true; Application.AddMessageFilter(this); form.Disposed += (s, e) => Application.RemoveMessageFilter(this); }
      var bars = Bars.Cast<Bar>().ToList();
      foreach (var bar in bars.Where(b => b.Strip == null)) {
        bar.Strip = bar == MainMenu ? new MenuStrip() : bar == StatusBar ? new StatusStrip() : new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None };
        bar.Strip.Visible = bar.Visible; bar.Links.Rebuild();
      }
      var tools = bars.Where(b => b != MainMenu && b != StatusBar).OrderBy(b => b.DockRow).ThenBy(b => b.DockCol).ToList();
      if (tools.Count > 0) {
        if (toolRow == null) { toolRow = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink }; form.Controls.Add(toolRow); }
        for (int i = 0; i < tools.Count; i++) { toolRow.Controls.Add(tools[i].Strip); toolRow.Controls.SetChildIndex(tools[i].Strip, i); }
        toolRow.SendToBack();
      }
      // Sent to the back in turn, so they dock first: the menu above the toolbars, the status bar below everything.
      foreach (var bar in new[] { MainMenu, StatusBar }) if (bar?.Strip != null) { form.Controls.Add(bar.Strip); bar.Strip.SendToBack(); }
      if (form is Form f && MainMenu?.Strip is MenuStrip m) f.MainMenuStrip = m;
    }

    // Shortcuts of all the manager's items work in its window, whether or not a link shows the item.
    bool IMessageFilter.PreFilterMessage(ref Message m) {
      if ((m.Msg != 0x100 && m.Msg != 0x104) || form == null || form.IsDisposed) return false;
      Control target = Control.FromChildHandle(m.HWnd), top = form;
      while (target?.Parent != null) target = target.Parent;
      while (top.Parent != null) top = top.Parent;
      if (target != top) return false;
      Keys key = ((Keys)(int)m.WParam.ToInt64() & Keys.KeyCode) | Control.ModifierKeys;
      var item = Items.Cast<BarItem>().FirstOrDefault(i => i.ItemShortcut != null && i.ItemShortcut.Key == key && i.Enabled && i.Visibility != BarItemVisibility.Never);
      if (item == null) return false;
      var e = new ShortcutItemClickEventArgs(item, item.ItemShortcut);
      ShortcutItemClick?.Invoke(this, e);
      if (e.Cancel) return false;
      item.PerformClick(null);
      return true;
    }

    // Layout file: which bars show, and the dock panels (caption, side, visibility, size). Bars and panels are matched by position.
    public void SaveLayoutToXml(string xmlFile) {
      // Only each bar's name and visibility are written here, plus the DockManager's panels,
      // whereas DevExpress also saves each bar's position and item links.
      var x = new XElement("Layout", Bars.Cast<Bar>().Select(b => new XElement("Bar", new XAttribute("Name", b.BarName ?? ""), new XAttribute("Visible", b.Visible))));
      if (DockManager != null) x.Add(DockManager.SaveLayout());
      using (var f = System.IO.File.Create(xmlFile)) x.Save(f);
    }
    public void RestoreFromXml(string xmlFile) {
      XElement x; using (var f = System.IO.File.OpenRead(xmlFile)) x = XElement.Load(f);
      var bars = Bars.Cast<Bar>().ToList();
      int i = 0;
      foreach (var e in x.Elements("Bar")) { if (i < bars.Count) bars[i].Visible = (bool)e.Attribute("Visible"); i++; }
      DockManager?.RestoreLayout(x.Elements("Panel"));
    }
  }
  public class Bars : System.Collections.CollectionBase {
    readonly BarManager manager; internal Bars(BarManager m) { manager = m; }
    public void AddRange(Bar[] bars) { foreach (var b in bars) InnerList.Add(b); manager.Build(); }
  }
  public class BarItems : System.Collections.CollectionBase {
    readonly BarManager manager; internal BarItems(BarManager m) { manager = m; }
    public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
    internal void Add(BarItem item) { item.Manager = manager; InnerList.Add(item); item.Sync(); }
  }
  public class BarManagerDockControls : System.Collections.CollectionBase { public int Add(BarDockControl c) { return InnerList.Add(c); } }
  public class BarOptions { public bool AllowQuickCustomization { get; set; } public bool DisableClose { get; set; } public bool DisableCustomization { get; set; } public bool DrawDragBorder { get; set; } public bool UseWholeRow { get; set; } public bool MultiLine { get; set; } }
  public class Bar {
    bool visible = true; internal ToolStrip Strip; internal readonly BarItemLinkCollection Links;
    public Bar() { Links = new BarItemLinkCollection(() => Strip); LinksPersistInfo = new LinksInfo(Links); }
    /// <summary>
    /// DockStyle, CanDockStyle, FloatLocation, HideWhenMerging and OptionsBar are stored only in
    /// this stub. DevExpress docks a bar at the side DockStyle names or floats it at FloatLocation.
    /// </summary>
    public string BarName { get; set; }     public BarCanDockStyle CanDockStyle { get; set; } public int DockCol { get; set; } public int DockRow { get; set; } public BarDockStyle DockStyle { get; set; }
    public Point FloatLocation { get; set; } public DefaultBoolean HideWhenMerging { get; set; }
    public LinksInfo LinksPersistInfo { get; } public BarOptions OptionsBar { get; } = new BarOptions();
    public bool Visible { get { return visible; } set { visible = value; if (Strip != null) Strip.Visible = value; } }
  }
  public class LinksInfo : System.Collections.CollectionBase {
    readonly BarItemLinkCollection links; internal LinksInfo(BarItemLinkCollection l) { links = l; }
    public void AddRange(LinkPersistInfo[] items) { foreach (var i in items) { InnerList.Add(i); links.Add(i); } }
  }
  /// <summary>
  /// In this stub ImageUri is stored and no image is loaded from it, whereas DevExpress loads the
  /// image the URI names.
  /// </summary>
  public class BarItemImageOptions { public int ImageIndex { get; set; } = -1; public ImageUri ImageUri { get; } = new ImageUri(); }
  public class ImageUri { public string Uri { get; set; } }
  public class BarItem : Component {
    string caption; bool enabled = true; BarItemVisibility visibility;
    internal BarManager Manager; internal readonly List<BarItemLink> Links = new List<BarItemLink>();
    public string Caption { get { return caption; } set { caption = value; Sync(); } }
    public bool Enabled { get { return enabled; } set { enabled = value; Sync(); } }
    public int Id { get; set; } public string Name { get; set; }
    public int ImageIndex { get { return ImageOptions.ImageIndex; } set { ImageOptions.ImageIndex = value; } } public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();
    public BarShortcut ItemShortcut { get; set; } public BarItemPaintStyle PaintStyle { get; set; }
    public BarItemVisibility Visibility { get { return visibility; } set { visibility = value; Sync(); } }
    public event ItemClickEventHandler ItemClick;
    internal void Sync() { foreach (var l in Links) l.Sync(); }
    internal virtual ToolStripItem CreateUi(BarItemLink link, bool inMenu) {
      ToolStripItem t = inMenu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
      t.Click += (s, e) => PerformClick(link);
      return t;
    }
    internal virtual void PerformClick(BarItemLink link) { if (enabled) ItemClick?.Invoke(this, new ItemClickEventArgs(this, link)); }
  }
  public class BarButtonItem : BarItem { public BarButtonItem() { } public BarButtonItem(BarManager manager, string caption) { Caption = caption; manager?.Items.Add(this); } }
  public class BarCheckItem : BarItem {
    bool isChecked;
    public bool Checked { get { return isChecked; } set { if (isChecked == value) return; isChecked = value; Sync(); CheckedChanged?.Invoke(this, new ItemClickEventArgs(this, null)); } }
    public bool BindableChecked { get { return Checked; } set { Checked = value; } }
    public event ItemClickEventHandler CheckedChanged;
    internal override void PerformClick(BarItemLink link) { if (!Enabled) return; Checked = !Checked; base.PerformClick(link); }
  }
  public class BarSubItem : BarItem {
    internal readonly ToolStripDropDownMenu Menu = new ToolStripDropDownMenu();
    public BarSubItem() { ItemLinks = new BarItemLinkCollection(() => Menu); LinksPersistInfo = new LinksInfo(ItemLinks); }
    public BarItemLinkCollection ItemLinks { get; } public LinksInfo LinksPersistInfo { get; }
    public event EventHandler Popup;
    internal override ToolStripItem CreateUi(BarItemLink link, bool inMenu) {
      var t = inMenu ? new ToolStripMenuItem() : (ToolStripDropDownItem)new ToolStripDropDownButton();
      t.DropDown = Menu; t.DropDownOpening += (s, e) => Popup?.Invoke(this, EventArgs.Empty);
      return t;
    }
    internal override void PerformClick(BarItemLink link) { }
  }
  // Lists the bar manager's dock panels, a check at those shown; choosing one shows it.
  public class BarDockingMenuItem : BarSubItem {
    internal override ToolStripItem CreateUi(BarItemLink link, bool inMenu) {
      var t = base.CreateUi(link, inMenu);
      // Filled when the pointer reaches the item, before a click opens it (an empty item does not open).
      t.MouseEnter += (s, e) => {
        Menu.Items.Clear();
        foreach (var p in Manager?.DockManager?.Panels ?? Enumerable.Empty<DevExpress.XtraBars.Docking.DockPanel>()) {
          var panel = p;
          Menu.Items.Add(new ToolStripMenuItem(p.Text, null, (s2, e2) => panel.Show()) { Checked = p.Visibility != DevExpress.XtraBars.Docking.DockVisibility.Hidden });
        }
      };
      return t;
    }
  }
  public class BarItemLink {
    bool beginGroup; readonly BarItemLinkCollection owner;
    internal ToolStripItem Ui; internal ToolStripSeparator Separator; internal bool Shown = true; internal string Caption; internal BarItemPaintStyle? PaintStyle;
    internal BarItemLink(BarItem item, BarItemLinkCollection owner) { Item = item; this.owner = owner; }
    public BarItem Item { get; }
    public bool BeginGroup { get { return beginGroup; } set { beginGroup = value; owner.Rebuild(); } }
    internal void SetBeginGroup(bool value) { beginGroup = value; }
    internal void Sync() {
      if (Ui == null) return;
      bool on = Shown && Item.Visibility != BarItemVisibility.Never;
      Ui.Available = on; if (Separator != null) Separator.Available = on;
      Ui.Text = Caption ?? Item.Caption; Ui.Enabled = Item.Enabled;
      bool check = (Item as BarCheckItem)?.Checked ?? false;
      if (Ui is ToolStripMenuItem mi) mi.Checked = check; else if (Ui is ToolStripButton b) b.Checked = check;
      var images = Item.Manager?.Images as ImageList; int index = Item.ImageIndex;
      Ui.Image = images != null && index >= 0 && index < images.Images.Count ? images.Images[index] : null;
      if (!(Ui is ToolStripMenuItem)) Ui.DisplayStyle = Ui.Image == null ? ToolStripItemDisplayStyle.Text : (PaintStyle ?? Item.PaintStyle) == BarItemPaintStyle.CaptionGlyph ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
      if (Ui is ToolStripMenuItem m && Item.ItemShortcut != null) m.ShortcutKeyDisplayString = new KeysConverter().ConvertToString(Item.ItemShortcut.Key);
    }
  }
  public class BarItemLinkCollection : System.Collections.ReadOnlyCollectionBase {
    readonly Func<ToolStrip> strip;
    internal BarItemLinkCollection(Func<ToolStrip> strip) { this.strip = strip; }
    public BarItemLink Add(BarItem item) { return Insert(Count, item); }
    public BarItemLink Insert(int index, BarItem item) { var l = new BarItemLink(item, this); InnerList.Insert(index, l); item.Links.Add(l); Rebuild(); return l; }
    public void RemoveAt(int index) { var l = (BarItemLink)InnerList[index]; InnerList.RemoveAt(index); l.Item.Links.Remove(l); Rebuild(); }
    internal void Add(LinkPersistInfo info) {
      var l = new BarItemLink(info.Item, this) { Shown = info.Visible, Caption = info.Caption, PaintStyle = info.PaintStyle };
      l.SetBeginGroup(info.BeginGroup); InnerList.Add(l); info.Item.Links.Add(l); Rebuild();
    }
    // The strip's items are laid out anew from the links: a separator before each link that begins a group.
    internal void Rebuild() {
      var s = strip(); if (s == null) return;
      bool inMenu = s is MenuStrip || s is ToolStripDropDown;
      s.Items.Clear();
      foreach (BarItemLink l in InnerList) {
        if (l.Ui == null) l.Ui = l.Item.CreateUi(l, inMenu);
        if (l.BeginGroup) s.Items.Add(l.Separator ?? (l.Separator = new ToolStripSeparator()));
        s.Items.Add(l.Ui); l.Sync();
      }
    }
  }
  public class BarDockControl : Control { public BarManager Manager { get; set; } }
  public class BarAndDockingController : Component, ISupportInitialize {
    public BarAndDockingController() { } public BarAndDockingController(IContainer c) { c?.Add(this); }
    public void BeginInit() { } public void EndInit() { }
    /// <summary>
    /// PaintStyleName and both property sets are stored only in this stub, whereas DevExpress
    /// applies them to the look of the bars and dock panels the controller serves.
    /// </summary>
    public string PaintStyleName { get; set; } public BarManagerProperties PropertiesBar { get; } = new BarManagerProperties(); public DockingProperties PropertiesDocking { get; } = new DockingProperties();
  }
  public class BarManagerProperties { public bool AllowLinkLighting { get; set; } }
  public class DockingProperties { public DevExpress.XtraBars.Docking2010.Views.DockingViewStyle ViewStyle { get; set; } }
  public class LinkPersistInfo {
    internal BarItem Item; internal bool BeginGroup, Visible = true; internal string Caption; internal BarItemPaintStyle? PaintStyle;
    public LinkPersistInfo(BarItem item) { Item = item; }
    public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
    public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, BarItemPaintStyle paintStyle) { Item = item; PaintStyle = paintStyle; }
    public LinkPersistInfo(BarLinkUserDefines userDefine, bool beginGroup, BarItem item, bool mostRecentlyUsed) { Item = item; BeginGroup = beginGroup; }
    /// <summary>
    /// In this stub userVisible and width are ignored, as are glyph in the overload below and
    /// mostRecentlyUsed above. DevExpress sets the link's width and image from them when userDefine
    /// asks for it.
    /// </summary>
    public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool userVisible, int width) {
      Item = item; BeginGroup = beginGroup; Visible = visible; if (userDefine == BarLinkUserDefines.Caption) Caption = caption; }
    public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool userVisible, int width, Image glyph, BarItemPaintStyle paintStyle)
      : this(userDefine, item, caption, beginGroup, visible, userVisible, width) { if (userDefine == BarLinkUserDefines.PaintStyle) PaintStyle = paintStyle; }
  }
  public class BarShortcut { public BarShortcut(Keys key) { Key = key; } public Keys Key { get; } }
  public enum BarLinkUserDefines { None, Caption, PaintStyle }
  public enum BarItemPaintStyle { Standard, CaptionInMenu, CaptionGlyph }
  public enum BarItemVisibility { Always, Never}
  public enum BarDockStyle { Top, Bottom}
  [Flags] public enum BarCanDockStyle { Top = 4, Bottom = 16}
  public class ItemClickEventArgs : EventArgs { public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; } public BarItem Item { get; } public BarItemLink Link { get; } }
  public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
  public class ShortcutItemClickEventArgs : CancelEventArgs { public ShortcutItemClickEventArgs(BarItem item, BarShortcut shortcut) { Item = item; Shortcut = shortcut; } public BarItem Item { get; } public BarShortcut Shortcut { get; } }
  public delegate void ShortcutItemClickEventHandler(object sender, ShortcutItemClickEventArgs e);
}
namespace DevExpress.Utils.Menu {
  public class DXMenuItem { public DXMenuItem() { } internal DXMenuItem(string caption, Action click) { Caption = caption; Click = click; } public string Caption { get; set; } internal Action Click; }
  public class DXMenuItemCollection : System.Collections.CollectionBase { public DXMenuItem this[int i] { get { return (DXMenuItem)InnerList[i]; } } internal void Add(DXMenuItem item) { InnerList.Add(item); } }
  public class DXPopupMenu : DXMenuItem {
    public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();
    internal void Show(Control control, Point at) {
      var menu = new ContextMenuStrip();
      foreach (DXMenuItem i in Items) { var item = i; menu.Items.Add(item.Caption, null, (s, e) => item.Click?.Invoke()); }
      menu.Show(control, at);
    }
  }
}
namespace DevExpress.XtraRichEdit { }
namespace DevExpress.XtraPrinting { }
namespace DevExpress.Office { }
namespace DevExpress.Office.Utils { }
namespace DevExpress.Docs { }
namespace DevExpress.Data.Filtering { }
namespace DevExpress.Data.Extensions { }
namespace DevExpress.Data.Access { }
