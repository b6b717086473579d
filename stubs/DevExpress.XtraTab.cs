// Stand-in for DevExpress.XtraTab, which is not to be had here: the types and members the code calls, on System.Windows.Forms.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.Utils;
namespace DevExpress.XtraTab {
  using System.Collections.Generic;
  public class XtraTabControl : Control, ISupportInitialize { public void BeginInit() { } public void EndInit() { } public XtraTabPageCollection TabPages { get; } public void BeginUpdate() { } public void EndUpdate() { } }
  public class XtraTabPage : Panel { public bool PageVisible { get; set; } }
  public class XtraTabPageCollection : System.Collections.CollectionBase, IEnumerable<XtraTabPage> { public new IEnumerator<XtraTabPage> GetEnumerator() { return null; } public void Add(XtraTabPage page) { } }
}
