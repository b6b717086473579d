/*
 * Swaps a custom view info into the tree list; for each node with children, it drops vertical grid
 * lines and merges that row's cells into one cell running from the first cell's left edge to the
 * last cell's right edge. That merged cell is also drawn as focused whenever its node is focused.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.ViewInfo;
using System.Drawing;

namespace MergeCellTreeList
{
    public class CellMergeTreeList : TreeList
    {
        public CellMergeTreeList() { }
        protected override TreeListViewInfo CreateViewInfo()
        { return new MyTreeListViewInfo(this); }
    }
    public class MyTreeListViewInfo : TreeListViewInfo
    {
        public MyTreeListViewInfo(TreeList fTreeList) : base(fTreeList) { }
        protected override void CalcRowCellsInfo(RowInfo ri)
        {
            base.CalcRowCellsInfo(ri);
            if (ri.Node.HasChildren)
            {
                // Walks backwards so RemoveAt does not shift entries still to be checked.
                for (int i = ri.Lines.Count - 1; i >= 0; i--)
                {
                    if (IsVerticalLine(ri.Lines[i])) ri.Lines.RemoveAt(i);
                }
                if (ri.Cells.Count > 1)
                {
                    CellInfo first = ri.Cells[0];
                    CellInfo last = ri.Cells[ri.Cells.Count - 1];
                    // Example: first cell left at 0 and last cell right at 300 give a width of
                    // 300, using the first cell's height.
                    Rectangle bounds = new Rectangle(first.Bounds.Location, new Size(last.Bounds.Right - first.Bounds.Left, first.Bounds.Height));
                    // Recomputes the first cell's editor view info before its bounds are replaced
                    // below.
                    first.CalcViewInfo(GInfo.Graphics, Point.Empty);
                    // Shrinks one pixel per side, so a width of 300 becomes 298.
                    bounds.Inflate(-1, -1);
                    first.EditorViewInfo.Bounds = bounds;
                    ri.Cells.Clear();
                    ri.Cells.Add(first);
                }
            }
        }
        protected override TreeNodeCellState CalcRowCellState(CellInfo cell)
        {
            TreeNodeCellState state = base.CalcRowCellState(cell);
            // Any cell of a focused parent row gets the focused flag.
            if (cell.RowInfo.Node.HasChildren && cell.RowInfo.Node == TreeList.FocusedNode)
            {
                state |= TreeNodeCellState.FocusedCell;
            }
            return state;
        }
        private bool IsVerticalLine(object line)
        {
            // Reads the public Appearance field by reflection; a line counts as vertical when that
            // field is the same object as the painted vertical line appearance.
            AppearanceObject app = (AppearanceObject)line.GetType().GetField("Appearance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(line);
            return app == this.PaintAppearance.VertLine;
        }
    }
}
