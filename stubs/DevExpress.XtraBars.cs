// Stand-in for DevExpress.XtraBars*, Docking, Docking2010, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils;
namespace DevExpress.XtraBars {
  public class BarManager : Component, ISupportInitialize {
    public BarManager() { } public BarManager(IContainer container) { }
    public void BeginInit() { } public void EndInit() { }
    public bool AllowCustomization { get; set; } public bool AllowQuickCustomization { get; set; } public bool AllowShowToolbarsPopup { get; set; } public bool AllowMoveBarOnToolbar { get; set; }
    public Bars Bars { get; }
    public BarAndDockingController Controller { get; set; }
    public BarManagerDockControls DockControls { get; }
    public DevExpress.XtraBars.Docking.DockManager DockManager { get; set; }
    public Control Form { get; set; }
    public object Images { get; set; }
    public BarItems Items { get; }
    public Bar MainMenu { get; set; } public Bar StatusBar { get; set; }
    public int MaxItemId { get; set; }
    public void RestoreFromXml(string xmlFile) { } public void SaveLayoutToXml(string xmlFile) { }
    public event ShortcutItemClickEventHandler ShortcutItemClick;
  }
  public class Bars : System.Collections.CollectionBase { public void AddRange(Bar[] bars) { } }
  public class BarItems : System.Collections.CollectionBase { public void AddRange(BarItem[] items) { } }
  public class BarManagerDockControls : System.Collections.CollectionBase { public int Add(BarDockControl c) { return 0; } }
  public class BarOptions { public bool AllowQuickCustomization { get; set; } public bool DisableClose { get; set; } public bool DisableCustomization { get; set; } public bool DrawDragBorder { get; set; } public bool UseWholeRow { get; set; } public bool MultiLine { get; set; } }
  public class Bar {
    public string BarName { get; set; }     public BarCanDockStyle CanDockStyle { get; set; } public int DockCol { get; set; } public int DockRow { get; set; } public BarDockStyle DockStyle { get; set; }
    public Point FloatLocation { get; set; } public DefaultBoolean HideWhenMerging { get; set; }
    public LinksInfo LinksPersistInfo { get; } public BarOptions OptionsBar { get; } public bool Visible { get; set; }
  }
  public class LinksInfo : System.Collections.CollectionBase { public void AddRange(LinkPersistInfo[] items) { } }
  public class BarItemImageOptions { public int ImageIndex { get; set; } public ImageUri ImageUri { get; } }
  public class ImageUri { public string Uri { get; set; } }
  public class BarItem : Component {
    public string Caption { get; set; } public bool Enabled { get; set; } public int Id { get; set; } public string Name { get; set; }
    public int ImageIndex { get; set; } public BarItemImageOptions ImageOptions { get; }
    public BarShortcut ItemShortcut { get; set; } public BarItemVisibility Visibility { get; set; } public BarItemPaintStyle PaintStyle { get; set; }
    public event ItemClickEventHandler ItemClick;
  }
  public class BarButtonItem : BarItem { public BarButtonItem() { } public BarButtonItem(BarManager manager, string caption) { } }
  public class BarCheckItem : BarItem { public bool Checked { get; set; } public bool BindableChecked { get; set; } public event ItemClickEventHandler CheckedChanged; }
  public class BarSubItem : BarItem { public BarItemLinkCollection ItemLinks { get; } public LinksInfo LinksPersistInfo { get; } public event EventHandler Popup; }
  public class BarDockingMenuItem : BarSubItem { }
  public class BarItemLink { public BarItem Item { get; } public bool BeginGroup { get; set; } }
  public class BarItemLinkCollection : System.Collections.ReadOnlyCollectionBase { public BarItemLink Add(BarItem item) { return null; } public BarItemLink Insert(int index, BarItem item) { return null; } public void RemoveAt(int index) { } }
  public class BarDockControl : Control { public BarManager Manager { get; set; } }
  public class BarAndDockingController : Component, ISupportInitialize {
    public BarAndDockingController() { } public BarAndDockingController(IContainer c) { }
    public void BeginInit() { } public void EndInit() { }
    public string PaintStyleName { get; set; } public BarManagerProperties PropertiesBar { get; } public DockingProperties PropertiesDocking { get; }
  }
  public class BarManagerProperties { public bool AllowLinkLighting { get; set; } }
  public class DockingProperties { public DevExpress.XtraBars.Docking2010.Views.DockingViewStyle ViewStyle { get; set; } }
  public class LinkPersistInfo {
    public LinkPersistInfo(BarItem item) { }
    public LinkPersistInfo(BarItem item, bool beginGroup) { }
    public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, BarItemPaintStyle paintStyle) { }
    public LinkPersistInfo(BarLinkUserDefines userDefine, bool beginGroup, BarItem item, bool visible) { }
    public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool userVisible, int width) { }
    public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool userVisible, int width, Image glyph, BarItemPaintStyle paintStyle) { }
  }
  public class BarShortcut { public BarShortcut(Keys key) { } public Keys Key { get; } }
  public enum BarLinkUserDefines { None, Caption, PaintStyle }
  public enum BarItemPaintStyle { Standard, CaptionInMenu, CaptionGlyph }
  public enum BarItemVisibility { Always, Never}
  public enum BarDockStyle { Top, Bottom}
  [Flags] public enum BarCanDockStyle { Top = 4, Bottom = 16}
  public class ItemClickEventArgs : EventArgs { public BarItem Item { get; } }
  public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
  public class ShortcutItemClickEventArgs : CancelEventArgs { public BarShortcut Shortcut { get; } }
  public delegate void ShortcutItemClickEventHandler(object sender, ShortcutItemClickEventArgs e);
}
namespace DevExpress.Utils.Menu { public class DXMenuItem { public string Caption { get; set; } } public class DXMenuItemCollection : System.Collections.CollectionBase { public DXMenuItem this[int i] { get { return null; } } } public class DXPopupMenu : DXMenuItem { public DXMenuItemCollection Items { get; } } }
namespace DevExpress.XtraBars.Docking {
  public class DockManager : Component, ISupportInitialize {
    public DockManager() { } public DockManager(IContainer c) { }
    public void BeginInit() { } public void EndInit() { }
    public DockPanel AddPanel(DockingStyle dock) { return null; }
    public void BeginUpdate() { } public void EndUpdate() { } public void Clear() { }
    public BarAndDockingController Controller { get; set; }
    public ContainerControl Form { get; set; }
    public object MenuManager { get; set; }
    public System.Collections.Specialized.StringCollection TopZIndexControls { get; }
    public DockPanelCollection Panels { get; }
    public event DockPanelEventHandler ClosedPanel;
    public event PopupMenuShowingEventHandler PopupMenuShowing;
  }
  public class DockPanelCollection : System.Collections.ReadOnlyCollectionBase, IEnumerable<DockPanel> { public new IEnumerator<DockPanel> GetEnumerator() { return null; } }
  public class DockPanelOptions { public bool AllowDockTop { get; set; } public bool AllowDockAsTabbedDocument { get; set; } public bool ShowCloseButton { get; set; } public bool AllowFloating { get; set; } public bool FloatOnDblClick { get; set; } }
  public enum DockVisibility { Hidden, AutoHide }
  public class DockPanel : Control {
    public new DockingStyle Dock { get; set; }
    public bool DockedAsTabbedDocument { get; set; } public DockPanelOptions Options { get; } public void DockAsTab(DockPanel panel) { } public DockVisibility Visibility { get; set; }
    public void Close() { }
  }
  public enum DockingStyle { Float, Bottom, Left, Right}
  public class DockPanelEventArgs : EventArgs { public DockPanel Panel { get; } }
  public delegate void DockPanelEventHandler(object sender, DockPanelEventArgs e);
  public class PopupMenuShowingEventArgs : CancelEventArgs { public DevExpress.Utils.Menu.DXPopupMenu Menu { get; } }
  public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);
}
namespace DevExpress.XtraBars.Docking2010 {
  public class DocumentManager : Component, ISupportInitialize {
    public DocumentManager() { } public DocumentManager(IContainer c) { }
    public void BeginInit() { } public void EndInit() { }
    public BarAndDockingController BarAndDockingController { get; set; } public ContainerControl ContainerControl { get; set; } public object MenuManager { get; set; }
    public DevExpress.XtraBars.Docking2010.Views.BaseView View { get; set; }
    public ViewCollection ViewCollection { get; }
  }
  public class ViewCollection : System.Collections.CollectionBase { public void AddRange(DevExpress.XtraBars.Docking2010.Views.BaseView[] views) { } }
}
namespace DevExpress.XtraBars.Docking2010.Base { }
namespace DevExpress.XtraBars.Docking2010.Views {
  public class BaseView : Component, ISupportInitialize { public void BeginInit() { } public void EndInit() { } }
  public class BaseDocument : Component { public string Caption { get; set; } public Control Control { get; } public bool IsVisible { get; } }
  public enum DockingViewStyle { Light }
  public class DocumentEventArgs : EventArgs { public BaseDocument Document { get; } }
  public delegate void DocumentEventHandler(object sender, DocumentEventArgs e);
  public class DocumentCancelEventArgs : DocumentEventArgs { public bool Cancel { get; set; } }
  public delegate void DocumentCancelEventHandler(object sender, DocumentCancelEventArgs e);
  public class PopupMenuShowingEventArgs : CancelEventArgs { public DevExpress.Utils.Menu.DXPopupMenu Menu { get; } }
  public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);
}
namespace DevExpress.XtraBars.Docking2010.Views.Tabbed {
  using DevExpress.XtraBars.Docking2010.Views;
  public class TabbedView : BaseView {
    public TabbedView() { } public TabbedView(IContainer c) { }
    public void BeginUpdate() { } public void EndUpdate() { }
    public BaseDocument AddDocument(Control control) { return null; }
    public void ActivateDocument(Control control) { }
    public BaseDocument ActiveDocument { get; }
    public ITabbedViewController Controller { get; }
    public DocumentGroupCollection DocumentGroups { get; }
    public IDocumentProperties DocumentProperties { get; }
    public DocumentCollection Documents { get; }
    public event DocumentEventHandler DocumentActivated;
    public event DocumentCancelEventHandler DocumentClosing;
    public event PopupMenuShowingEventHandler PopupMenuShowing;
  }
  public interface IDocumentProperties { bool AllowPin { get; set; } bool AllowFloat { get; set; } bool AllowDock { get; set; } }
  public interface ITabbedViewController { bool Activate(BaseDocument document); bool Float(BaseDocument document); bool Dock(BaseDocument document); bool DockAll(); bool CloseAll(); bool CreateNewDocumentGroup(Document document, Orientation orientation, int index); bool Close(BaseDocument document); }
  public class Document : BaseDocument { }
  public class DocumentGroup { }
  public class DocumentGroupCollection : System.Collections.CollectionBase { public int Add(DocumentGroup g) { return 0; } }
  public class DocumentCollection : System.Collections.Generic.List<BaseDocument> { }
}
namespace DevExpress.XtraRichEdit { }
namespace DevExpress.XtraPrinting { }
namespace DevExpress.Office { }
namespace DevExpress.Office.Utils { }
namespace DevExpress.Docs { }
namespace DevExpress.Data.Filtering { }
namespace DevExpress.Data.Extensions { }
namespace DevExpress.Data.Access { }
