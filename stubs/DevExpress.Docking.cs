// Stand-in for DevExpress.XtraBars.Docking (DockManager, DockPanel) and Docking2010 (DocumentManager, TabbedView), which are not to be had here:
// the types and members the code calls, as plain controls on System.Windows.Forms. Dock panels sit in a zone with a splitter on
// the left, right or bottom of the form; several shown panels on one side become tabs. Documents fill the rest of the form, with a
// strip of tab buttons above them; tiling lays the shown documents side by side or one above the other.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Linq;
using DevExpress.Utils.Menu;
namespace DevExpress.XtraBars.Docking {
  public class DockManager : Component, ISupportInitialize {
    static readonly DockingStyle[] sides = { DockingStyle.Bottom, DockingStyle.Left, DockingStyle.Right };
    readonly Dictionary<DockingStyle, Panel> zones = new Dictionary<DockingStyle, Panel>();
    readonly Dictionary<DockingStyle, Splitter> splitters = new Dictionary<DockingStyle, Splitter>();
    readonly Dictionary<DockingStyle, TabControl> tabs = new Dictionary<DockingStyle, TabControl>();
    readonly Dictionary<DockingStyle, List<DockPanel>> shown = sides.ToDictionary(s => s, s => new List<DockPanel>());
    readonly Dictionary<DockingStyle, DockPanel> front = new Dictionary<DockingStyle, DockPanel>();
    ContainerControl form; internal int Stamp;
    public DockManager() { } public DockManager(IContainer c) { c?.Add(this); }
    public void BeginInit() { } public void EndInit() { }
    /// <summary>
    /// A panel added with DockingStyle.Float is never shown by this stub, because Relayout places
    /// only Bottom, Left and Right panels; DevExpress shows such a panel in a floating window.
    /// </summary>
    public DockPanel AddPanel(DockingStyle dock) { var p = new DockPanel(this); Panels.Add(p); p.Dock = dock; return p; }
    /// <summary>
    /// Empty here, so each change of a panel's Dock or Visibility lays out the form at once; in
    /// DevExpress, BeginUpdate holds back layout updates until EndUpdate.
    /// </summary>
    public void BeginUpdate() { } public void EndUpdate() { }
    public void Clear() { var all = Panels.ToList(); Panels.Clear(); Relayout(); foreach (var p in all) p.Dispose(); }
    /// <summary>
    /// This stub stores Controller, MenuManager and TopZIndexControls but never reads them; it
    /// draws with system colors and its own menu, while in DevExpress the controller sets the
    /// panels' look.
    /// </summary>
    public BarAndDockingController Controller { get; set; }
    public ContainerControl Form { get { return form; } set { form = value; Relayout(); } }
    public object MenuManager { get; set; }
    public System.Collections.Specialized.StringCollection TopZIndexControls { get; } = new System.Collections.Specialized.StringCollection();
    public DockPanelCollection Panels { get; } = new DockPanelCollection();
    public event DockPanelEventHandler ClosedPanel;
    public event PopupMenuShowingEventHandler PopupMenuShowing;

    internal void OnClosed(DockPanel p) { ClosedPanel?.Invoke(this, new DockPanelEventArgs(p)); }
    internal void ShowMenu(DockPanel p, Point at) {
      var e = new PopupMenuShowingEventArgs(new DXPopupMenu());
      if (p.Options.ShowCloseButton) e.Menu.Items.Add(new DXMenuItem("Close", p.Close));
      PopupMenuShowing?.Invoke(this, e);
      if (!e.Cancel && e.Menu.Items.Count > 0) e.Menu.Show(p, at);
    }
    internal Panel Zone(DockingStyle side) { Panel z; return zones.TryGetValue(side, out z) ? z : null; }

