// Stand-in for DevExpress.XtraTab, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
// TabPages holds every page; the tab control shows those whose PageVisible is true, in that order.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
namespace DevExpress.XtraTab {
  public class XtraTabControl : TabControl, ISupportInitialize {
    public XtraTabControl() { TabPages = new XtraTabPageCollection(this); }
    // The container's active control leaves the pages before one is removed: Mono's TabControl fails when the page holding it goes.
    // That moves the focus to the tab control, as Mono's TabControl does whenever its selected page changes; a focus that was outside
    // the tab control (the container's active control in the pages is then stale) is returned, to be given back once the pages changed.
    internal Control LeavePages() {
      Control focused = ContainsFocus ? null : FocusedIn(TopLevelControl);
      var container = GetContainerControl() as ContainerControl;
      if (container != null && container.ActiveControl != null && container.ActiveControl != this && Contains(container.ActiveControl)) container.ActiveControl = this;
      return focused;
    }
    static Control FocusedIn(Control control) {
      if (control == null || control.Focused) return control;
      foreach (Control child in control.Controls) if (child.ContainsFocus) return FocusedIn(child);
      return null;
    }
    void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    public new XtraTabPageCollection TabPages { get; }
    public void BeginUpdate() { SuspendLayout(); } public void EndUpdate() { ResumeLayout(); }
    internal void ShowPages() {
      Control focused = LeavePages();
      int shown = 0;
      foreach (XtraTabPage page in TabPages) {
        if (!page.PageVisible) { base.TabPages.Remove(page); continue; }
        if (base.TabPages.IndexOf(page) != shown) { base.TabPages.Remove(page); base.TabPages.Insert(shown, page); }
        shown++;
      }
      focused?.Focus();
    }
  }
  public class XtraTabPage : TabPage {
    bool pageVisible = true;
    internal XtraTabControl Owner;
    public bool PageVisible { get { return pageVisible; } set { pageVisible = value; if (Owner != null) Owner.ShowPages(); } }
  }
  public class XtraTabPageCollection : IEnumerable<XtraTabPage> {
    readonly XtraTabControl owner;
    readonly List<XtraTabPage> pages = new List<XtraTabPage>();
    internal XtraTabPageCollection(XtraTabControl owner) { this.owner = owner; }
    public void Add(XtraTabPage page) { pages.Add(page); page.Owner = owner; owner.ShowPages(); }
    public void Clear() {
      foreach (XtraTabPage page in pages) page.Owner = null;
      pages.Clear();
      Control focused = owner.LeavePages();
      ((TabControl)owner).TabPages.Clear();
      focused?.Focus();
    }
    public IEnumerator<XtraTabPage> GetEnumerator() { return pages.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}
