// Stand-in for Syncfusion.Windows.Forms.Diagram[.Controls], which is not to be had here: the types and members the code calls, on System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace Syncfusion.Windows.Forms.Diagram {
  public enum MeasureUnits { Pixel}
  public interface IUnitIndependent {
    PointF GetPinPoint(MeasureUnits units); void SetPinPoint(PointF pt, MeasureUnits units);
    SizeF GetSize(MeasureUnits units); void SetSize(SizeF size, MeasureUnits units);
    void SetPinPointOffset(SizeF offset, MeasureUnits units);
  }
  public interface ICompositeNode { }
  public class Node : IUnitIndependent {
    public string Name { get; set; } public int ZOrder { get; set; }
    public Hashtable PropertyBag { get; }
    public ICompositeNode Parent { get; }
    public bool Visible { get; set; }
    public RectangleF BoundingRectangle { get; }
    public SizeF Size { get; set; }
    public PointF PinPoint { get; set; }
    public EditStyle EditStyle { get; }
    public LineStyle LineStyle { get; }
    public ShadowStyle ShadowStyle { get; }
    public virtual bool ContainsPoint(PointF ptTest) { return false; }
    public PointF ConvertToModelCoordinates(PointF pt) { return pt; }
    public PointF ConvertToNodeCoordinates(PointF pt) { return pt; }
    public PointF GetPinPoint(MeasureUnits units) { return default(PointF); } public void SetPinPoint(PointF pt, MeasureUnits units) { }
    public SizeF GetSize(MeasureUnits units) { return default(SizeF); } public void SetSize(SizeF size, MeasureUnits units) { }
public void SetPinPointOffset(SizeF offset, MeasureUnits units) { }
  }
  public class PathNode : Node { public LabelCollection Labels { get; } public bool EnableCentralPort { get; set; } }
  public class FilledPath : PathNode { public FillStyle FillStyle { get; } public BackgroundStyle BackgroundStyle { get; } }
  public class Rectangle : FilledPath { public Rectangle(float x, float y, float width, float height) { } }
  public class TextNode : Rectangle {
    public TextNode(string text) : base(0, 0, 0, 0) { }     public string Text { get; set; } public FontStyle FontStyle { get; } public ColorStyle FontColorStyle { get; } public bool ReadOnly { get; set; } public float RotationAngle { get; set; }
  }
  public class BitmapNode : PathNode { public BitmapNode(string fileName) { } public BitmapNode(Bitmap bitmap) { } }
  public class Line : PathNode { public Line(PointF pt1, PointF pt2) { } public EndPoint HeadEndPoint { get; } public EndPoint TailEndPoint { get; } public float LineHitTestPadding { get; set; } public Decorator HeadDecorator { get; } }
  public class Group : Node, ICompositeNode {
    public Group() { }
    public NodeCollection Nodes { get; }
    public int AppendChild(Node child) { return 0; }
    public LabelCollection Labels { get; }
    public bool EnableCentralPort { get; set; }
    public GroupNodePositions GroupNodePosition { get; set; }
  }
  public class EndPoint { public PointF Location { get; set; } public bool AllowMoveX { get; set; } public bool AllowMoveY { get; set; } }
  public enum GroupNodePositions { LeftTop, Left}
  public class Label { public Label() { } public string Text { get; set; } public FontStyle FontStyle { get; } public ColorStyle FontColorStyle { get; } public Position Position { get; set; } public bool ReadOnly { get; set; } }
  public enum Position { Bottom}
  public enum Positions { TopLeft, TopCenter, BottomRight }
  public class LabelCollection : CollectionBase { public Label this[int i] { get { return null; } } public int Add(Label l) { return 0; } }
  public class CollectionEx : CollectionBase { public bool IsEmpty { get; } }
  public class NodeCollection : CollectionEx, IEnumerable<Node> {
    public new Node First { get; }
    public Node FindNodeByName(string name) { return null; }
    public int Add(Node n) { return 0; } public bool Contains(Node n) { return false; } public void Remove(Node n) { }
    public new IEnumerator<Node> GetEnumerator() { return null; }
  }
  public class EditStyle { public bool AllowMoveX { get; set; } public bool AllowMoveY { get; set; } public bool AllowSelect { get; set; } public bool AllowRotate { get; set; } public bool AllowChangeWidth { get; set; } public bool AllowChangeHeight { get; set; } public bool AllowDelete { get; set; } public bool HideRotationHandle { get; set; } public bool HidePinPoint { get; set; } public HandleEditMode DefaultHandleEditMode { get; set; } }
  public enum HandleEditMode { Resize}
  public class LineStyle { public float LineWidth { get; set; } public Color LineColor { get; set; } public System.Drawing.Drawing2D.DashStyle DashStyle { get; set; } public float[] DashPattern { get; set; } }
  public class FillStyle { public Color Color { get; set; } }
  public class ShadowStyle { public bool Visible { get; set; } public Color Color { get; set; } public Color ForeColor { get; set; } public float OffsetX { get; set; } public float OffsetY { get; set; } }
  public class FontStyle { public float Size { get; set; } public string Family { get; set; } public bool Bold { get; set; } }
  public class ColorStyle { public Color Color { get; set; } }
  public class BackgroundStyle { public PathGradientBrushStyle PathBrushStyle { get; set; } public Color Color { get; set; } }
  public enum PathGradientBrushStyle { Rectangle}
  public class Decorator { public SizeF Size { get; set; } public LineStyle LineStyle { get; } public FillStyle FillStyle { get; } public DecoratorShape DecoratorShape { get; set; } }
  public enum DecoratorShape { Ellipse }
  public class PageSize { public PageSize(float width, float height) { } public string DisplayName { get; set; } public float Height { get; set; } public float Width { get; set; } }
  public class PageScale { public string DisplayName { get; set; } public float Height { get; set; } public float Width { get; set; } }
  public enum AlignmentType { None, SelectedNodes }
  [Flags] public enum Constraints { PageBounds = 1, NegativeQuadrant = 2 }
  public enum ZoomType { Center}
  public class Model : Component, ICompositeNode, ISupportInitialize {
    public Model() { } public Model(IContainer container) { }
    public void BeginInit() { } public void EndInit() { }
    public NodeCollection Nodes { get; }
    public int ChildCount { get; }
    public int AppendChild(Node child) { return 0; } public void InsertChild(Node child, int index) { } public int GetChildIndex(Node child) { return 0; }
    public void BeginUpdate() { } public void EndUpdate() { } public void Clear() { }
    public ModelEventSink EventSink { get; }
    public AlignmentType AlignmentType { get; set; } public BackgroundStyle BackgroundStyle { get; } public bool BoundaryConstraintsEnabled { get; set; }
    public PageScale DocumentScale { get; } public PageSize DocumentSize { get; set; }
    public bool LineBridgingEnabled { get; set; } public bool LineRoutingEnabled { get; set; }
    public LineStyle LineStyle { get; } public SizeF LogicalSize { get; set; } public Padding Padding { get; set; } public ShadowStyle ShadowStyle { get; } public bool SizeToContent { get; set; }
  }
  public class ModelEventSink { public event CollectionExEventHandler NodeCollectionChanging; public event PinPointChangedEventHandler PinPointChanged; }
  public class ViewerEventSink { public event NodeMouseEventHandler NodeMouseEnter, NodeMouseLeave; }
  public class NodeMouseEventArgs : EventArgs { }
  public delegate void NodeMouseEventHandler(NodeMouseEventArgs evtArgs);
  public enum CollectionExChangeType { Remove}
  public class CollectionExEventArgs : EventArgs { public CollectionExChangeType ChangeType { get; } public object Element { get; } public bool Cancel { get; set; } }
  public delegate void CollectionExEventHandler(CollectionExEventArgs evtArgs);
  public class PinPointChangedEventArgs : EventArgs { public Node NodeAffected { get; } }
  public delegate void PinPointChangedEventHandler(PinPointChangedEventArgs evtArgs);
  public class Binding { public object DefaultConnector { get; set; } public object DefaultNode { get; set; } public Syncfusion.Windows.Forms.Diagram.Controls.Diagram Diagram { get; set; } public string Id { get; set; } public List<string> Label { get; set; } public string ParentId { get; set; } }
  public class Tool { public Cursor ActionCursor { get; set; } }
  public class LineTool : Tool { }
  public class HandleMoveTool : Tool { }
  public class Guides { public bool Enable { get; set; } }
  public class DiagramController {
    public NodeCollection SelectionList { get; }
    public PointF MouseLocation { get; }
    public Tool ActiveTool { get; }
    public void ActivateTool(string toolName) { }
    public Node GetNodeUnderMouse(Point ptMouse) { return null; }
    public DiagramView View { get; }
    public void OnMouseDown(MouseEventArgs e) { } public void OnMouseUp(MouseEventArgs e) { }
    public PointF ConvertToModelCoordinates(Point pt) { return pt; }
    public Guides Guides { get; }
    public Constraints Constraint { get; set; }
    public SizeF PasteOffset { get; set; }
  }
  public class Grid { public float MinPixelSpacing { get; set; } public bool Visible { get; set; } }
  public class CustomHandleRenderer { }
  public class DiagramView {
    public Grid Grid { get; }
    public void ZoomIn() { } public void ZoomOut() { }
    public Color BackgroundColor { get; set; }
    public ZoomType ZoomType { get; set; }
    public RectangleF ScrollVirtualBounds { get; set; }
    public CustomHandleRenderer CustomHandleRenderer { get; set; }
    public DiagramController Controller { get; set; }
    public System.Drawing.Rectangle ClientRectangle { get; set; }
    public void ScrollToNode(string nodeName) { }
    public void ScrollToInvisibleNode(string nodeName, Positions position) { }
  }
}
namespace Syncfusion.Windows.Forms.Diagram.Controls {
  using Syncfusion.Windows.Forms.Diagram;
  public class Diagram : Control, ISupportInitialize {
    public Diagram() { } public Diagram(IContainer container) { }
    public void BeginInit() { } public void EndInit() { }
    public Model Model { get; set; }
    public DiagramController Controller { get; }
    public DiagramView View { get; }
    public ViewerEventSink EventSink { get; }
    public Binding Binding { get; set; }
    public object LayoutManager { get; set; }
    public RectangleF ScrollVirtualBounds { get; set; }
    public bool SmartSizeBox { get; set; }
    public ScrollBars AutoScrolling { get; set; }
    public bool DefaultContextMenuEnabled { get; set; }
    public bool HScroll { get; set; } public bool VScroll { get; set; }
    public ScrollBar HScrollBar { get; } public ScrollBar VScrollBar { get; }
    public PointF Origin { get; set; }
    public void BeginUpdate() { } public void EndUpdate() { }
    public Image ExportDiagramAsImage(bool bExportAsBitmap) { return null; }
  }
}