    // Puts each side's shown panels in its zone: one panel fills it, more become tabs, none hides it. Sides whose panels did not
    // change are left alone, so the hosted forms are not moved about needlessly.
    internal void Relayout() {
      if (form == null) return;
      if (zones.Count == 0) {
        foreach (var side in sides) {
          var dock = side == DockingStyle.Bottom ? DockStyle.Bottom : side == DockingStyle.Left ? DockStyle.Left : DockStyle.Right;
          zones[side] = new Panel { Dock = dock, Size = new Size(200, 200), Visible = false };
          splitters[side] = new Splitter { Dock = dock, Visible = false };
          tabs[side] = new TabControl { Dock = DockStyle.Fill, Alignment = TabAlignment.Bottom };
          form.Controls.Add(zones[side]); form.Controls.Add(splitters[side]);
          zones[side].BringToFront(); splitters[side].BringToFront();
        }
        // The zones dock after the bars and before whatever fills the rest of the form.
        foreach (var c in form.Controls.Cast<Control>().Where(c => c.Dock == DockStyle.Fill).ToList()) c.BringToFront();
      }
      var now = sides.ToDictionary(s => s, s => Panels.Where(p => p.Dock == s && p.Visibility != DockVisibility.Hidden).ToList());
      var changed = sides.Where(s => !now[s].SequenceEqual(shown[s])).ToList();
      foreach (var s in changed) {
        foreach (var p in shown[s]) if (p.Parent == zones[s] || p.Parent?.Parent == tabs[s]) p.Parent = null;
        foreach (var page in tabs[s].TabPages.Cast<TabPage>().ToList()) { tabs[s].TabPages.Remove(page); page.Dispose(); }
        tabs[s].Parent = null;
      }
      foreach (var s in changed) {
        shown[s] = now[s];
        if (now[s].Count == 1) now[s][0].Parent = zones[s];
        else if (now[s].Count > 1) {
          foreach (var p in now[s]) { var page = new TabPage(p.Text); p.Parent = page; tabs[s].TabPages.Add(page); }
          tabs[s].Parent = zones[s];
        }
        zones[s].Visible = splitters[s].Visible = now[s].Count > 0;
      }
      // The tab shown is the panel shown last; the user's own choice of tab stays until then.
      foreach (var s in sides.Where(s => now[s].Count > 1)) {
        var last = now[s].OrderBy(p => p.Stamp).Last(); DockPanel was;
        if (changed.Contains(s) || !front.TryGetValue(s, out was) || was != last) tabs[s].SelectedTab = (TabPage)(front[s] = last).Parent;
      }
    }

