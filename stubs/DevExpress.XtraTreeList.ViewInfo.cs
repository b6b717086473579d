// Stand-in for DevExpress.XtraTreeList's view info and painter (and the small DevExpress.Utils.Drawing and
// XtraEditors.ViewInfo types they hand out), which are not to be had here. TreeListViewInfo lays out the rows and
// cells on screen; a subclass may change a row's cells and lines in CalcRowCellsInfo (007 merges parent rows there);
// TreeListPainter draws what the view info holds, so such changes show. Also the tree's in-cell editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
namespace DevExpress.XtraTreeList.ViewInfo {
  /// <summary>
  /// Lays out the shown columns across the view width and the rows from TopRow downward into
  /// ColumnsInfo and RowsInfo. Each row's cells and grid lines come from the overridable
  /// CalcRowCellsInfo. TreeListPainter then draws the headers, expand boxes, check boxes, lines and
  /// cells from those lists, raising NodeCellStyle and CustomDrawNodeCell for each cell. CellEditor
  /// hosts a text box or combo box as the in-cell editor. This layout and painting is much reduced
  /// from DevExpress's tree list view info and painter.
  /// </summary>
  public class TreeListViewInfo {
    internal const int Indent = 18;
    internal readonly List<RowInfo> RowsInfo = new List<RowInfo>();
    internal readonly List<KeyValuePair<TreeListColumn, Rectangle>> ColumnsInfo = new List<KeyValuePair<TreeListColumn, Rectangle>>();
    public TreeListViewInfo(DevExpress.XtraTreeList.TreeList treeList) { TreeList = treeList; }
    public DevExpress.XtraTreeList.TreeList TreeList { get; }
    public GraphicsInfo GInfo { get; } = new GraphicsInfo();
    public TreeListPaintAppearance PaintAppearance { get; } = new TreeListPaintAppearance();
    /// <summary>Lays out the header (columns stretched to the width) and the rows on screen from the top row down.</summary>
    internal void Calc(Graphics g) {
      GInfo.Graphics = g;
      RowsInfo.Clear(); ColumnsInfo.Clear();
      int width = TreeList.ViewWidth, rowHeight = TreeList.RowHeight, x = 0;
      List<TreeListColumn> columns = TreeList.Columns.Shown();
      int total = Math.Max(1, columns.Sum(c => c.Width));
      for (int i = 0; i < columns.Count; i++) {
        int w = i == columns.Count - 1 ? width - x : columns[i].Width * width / total;
        ColumnsInfo.Add(new KeyValuePair<TreeListColumn, Rectangle>(columns[i], new Rectangle(x, 0, w, TreeList.HeaderHeight)));
        x += w;
      }
      List<TreeListNode> rows = TreeList.ShownRows();
      for (int i = TreeList.TopRow, y = TreeList.HeaderHeight; i < rows.Count && y < TreeList.ClientSize.Height; i++, y += rowHeight) {
        var ri = new RowInfo(rows[i], new Rectangle(0, y, width, rowHeight));
        int slots = ri.Node.Level + (TreeList.OptionsView.ShowRoot ? 1 : 0);
        ri.IndentWidth = slots * Indent;
        if (ri.Node.HasChildren && slots > 0) ri.ButtonBounds = new Rectangle(ri.IndentWidth - Indent, y, Indent, rowHeight);
        if (TreeList.OptionsView.ShowCheckBoxes) { ri.CheckBounds = new Rectangle(ri.IndentWidth, y, Indent, rowHeight); ri.IndentWidth += Indent; }
        CalcRowCellsInfo(ri);
        RowsInfo.Add(ri);
      }
    }
    /// <summary>One cell per shown column (the first one starts after the tree indent), a vertical line right of each cell and a horizontal line under the row.</summary>
    protected virtual void CalcRowCellsInfo(RowInfo ri) {
      for (int k = 0; k < ColumnsInfo.Count; k++) {
        Rectangle col = ColumnsInfo[k].Value;
        int left = k == 0 ? Math.Min(col.Right - 1, col.Left + ri.IndentWidth) : col.Left;
        var cell = new CellInfo(ri, ColumnsInfo[k].Key, new Rectangle(left, ri.Bounds.Top, col.Right - 1 - left, ri.Bounds.Height - 1));
        cell.Editor = TreeList.GetCellEdit(ri.Node, cell.Column);
        cell.CalcViewInfo(GInfo.Graphics, Point.Empty);
        cell.State = CalcRowCellState(cell);
        ri.Cells.Add(cell);
        ri.Lines.Add(new LineInfo(PaintAppearance.VertLine, new Rectangle(col.Right - 1, ri.Bounds.Top, 1, ri.Bounds.Height)));
      }
      ri.Lines.Add(new LineInfo(PaintAppearance.HorzLine, new Rectangle(ri.Bounds.Left, ri.Bounds.Bottom - 1, ri.Bounds.Width, 1)));
    }
    protected virtual TreeNodeCellState CalcRowCellState(CellInfo cell) {
      TreeNodeCellState state = 0;
      TreeListNode node = cell.RowInfo.Node;
      if (node == TreeList.FocusedNode) {
        state |= TreeNodeCellState.Focused;
        if (cell.Column == TreeList.FocusedColumn && TreeList.OptionsSelection.EnableAppearanceFocusedCell) state |= TreeNodeCellState.FocusedCell;
      }
      if (node.Selected) state |= TreeNodeCellState.Selected;
      return state;
    }
  }
  public class TreeListPaintAppearance {
    public AppearanceObject VertLine { get; } = new AppearanceObject { BackColor = Color.FromArgb(216, 216, 216) };
    internal AppearanceObject HorzLine { get; } = new AppearanceObject { BackColor = Color.FromArgb(216, 216, 216) };
  }
  public class RowInfo {
    internal RowInfo(TreeListNode node, Rectangle bounds) { Node = node; Bounds = bounds; }
    public TreeListNode Node { get; }
    /// <summary>LineInfo items: the grid lines drawn for the row.</summary>
    public ArrayList Lines { get; } = new ArrayList();
    public List<CellInfo> Cells { get; } = new List<CellInfo>();
    internal Rectangle Bounds, ButtonBounds, CheckBounds;
    internal int IndentWidth;
  }
  public class LineInfo {
    public AppearanceObject Appearance;
    public Rectangle Rect;
    public LineInfo(AppearanceObject appearance, Rectangle rect) { Appearance = appearance; Rect = rect; }
  }
  /// <summary>Bounds is the cell's place in its column; EditorViewInfo.Bounds is where its content is drawn and clicked.</summary>
  public class CellInfo {
    internal CellInfo(RowInfo row, TreeListColumn column, Rectangle bounds) { RowInfo = row; Column = column; Bounds = bounds; }
    public Rectangle Bounds { get; }
    public RowInfo RowInfo { get; }
    public BaseEditViewInfo EditorViewInfo { get; } = new BaseEditViewInfo();
    internal TreeListColumn Column { get; }
    internal RepositoryItem Editor;
    internal TreeNodeCellState State;
    /// <summary>
    /// This stub ignores g and mousePos and only copies the cell bounds to the editor view info.
    /// DevExpress's CalcViewInfo lays out the editor's content with them.
    /// </summary>
    public void CalcViewInfo(Graphics g, Point mousePos) { EditorViewInfo.Bounds = Bounds; }
  }
  [Flags] public enum TreeNodeCellState { Focused = 2, FocusedCell = 4, Selected = 8 }
}
namespace DevExpress.XtraTreeList.Painter {
  public class TreeListPainter {
    internal TreeListPainter(TreeList treeList) { DefaultPaintHelper = new TreeListPaintHelper(treeList); }
    public TreeListPaintHelper DefaultPaintHelper { get; }
    internal void Draw(TreeListViewInfo vi, Graphics g) {
      TreeList tree = vi.TreeList;
      var cache = new GraphicsCache(g);
      foreach (KeyValuePair<TreeListColumn, Rectangle> c in vi.ColumnsInfo) {
        g.FillRectangle(SystemBrushes.Control, c.Value);
        g.DrawRectangle(SystemPens.ControlDark, c.Value.X, c.Value.Y, c.Value.Width - 1, c.Value.Height - 1);
        TreeListPaintHelper.DrawText(g, c.Key.HeaderText, tree.Font, c.Value);
      }
      using (var back = new SolidBrush(tree.BackColor))
        foreach (RowInfo ri in vi.RowsInfo) {
          g.FillRectangle(back, ri.Bounds);
          if (!ri.ButtonBounds.IsEmpty) {
            var box = new Rectangle(ri.ButtonBounds.X + (ri.ButtonBounds.Width - 9) / 2, ri.ButtonBounds.Y + (ri.ButtonBounds.Height - 9) / 2, 8, 8);
            g.DrawRectangle(Pens.Gray, box);
            g.DrawLine(Pens.Black, box.X + 2, box.Y + 4, box.Right - 2, box.Y + 4);
            if (!ri.Node.Expanded) g.DrawLine(Pens.Black, box.X + 4, box.Y + 2, box.X + 4, box.Bottom - 2);
          }
          if (!ri.CheckBounds.IsEmpty)
            ControlPaint.DrawCheckBox(g, ri.CheckBounds.X + 2, ri.CheckBounds.Y + (ri.CheckBounds.Height - 13) / 2, 13, 13, ButtonState.Flat | (ri.Node.Checked ? ButtonState.Checked : 0));
          foreach (LineInfo line in ri.Lines)
            using (var b = new SolidBrush(line.Appearance.BackColor)) g.FillRectangle(b, line.Rect);
          foreach (CellInfo cell in ri.Cells) DrawCell(tree, cache, cell);
        }
    }
    /// <summary>NodeCellStyle, then the focus colours, then CustomDrawNodeCell; the default drawing unless that handled it.</summary>
    void DrawCell(TreeList tree, GraphicsCache cache, CellInfo cell) {
      var appearance = new AppearanceObject { Font = tree.Font };
      tree.RaiseNodeCellStyle(new GetCustomNodeCellStyleEventArgs(cell.RowInfo.Node, cell.Column, appearance));
      if ((cell.State & TreeNodeCellState.FocusedCell) != 0) appearance.BackColor = Color.FromArgb(160, 196, 240);
      else if ((cell.State & (TreeNodeCellState.Focused | TreeNodeCellState.Selected)) != 0) appearance.BackColor = Color.FromArgb(210, 226, 248);
      var e = new CustomDrawNodeCellEventArgs(cache, appearance, cell);
      tree.RaiseCustomDrawNodeCell(e);
      if (!e.Handled) DefaultPaintHelper.DrawNodeCell(e);
    }
  }
  public class TreeListPaintHelper {
    readonly TreeList treeList;
    internal TreeListPaintHelper(TreeList treeList) { this.treeList = treeList; }
    /// <summary>Draws the cell's background colour (if any) and its value the way its repository item shows it.</summary>
    public void DrawNodeCell(CustomDrawNodeCellEventArgs e) {
      Graphics g = e.Graphics;
      Rectangle r = e.Bounds;
      if (e.Appearance.BackColor.A > 0) using (var b = new SolidBrush(e.Appearance.BackColor)) g.FillRectangle(b, r);
      Font font = e.Appearance.Font ?? treeList.Font;
      RepositoryItem item = e.Cell.Editor;
      object value = e.Node.GetValue(e.Column);
      var check = item as RepositoryItemCheckEdit;
      var button = item as RepositoryItemButtonEdit;
      if (check != null) {
        Rectangle box = CellEditor.CheckBounds(check, r);
        ControlPaint.DrawCheckBox(g, box, ButtonState.Flat | (CellEditor.QueryCheckState(check, value) == CheckState.Checked ? ButtonState.Checked : 0));
        if (!string.IsNullOrEmpty(check.Caption)) DrawText(g, check.Caption, font, Rectangle.FromLTRB(box.Right + 1, r.Top, r.Right, r.Bottom));
      } else if (button != null && !(item is RepositoryItemComboBox)) {
        Rectangle b = CellEditor.ButtonBounds(r);
        if (button.TextEditStyle != TextEditStyles.HideTextEditor) DrawText(g, e.CellText, font, Rectangle.FromLTRB(r.Left, r.Top, b.Left, r.Bottom));
        ControlPaint.DrawButton(g, b, ButtonState.Normal);
        TextRenderer.DrawText(g, "...", font, b, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
      } else if (value is Image) {
        var img = (Image)value;
        float scale = Math.Min(1f, Math.Min((float)r.Width / img.Width, (float)r.Height / img.Height));
        var size = new Size((int)(img.Width * scale), (int)(img.Height * scale));
        g.DrawImage(img, new Rectangle(r.X + (r.Width - size.Width) / 2, r.Y + (r.Height - size.Height) / 2, size.Width, size.Height));
      } else if (item == null || item.GetType() != typeof(RepositoryItem)) DrawText(g, e.CellText, font, r);
    }
    internal static void DrawText(Graphics g, string text, Font font, Rectangle r) {
      TextRenderer.DrawText(g, text, font, Rectangle.Inflate(r, -3, 0), SystemColors.WindowText,
        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
    }
  }
}
namespace DevExpress.XtraTreeList {
  /// <summary>The tree's open in-cell editor: a text box or combo box on the cell, or the check edit of a toggle.</summary>
  class CellEditor {
    internal readonly BaseEdit Edit;
    internal readonly TreeListNode Node;
    internal readonly TreeListColumn Column;
    internal bool Closing;
    internal CellEditor(BaseEdit edit, TreeListNode node, TreeListColumn column) { Edit = edit; Node = node; Column = column; }
    internal CellEditor(TreeList tree, TreeListNode node, TreeListColumn column, RepositoryItem item, Rectangle bounds)
      : this(new TextHost(item), node, column) {
      object value = node.GetValue(column);
      Edit.Text = value == null ? "" : value.ToString();
      Edit.EditValue = value;
      Edit.Bounds = bounds;
      tree.Controls.Add(Edit);
      Control inner = Edit.Controls[0];
      inner.KeyDown += (s, e) => {
        if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) { e.SuppressKeyPress = true; tree.CloseEditor(e.KeyCode == Keys.Enter); }
      };
      inner.Leave += (s, e) => tree.CloseEditor(true);
    }
    internal void Focus() { Edit.Controls[0].Focus(); }
    internal static Rectangle ButtonBounds(Rectangle r) { int w = Math.Min(r.Width, 22); return new Rectangle(r.Right - w, r.Top, w, r.Height); }
    /// <summary>The check box of a check edit in the cell r: at the left before a caption, else in the middle.</summary>
    internal static Rectangle CheckBounds(RepositoryItemCheckEdit item, Rectangle r) {
      return new Rectangle(string.IsNullOrEmpty(item.Caption) ? r.X + (r.Width - 13) / 2 : r.X + 3, r.Y + (r.Height - 13) / 2, 13, 13);
    }
    internal static object CheckValue(RepositoryItemCheckEdit item, bool on) { return on ? item.ValueChecked ?? true : item.ValueUnchecked ?? false; }
    /// <summary>The item's QueryCheckStateByValue decides when it handles the value; else the value is checked when it equals ValueChecked.</summary>
    internal static CheckState QueryCheckState(RepositoryItemCheckEdit item, object value) {
      return item.CheckStateOf(value);
    }
    sealed class TextHost : BaseEdit {
      readonly Control inner;
      public TextHost(RepositoryItem item) : base(item) {
        var combo = item as RepositoryItemComboBox;
        if (combo != null) { var box = new ComboBox(); foreach (object o in combo.Items) box.Items.Add(o); inner = box; }
        else inner = new TextBox { BorderStyle = BorderStyle.None };
        inner.Dock = DockStyle.Fill;
        Controls.Add(inner);
      }
      public override string Text { get { return inner.Text; } set { inner.Text = value; } }
    }
  }
}
namespace DevExpress.Utils.Drawing {
  public class GraphicsInfo { public Graphics Graphics { get; internal set; } }
  /// <summary>
  /// This stub only holds the Graphics. DevExpress's GraphicsCache is disposable, caches brushes,
  /// pens and fonts, and has its own drawing methods.
  /// </summary>
  public class GraphicsCache { public GraphicsCache(Graphics graphics) { Graphics = graphics; } public Graphics Graphics { get; } }
}
namespace DevExpress.XtraEditors.ViewInfo { public class BaseEditViewInfo { public Rectangle Bounds { get; set; } } }