    internal IEnumerable<XElement> SaveLayout() {
      return Panels.Select(p => new XElement("Panel", new XAttribute("Text", p.Text), new XAttribute("Dock", p.Dock), new XAttribute("Visibility", p.Visibility), new XAttribute("Size", p.Dock == DockingStyle.Bottom ? p.Height : p.Width)));
    }
    internal void RestoreLayout(IEnumerable<XElement> saved) {
      var panels = Panels.ToList(); int i = 0;
      foreach (var e in saved) {
        var p = i < panels.Count ? panels[i] : AddPanel(DockingStyle.Float); i++;
        p.Text = (string)e.Attribute("Text");
        p.Dock = (DockingStyle)Enum.Parse(typeof(DockingStyle), (string)e.Attribute("Dock"));
        p.Visibility = (DockVisibility)Enum.Parse(typeof(DockVisibility), (string)e.Attribute("Visibility"));
        if (p.Dock == DockingStyle.Bottom) p.Height = (int)e.Attribute("Size"); else p.Width = (int)e.Attribute("Size");
      }
    }
  }
  public class DockPanelCollection : System.Collections.ReadOnlyCollectionBase, IEnumerable<DockPanel> {
    public new IEnumerator<DockPanel> GetEnumerator() { return InnerList.Cast<DockPanel>().ToList().GetEnumerator(); }
    internal void Add(DockPanel p) { InnerList.Add(p); } internal void Clear() { InnerList.Clear(); }
  }
  /// <summary>
  /// The stub reads only ShowCloseButton. AllowFloating, FloatOnDblClick, AllowDockTop and
  /// AllowDockAsTabbedDocument are stored and ignored, so no panel here floats, docks at the top or
  /// docks as a tabbed document, as DevExpress would allow.
  /// </summary>
  public class DockPanelOptions { public bool AllowDockTop { get; set; } public bool AllowDockAsTabbedDocument { get; set; } public bool ShowCloseButton { get; set; } = true; public bool AllowFloating { get; set; } public bool FloatOnDblClick { get; set; } }
  public enum DockVisibility { Visible, Hidden, AutoHide }
  // A panel with a caption strip on top (a close cross when the options allow it; right click for the menu). Auto-hidden panels show as docked ones.
  public class DockPanel : Panel {
    const int CaptionHeight = 20;
    readonly DockManager manager; DockingStyle dock = DockingStyle.Float; DockVisibility visibility; internal int Stamp;
    internal DockPanel(DockManager manager) { this.manager = manager; base.Dock = DockStyle.Fill; Padding = new Padding(0, CaptionHeight, 0, 0); ResizeRedraw = true; }
    public new DockingStyle Dock { get { return dock; } set { dock = value; manager.Relayout(); } }
    public bool DockedAsTabbedDocument { get; set; } public DockPanelOptions Options { get; } = new DockPanelOptions();
    /// <summary>
    /// This stub only copies the target's side and shows this panel, so it becomes a tab only when
    /// another panel is shown on that side; DevExpress docks it as a tab together with the given
    /// panel.
    /// </summary>
    public void DockAsTab(DockPanel panel) { dock = panel.Dock; Show(); }
    public DockVisibility Visibility { get { return visibility; } set { if (visibility == DockVisibility.Hidden && value != DockVisibility.Hidden) Stamp = ++manager.Stamp; visibility = value; manager.Relayout(); } }
    public new void Show() { Stamp = ++manager.Stamp; Visibility = visibility == DockVisibility.Hidden ? DockVisibility.Visible : visibility; }
    public void Close() { if (visibility == DockVisibility.Hidden) return; Visibility = DockVisibility.Hidden; manager.OnClosed(this); }
    // The size of a docked panel is the size of its side's zone.
    public new int Width { get { return manager.Zone(dock)?.Width ?? base.Width; } set { var z = manager.Zone(dock); if (z != null && dock != DockingStyle.Bottom) z.Width = value; else base.Width = value; } }
    public new int Height { get { return manager.Zone(dock)?.Height ?? base.Height; } set { var z = manager.Zone(dock); if (z != null && dock == DockingStyle.Bottom) z.Height = value; else base.Height = value; } }
    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); if (Parent is TabPage page) page.Text = Text; }
    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      int w = ClientSize.Width;
      e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, 0, 0, w, CaptionHeight);
      TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, w - 24, CaptionHeight), SystemColors.ActiveCaptionText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
      if (Options.ShowCloseButton) { e.Graphics.DrawLine(SystemPens.ActiveCaptionText, w - 15, 6, w - 7, 14); e.Graphics.DrawLine(SystemPens.ActiveCaptionText, w - 15, 14, w - 7, 6); }
    }
    protected override void OnMouseUp(MouseEventArgs e) {
      base.OnMouseUp(e);
      if (e.Y >= CaptionHeight) return;
      if (e.Button == MouseButtons.Left && Options.ShowCloseButton && e.X >= ClientSize.Width - 20) Close();
      else if (e.Button == MouseButtons.Right) manager.ShowMenu(this, e.Location);
    }
  }
  /// <summary>
  /// Unlike DevExpress's DockingStyle, this enum has no Top or Fill member.
  /// </summary>
  public enum DockingStyle { Float, Bottom, Left, Right}
  public class DockPanelEventArgs : EventArgs { public DockPanelEventArgs(DockPanel panel) { Panel = panel; } public DockPanel Panel { get; } }
  public delegate void DockPanelEventHandler(object sender, DockPanelEventArgs e);
  public class PopupMenuShowingEventArgs : CancelEventArgs { public PopupMenuShowingEventArgs(DXPopupMenu menu) { Menu = menu; } public DXPopupMenu Menu { get; } }
  public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);
}
namespace DevExpress.XtraBars.Docking2010 {
  public class DocumentManager : Component, ISupportInitialize {
    ContainerControl container; DevExpress.XtraBars.Docking2010.Views.BaseView view;
    public DocumentManager() { } public DocumentManager(IContainer c) { c?.Add(this); }
    public void BeginInit() { } public void EndInit() { }
    public BarAndDockingController BarAndDockingController { get; set; } public object MenuManager { get; set; }
    public ContainerControl ContainerControl { get { return container; } set { container = value; if (value != null) view?.Attach(value); } }
    public DevExpress.XtraBars.Docking2010.Views.BaseView View { get { return view; } set { view = value; if (container != null) view?.Attach(container); } }
    public ViewCollection ViewCollection { get; } = new ViewCollection();
  }
  public class ViewCollection : System.Collections.CollectionBase { public void AddRange(DevExpress.XtraBars.Docking2010.Views.BaseView[] views) { foreach (var v in views) InnerList.Add(v); } }
}
namespace DevExpress.XtraBars.Docking2010.Base { }
namespace DevExpress.XtraBars.Docking2010.Views {
  public class BaseView : Component, ISupportInitialize { public void BeginInit() { } public void EndInit() { } internal virtual void Attach(Control container) { } }
  public class BaseDocument : Component {
    string caption; internal ToolStripButton Tab = new ToolStripButton();
    public string Caption { get { return caption; } set { caption = value; Tab.Text = value; } }
    public Control Control { get; internal set; }
    public bool IsVisible { get { return Control != null && Control.Visible; } }
  }
  public enum DockingViewStyle { Light }
  public class DocumentEventArgs : EventArgs { public DocumentEventArgs(BaseDocument document) { Document = document; } public BaseDocument Document { get; } }
  public delegate void DocumentEventHandler(object sender, DocumentEventArgs e);
  public class DocumentCancelEventArgs : DocumentEventArgs { public DocumentCancelEventArgs(BaseDocument document) : base(document) { } public bool Cancel { get; set; } }
  public delegate void DocumentCancelEventHandler(object sender, DocumentCancelEventArgs e);
  public class PopupMenuShowingEventArgs : CancelEventArgs { public PopupMenuShowingEventArgs(DXPopupMenu menu) { Menu = menu; } public DXPopupMenu Menu { get; } }
  public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);
}
namespace DevExpress.XtraBars.Docking2010.Views.Tabbed {
  using DevExpress.XtraBars.Docking2010.Views;
  public class TabbedView : BaseView, ITabbedViewController {
    Panel area; ToolStrip header; BaseDocument active; Orientation? tile;
    public TabbedView() { } public TabbedView(IContainer c) { c?.Add(this); }
    public void BeginUpdate() { } public void EndUpdate() { }
    public BaseDocument AddDocument(Control control) {
      var d = new Document { Control = control, Caption = control.Text };
      Documents.Add(d);
      d.Tab.MouseUp += (s, e) => { if (e.Button == MouseButtons.Left) Activate(d); else if (e.Button == MouseButtons.Right) ShowMenu(d); };
      control.VisibleChanged += (s, e) => Refresh();
      Place(d);
      return d;
    }
    public void ActivateDocument(Control control) { Activate(Documents.FirstOrDefault(d => d.Control == control)); }
    public BaseDocument ActiveDocument { get { return active; } }
    public ITabbedViewController Controller { get { return this; } }
    /// <summary>
    /// DocumentGroups stays empty here, and the stub's layout ignores the DocumentProperties flags;
    /// in DevExpress the groups that CreateNewDocumentGroup makes are listed in DocumentGroups.
    /// </summary>
    public DocumentGroupCollection DocumentGroups { get; } = new DocumentGroupCollection();
    public IDocumentProperties DocumentProperties { get; } = new Properties();
    public DocumentCollection Documents { get; } = new DocumentCollection();
    public event DocumentEventHandler DocumentActivated;
    public event DocumentCancelEventHandler DocumentClosing;
    public event PopupMenuShowingEventHandler PopupMenuShowing;

    internal override void Attach(Control container) {
      if (area != null) return;
      header = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
      area = new Panel { Dock = DockStyle.Fill };
      area.Resize += (s, e) => Arrange(); area.VisibleChanged += (s, e) => Refresh();
      var host = new Panel { Dock = DockStyle.Fill };
      host.Controls.Add(area); host.Controls.Add(header);
      container.Controls.Add(host); host.BringToFront();
      foreach (var d in Documents) Place(d);
    }
    void Place(BaseDocument d) { if (area == null) return; header.Items.Add(d.Tab); area.Controls.Add(d.Control); Refresh(); }
    void Refresh() {
      if (area == null) return;
      foreach (var d in Documents) { d.Tab.Available = d.IsVisible || !area.Visible; d.Tab.Checked = d == active; }
      Arrange();
    }
    // Tabbed: every document fills the area and the active one is on top. Tiled: the shown documents share the area.
    void Arrange() {
      if (area == null) return;
      var docs = Documents.Where(d => d.IsVisible).ToList();
      if (tile == null || docs.Count < 2) { foreach (var d in Documents) d.Control.Dock = DockStyle.Fill; active?.Control.BringToFront(); return; }
      for (int i = 0; i < docs.Count; i++) {
        var c = docs[i].Control; c.Dock = DockStyle.None;
        var r = area.ClientRectangle;
        c.Bounds = tile == Orientation.Vertical ? new Rectangle(r.Width * i / docs.Count, 0, r.Width / docs.Count, r.Height) : new Rectangle(0, r.Height * i / docs.Count, r.Width, r.Height / docs.Count);
      }
    }
    void ShowMenu(BaseDocument d) {
      var e = new PopupMenuShowingEventArgs(new DXPopupMenu());
      e.Menu.Items.Add(new DXMenuItem("Close", () => Close(d)));
      e.Menu.Items.Add(new DXMenuItem("Close All But This", () => { foreach (var o in Documents.Where(o => o != d).ToList()) Close(o); }));
      PopupMenuShowing?.Invoke(this, e);
      if (!e.Cancel) e.Menu.Show(header, header.PointToClient(Cursor.Position));
    }
    void Remove(BaseDocument d) { Documents.Remove(d); header?.Items.Remove(d.Tab); area?.Controls.Remove(d.Control); if (active == d) active = null; }
    bool Activate(BaseDocument document) {
      if (document == null || !Documents.Contains(document)) return false;
      bool changed = active != document; active = document;
      Refresh();
      if (changed) DocumentActivated?.Invoke(this, new DocumentEventArgs(document));
      return true;
    }
    bool Close(BaseDocument document) {
      if (!Documents.Contains(document)) return false;
      var e = new DocumentCancelEventArgs(document);
      DocumentClosing?.Invoke(this, e);
      if (e.Cancel) return false;
      bool wasActive = active == document;
      Remove(document);
      if (wasActive) Activate(Documents.FirstOrDefault(d => d.IsVisible));
      Refresh();
      return true;
    }
    bool ITabbedViewController.Activate(BaseDocument document) { return Activate(document); }
    bool ITabbedViewController.Close(BaseDocument document) { return Close(document); }
    bool ITabbedViewController.CloseAll() {
      foreach (var d in Documents.ToList()) { var e = new DocumentCancelEventArgs(d); DocumentClosing?.Invoke(this, e); if (!e.Cancel) Remove(d); }
      active = active ?? Documents.FirstOrDefault(d => d.IsVisible);
      Refresh();
      return true;
    }
    /// <summary>
    /// Float and Dock do nothing here and report success; DevExpress moves the document into or out
    /// of a floating window.
    /// </summary>
    bool ITabbedViewController.Float(BaseDocument document) { return true; }
    bool ITabbedViewController.Dock(BaseDocument document) { return true; }
    bool ITabbedViewController.DockAll() { tile = null; Refresh(); return true; }
    /// <summary>
    /// This stub ignores the document and the index and tiles all shown documents in one
    /// orientation; DevExpress moves only the given document into a new group at that index.
    /// </summary>
    bool ITabbedViewController.CreateNewDocumentGroup(Document document, Orientation orientation, int index) { tile = orientation; Refresh(); return true; }
    class Properties : IDocumentProperties { public bool AllowPin { get; set; } public bool AllowFloat { get; set; } public bool AllowDock { get; set; } }
  }
  public interface IDocumentProperties { bool AllowPin { get; set; } bool AllowFloat { get; set; } bool AllowDock { get; set; } }
  public interface ITabbedViewController { bool Activate(BaseDocument document); bool Float(BaseDocument document); bool Dock(BaseDocument document); bool DockAll(); bool CloseAll(); bool CreateNewDocumentGroup(Document document, Orientation orientation, int index); bool Close(BaseDocument document); }
  public class Document : BaseDocument { }
  public class DocumentGroup { }
  public class DocumentGroupCollection : System.Collections.CollectionBase { public int Add(DocumentGroup g) { return InnerList.Add(g); } }
  public class DocumentCollection : System.Collections.Generic.List<BaseDocument> { }
}
