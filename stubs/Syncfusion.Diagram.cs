// Stand-in for Syncfusion.Windows.Forms.Diagram (the diagram's model: nodes, groups, text, bitmaps, lines, labels and their styles),
// which is not to be had here. A small scene graph on System.Drawing, written from what 002's network and coupler diagrams call.
// Each node has a local frame, placed in its parent by its pin point: the pivot, by default the centre of the node; SetPinPointOffset
// moves it ((0,0) is the top-left corner). A text node may be rotated about its pin. A group's frame holds its children, so
// ConvertToNodeCoordinates takes a model point into the frame of the node's children and ContainsPoint tests a point given in the
// node's parent frame. As the callers expect, a node whose EditStyle forbids moving (rotating) ignores pin point (angle) changes,
// and a read-only text node keeps its text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Diagram
{
    public enum MeasureUnits { Pixel }

    public interface IUnitIndependent
    {
        PointF GetPinPoint(MeasureUnits units);
        void SetPinPoint(PointF pt, MeasureUnits units);
        SizeF GetSize(MeasureUnits units);
        void SetSize(SizeF size, MeasureUnits units);
        void SetPinPointOffset(SizeF offset, MeasureUnits units);
    }

    /// <summary>A node that holds child nodes: the Model and Group.</summary>
    public interface ICompositeNode { }

    public class Node : IUnitIndependent
    {
        internal PointF origin;     // where the local frame's (0,0) lies in the parent's frame
        private float angle;        // clockwise degrees about the pin point
        private SizeF? pinOffset;   // from the top-left of the local bounds; null: the centre
        private bool visible = true;

        public string Name { get; set; }
        public Hashtable PropertyBag { get; } = new Hashtable();
        public ICompositeNode Parent { get; internal set; }
        public EditStyle EditStyle { get; } = new EditStyle();
        public LineStyle LineStyle { get; } = new LineStyle();
        public ShadowStyle ShadowStyle { get; } = new ShadowStyle();

        public bool Visible
        {
            get { return visible; }
            set { visible = value; Changed(); }
        }

        /// <summary>Position among the parent's children, which is also the drawing order (0 is at the back).</summary>
        public int ZOrder
        {
            get { NodeCollection siblings = Siblings; return siblings == null ? 0 : siblings.IndexOf(this); }
            set { NodeCollection siblings = Siblings; if (siblings != null) siblings.Move(this, value); }
        }

        public PointF PinPoint
        {
            get { PointF pin = PinLocal; return new PointF(origin.X + pin.X, origin.Y + pin.Y); }
            set
            {
                PointF old = PinPoint;
                float dx = EditStyle.AllowMoveX ? value.X - old.X : 0f;
                float dy = EditStyle.AllowMoveY ? value.Y - old.Y : 0f;
                if (dx == 0f && dy == 0f)
                    return;
                origin = new PointF(origin.X + dx, origin.Y + dy);
                Model model = RootModel;
                if (model != null)
                {
                    model.EventSink.OnPinPointChanged(new PinPointChangedEventArgs(this));
                    model.OnChanged();
                }
            }
        }

        public SizeF Size
        {
            get { return GetSize(MeasureUnits.Pixel); }
            set { SetSize(value, MeasureUnits.Pixel); }
        }

        /// <summary>Bounds in the parent's frame.</summary>
        public RectangleF BoundingRectangle
        {
            get
            {
                PointF[] corners = Corners(LocalBounds);
                using (Matrix m = ToParentMatrix())
                    m.TransformPoints(corners);
                return BoundsOf(corners);
            }
        }

        public virtual bool ContainsPoint(PointF ptTest)
        {
            return HitLocal(FromParent(ptTest));
        }

        /// <summary>Model point to the frame this node's children live in.</summary>
        public PointF ConvertToNodeCoordinates(PointF pt)
        {
            Node parent = Parent as Node;
            return FromParent(parent != null ? parent.ConvertToNodeCoordinates(pt) : pt);
        }

        /// <summary>Point in this node's frame to the model.</summary>
        public PointF ConvertToModelCoordinates(PointF pt)
        {
            PointF p = ToParent(pt);
            Node parent = Parent as Node;
            return parent != null ? parent.ConvertToModelCoordinates(p) : p;
        }

        public PointF GetPinPoint(MeasureUnits units) { return PinPoint; }
        public void SetPinPoint(PointF pt, MeasureUnits units) { PinPoint = pt; }
        public SizeF GetSize(MeasureUnits units) { return LocalBounds.Size; }
        public virtual void SetSize(SizeF size, MeasureUnits units) { }
        public void SetPinPointOffset(SizeF offset, MeasureUnits units) { pinOffset = offset; Changed(); }

        internal virtual RectangleF LocalBounds { get { return RectangleF.Empty; } }

        internal virtual LabelCollection NodeLabels { get { return null; } }

        /// <summary>BoundingRectangle with room for the label text drawn under the node.</summary>
        internal RectangleF PaintBounds
        {
            get
            {
                RectangleF b = BoundingRectangle;
                if (NodeLabels != null)
                    foreach (Label label in NodeLabels)
                        if (!string.IsNullOrEmpty(label.Text))
                            b.Height += label.Text.Split('\n').Length * label.FontStyle.Size * 1.6f;
                return b;
            }
        }

        internal virtual bool HitLocal(PointF p) { return LocalBounds.Contains(p); }

        internal virtual void Draw(Graphics g) { }

        internal PointF PinLocal
        {
            get
            {
                RectangleF b = LocalBounds;
                SizeF offset = pinOffset ?? new SizeF(b.Width / 2f, b.Height / 2f);
                return new PointF(b.X + offset.Width, b.Y + offset.Height);
            }
        }

        internal float Angle
        {
            get { return angle; }
            set { if (EditStyle.AllowRotate) { angle = value; Changed(); } }
        }

        internal Model RootModel
        {
            get { Model model = Parent as Model; return model ?? (Parent as Node)?.RootModel; }
        }

        internal NodeCollection Siblings
        {
            get { Model model = Parent as Model; return model != null ? model.Nodes : (Parent as Group)?.Nodes; }
        }

        internal void Changed() { RootModel?.OnChanged(); }

        /// <summary>Moves the node, locked or not, so that its pin point is at pin (used after a resize).</summary>
        internal void KeepPinAt(PointF pin)
        {
            PointF local = PinLocal;
            origin = new PointF(pin.X - local.X, pin.Y - local.Y);
            Changed();
        }

        internal Matrix ToParentMatrix()
        {
            Matrix m = new Matrix();
            m.Translate(origin.X, origin.Y);
            if (angle != 0f)
                m.RotateAt(angle, PinLocal);
            return m;
        }

        internal PointF ToParent(PointF p)
        {
            using (Matrix m = ToParentMatrix())
                return Transform(m, p);
        }

        internal PointF FromParent(PointF p)
        {
            using (Matrix m = ToParentMatrix())
            {
                m.Invert();
                return Transform(m, p);
            }
        }

        /// <summary>Bounds in the model's frame (for selection marks, scrolling and export).</summary>
        internal RectangleF ModelBounds
        {
            get
            {
                RectangleF b = BoundingRectangle;
                Node parent = Parent as Node;
                if (parent == null)
                    return b;
                return BoundsOf(Corners(b).Select(p => parent.ConvertToModelCoordinates(p)).ToArray());
            }
        }

        internal void Paint(Graphics g)
        {
            if (!visible)
                return;
            GraphicsState state = g.Save();
            // The same transform as ToParentMatrix, made with Translate/RotateTransform: libgdiplus loses text drawn on a window
            // after MultiplyTransform by a rotation.
            g.TranslateTransform(origin.X, origin.Y);
            if (angle != 0f)
            {
                PointF pin = PinLocal;
                g.TranslateTransform(pin.X, pin.Y);
                g.RotateTransform(angle);
                g.TranslateTransform(-pin.X, -pin.Y);
            }
            Draw(g);
            g.Restore(state);
        }

        private static PointF Transform(Matrix m, PointF p)
        {
            PointF[] pts = { p };
            m.TransformPoints(pts);
            return pts[0];
        }

        internal static PointF[] Corners(RectangleF r)
        {
            return new[] { new PointF(r.Left, r.Top), new PointF(r.Right, r.Top), new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom) };
        }

        internal static RectangleF BoundsOf(IEnumerable<PointF> points)
        {
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            foreach (PointF p in points)
            {
                left = Math.Min(left, p.X); top = Math.Min(top, p.Y);
                right = Math.Max(right, p.X); bottom = Math.Max(bottom, p.Y);
            }
            return left > right ? RectangleF.Empty : RectangleF.FromLTRB(left, top, right, bottom);
        }

        internal static void DrawLabels(Graphics g, LabelCollection labels, RectangleF bounds)
        {
            foreach (Label label in labels)
            {
                if (string.IsNullOrEmpty(label.Text))
                    continue;
                // Position.Bottom (the only position the code uses): centred under the node.
                using (Font font = label.FontStyle.CreateFont())
                using (Brush brush = new SolidBrush(label.FontColorStyle.Color))
                using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center })
                {
                    RectangleF area = new RectangleF(bounds.X - 100f, bounds.Bottom, bounds.Width + 200f, 1000f);
                    g.DrawString(label.Text, font, brush, area, format);
                }
            }
        }
    }

    /// <summary>A leaf node with a size; its local bounds are (0, 0, size).</summary>
    public class PathNode : Node
    {
        internal SizeF size;

        public LabelCollection Labels { get; } = new LabelCollection();
        public bool EnableCentralPort { get; set; }

        internal override RectangleF LocalBounds { get { return new RectangleF(PointF.Empty, size); } }
        internal override LabelCollection NodeLabels { get { return Labels; } }

        /// <summary>Resizes about the pin point, which stays where it is.</summary>
        public override void SetSize(SizeF newSize, MeasureUnits units)
        {
            PointF pin = PinPoint;
            size = newSize;
            KeepPinAt(pin);
        }

        internal override void Draw(Graphics g) { DrawLabels(g, Labels, LocalBounds); }
    }

    public class FilledPath : PathNode
    {
        public FillStyle FillStyle { get; } = new FillStyle();
        public BackgroundStyle BackgroundStyle { get; } = new BackgroundStyle();

        internal override void Draw(Graphics g)
        {
            RectangleF b = LocalBounds;
            Color fill = BackgroundStyle.Color.IsEmpty ? FillStyle.Color : BackgroundStyle.Color;
            if (!fill.IsEmpty)
                using (Brush brush = new SolidBrush(fill))
                    g.FillRectangle(brush, b);
            if (LineStyle.LineWidth > 0f)
                using (Pen pen = LineStyle.CreatePen())
                    g.DrawRectangle(pen, b.X, b.Y, b.Width, b.Height);
            base.Draw(g);
        }
    }

    public class Rectangle : FilledPath
    {
        public Rectangle(float x, float y, float width, float height)
        {
            origin = new PointF(x, y);
            size = new SizeF(width, height);
        }
    }

    public class TextNode : Rectangle
    {
        private string text;

        public TextNode(string text) : base(0f, 0f, 100f, 20f)
        {
            this.text = text;
        }

        /// <summary>Unchanged while ReadOnly is set.</summary>
        public string Text
        {
            get { return text; }
            set { if (!ReadOnly) { text = value; Changed(); } }
        }

        public FontStyle FontStyle { get; } = new FontStyle();
        public ColorStyle FontColorStyle { get; } = new ColorStyle();
        public bool ReadOnly { get; set; }

        /// <summary>Clockwise degrees about the pin point; unchanged unless EditStyle.AllowRotate.</summary>
        public float RotationAngle
        {
            get { return Angle; }
            set { Angle = value; }
        }

        internal override void Draw(Graphics g)
        {
            base.Draw(g);
            if (string.IsNullOrEmpty(text))
                return;
            using (Font font = FontStyle.CreateFont())
            using (Brush brush = new SolidBrush(FontColorStyle.Color))
                g.DrawString(text, font, brush, LocalBounds);
        }
    }

    public class BitmapNode : PathNode
    {
        private readonly Image image;

        /// <summary>
        /// A file that can't be read leaves the node without a picture: it is drawn as an empty 100 x 100 frame. The
        /// callers join paths with '\', which libgdiplus does not map (MONO_IOMAP covers only managed file calls).
        /// </summary>
        public BitmapNode(string fileName)
        {
            if (File.Exists(fileName))
            {
                using (Image file = Image.FromFile(fileName.Replace('\\', Path.DirectorySeparatorChar)))
                    image = new Bitmap(file);
            }
            Init();
        }

        public BitmapNode(Bitmap bitmap)
        {
            image = bitmap;
            Init();
        }

        public BitmapNode(Stream stream)
        {
            if (stream != null)
                image = new Bitmap(stream);
            Init();
        }

        private void Init()
        {
            size = image != null ? new SizeF(image.Width, image.Height) : new SizeF(100f, 100f);
        }

        internal override void Draw(Graphics g)
        {
            RectangleF b = LocalBounds;
            if (image != null)
                g.DrawImage(image, b);
            else
                g.DrawRectangle(Pens.Gray, b.X, b.Y, b.Width, b.Height);
            base.Draw(g);
        }
    }

    /// <summary>A straight line from its tail (first point) to its head (second point).</summary>
    public class Line : PathNode
    {
        internal readonly PointF[] points;  // in the line's local frame

        public Line(PointF pt1, PointF pt2)
        {
            points = new[] { pt1, pt2 };
            TailEndPoint = new EndPoint(this, 0);
            HeadEndPoint = new EndPoint(this, 1);
        }

        public EndPoint HeadEndPoint { get; }
        public EndPoint TailEndPoint { get; }
        public Decorator HeadDecorator { get; } = new Decorator();

        /// <summary>How far from the line a point still hits it.</summary>
        public float LineHitTestPadding { get; set; }

        internal override RectangleF LocalBounds { get { return BoundsOf(points); } }

        /// <summary>Stretches the line about its pin point.</summary>
        public override void SetSize(SizeF newSize, MeasureUnits units)
        {
            RectangleF b = LocalBounds;
            PointF pin = PinLocal;
            float sx = b.Width == 0f ? 1f : newSize.Width / b.Width;
            float sy = b.Height == 0f ? 1f : newSize.Height / b.Height;
            for (int i = 0; i < points.Length; i++)
                points[i] = new PointF(pin.X + (points[i].X - pin.X) * sx, pin.Y + (points[i].Y - pin.Y) * sy);
            Changed();
        }

        internal override bool HitLocal(PointF p)
        {
            float tolerance = Math.Max(LineHitTestPadding, LineStyle.LineWidth / 2f + 3f);
            PointF a = points[0], b = points[1];
            float dx = b.X - a.X, dy = b.Y - a.Y;
            float lengthSquared = dx * dx + dy * dy;
            float t = lengthSquared == 0f ? 0f : Math.Max(0f, Math.Min(1f, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared));
            float ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return ex * ex + ey * ey <= tolerance * tolerance;
        }

        internal override void Draw(Graphics g)
        {
            if (ShadowStyle.Visible)
                using (Pen shadow = new Pen(ShadowStyle.Color, Math.Max(LineStyle.LineWidth, 1f)))
                    g.DrawLine(shadow, points[0].X + ShadowStyle.OffsetX, points[0].Y + ShadowStyle.OffsetY,
                        points[1].X + ShadowStyle.OffsetX, points[1].Y + ShadowStyle.OffsetY);
            using (Pen pen = LineStyle.CreatePen())
                g.DrawLine(pen, points[0], points[1]);
            SizeF d = HeadDecorator.Size;
            if (!d.IsEmpty)
            {
                RectangleF dot = new RectangleF(points[1].X - d.Width / 2f, points[1].Y - d.Height / 2f, d.Width, d.Height);
                if (!HeadDecorator.FillStyle.Color.IsEmpty)
                    using (Brush brush = new SolidBrush(HeadDecorator.FillStyle.Color))
                        g.FillEllipse(brush, dot);
                using (Pen pen = new Pen(HeadDecorator.LineStyle.LineColor))
                    g.DrawEllipse(pen, dot);
            }
            base.Draw(g);
        }
    }

    /// <summary>One end of a line; Location is in the line's parent frame.</summary>
    public class EndPoint
    {
        private readonly Line line;
        private readonly int index;

        internal EndPoint(Line line, int index)
        {
            this.line = line;
            this.index = index;
        }

        public PointF Location
        {
            get { return line.ToParent(line.points[index]); }
            set { line.points[index] = line.FromParent(value); line.Changed(); }
        }

        public bool AllowMoveX { get; set; } = true;
        public bool AllowMoveY { get; set; } = true;
    }

    public class Group : Node, ICompositeNode
    {
        public Group()
        {
            Nodes = new NodeCollection(this);
        }

        public NodeCollection Nodes { get; }
        public LabelCollection Labels { get; } = new LabelCollection();
        public bool EnableCentralPort { get; set; }
        public GroupNodePositions GroupNodePosition { get; set; }

        public int AppendChild(Node child) { return Nodes.Add(child); }

        internal override LabelCollection NodeLabels { get { return Labels; } }

        /// <summary>The union of the children's bounds.</summary>
        internal override RectangleF LocalBounds
        {
            get { return BoundsOf(Nodes.SelectMany(n => Corners(n.BoundingRectangle))); }
        }

        internal override bool HitLocal(PointF p)
        {
            return Nodes.Any(n => n.Visible && n.ContainsPoint(p));
        }

        internal override void Draw(Graphics g)
        {
            foreach (Node child in Nodes)
                child.Paint(g);
            DrawLabels(g, Labels, LocalBounds);
        }
    }

    public enum GroupNodePositions { LeftTop, Left }

    public class Label
    {
        public string Text { get; set; }
        public FontStyle FontStyle { get; } = new FontStyle();
        public ColorStyle FontColorStyle { get; } = new ColorStyle();
        public Position Position { get; set; }
        public bool ReadOnly { get; set; }
    }

    public enum Position { Bottom }
    public enum Positions { TopLeft, TopCenter, BottomRight }

    public class LabelCollection : CollectionBase
    {
        public Label this[int index] { get { return (Label)List[index]; } }
        public int Add(Label label) { return List.Add(label); }
    }

    public class CollectionEx : CollectionBase
    {
        public bool IsEmpty { get { return Count == 0; } }
    }

    /// <summary>
    /// The children of a model or group (the owner), or a plain list such as the selection. Adding to an owned collection moves the
    /// node there and names it after its type if it has no name; removing asks the model's NodeCollectionChanging first, which may veto.
    /// </summary>
    public class NodeCollection : CollectionEx, IEnumerable<Node>
    {
        private static int nameCount;
        private readonly ICompositeNode owner;
        internal Action changed;

        public NodeCollection() { }

        internal NodeCollection(ICompositeNode owner)
        {
            this.owner = owner;
        }

        public Node First { get { return Count > 0 ? (Node)InnerList[0] : null; } }

        public Node FindNodeByName(string name)
        {
            return this.FirstOrDefault(n => n.Name == name);
        }

        public int Add(Node node) { return List.Add(node); }

        public bool Contains(Node node) { return InnerList.Contains(node); }

        public void Remove(Node node)
        {
            if (!InnerList.Contains(node))
                return;
            Model model = Model;
            if (model != null)
            {
                CollectionExEventArgs args = new CollectionExEventArgs(CollectionExChangeType.Remove, node);
                model.EventSink.OnNodeCollectionChanging(args);
                if (args.Cancel)
                    return;
            }
            List.Remove(node);
        }

        public new IEnumerator<Node> GetEnumerator() { return InnerList.Cast<Node>().GetEnumerator(); }

        internal Node this[int index] { get { return (Node)InnerList[index]; } }
        internal int IndexOf(Node node) { return InnerList.IndexOf(node); }
        internal void Insert(int index, Node node) { List.Insert(index, node); }

        internal void Move(Node node, int index)
        {
            InnerList.Remove(node);
            InnerList.Insert(Math.Max(0, Math.Min(index, InnerList.Count)), node);
            OnChanged();
        }

        private Model Model
        {
            get { return owner as Model ?? (owner as Node)?.RootModel; }
        }

        private void OnChanged()
        {
            changed?.Invoke();
            Model?.OnChanged();
        }

        protected override void OnInsert(int index, object value)
        {
            Node node = (Node)value;
            if (owner == null)
                return;
            if (node.Parent != null && node.Parent != owner)
                node.Siblings?.InnerList.Remove(node);
            node.Parent = owner;
            if (string.IsNullOrEmpty(node.Name))
                node.Name = node.GetType().Name + ++nameCount;
        }

        protected override void OnInsertComplete(int index, object value) { OnChanged(); }

        protected override void OnRemoveComplete(int index, object value)
        {
            if (owner != null)
                ((Node)value).Parent = null;
            OnChanged();
        }

        protected override void OnClear()
        {
            if (owner != null)
                foreach (Node node in InnerList)
                    node.Parent = null;
        }

        protected override void OnClearComplete() { OnChanged(); }
    }

    public class EditStyle
    {
        public bool AllowMoveX { get; set; } = true;
        public bool AllowMoveY { get; set; } = true;
        public bool AllowSelect { get; set; } = true;
        public bool AllowRotate { get; set; } = true;
        public bool AllowChangeWidth { get; set; } = true;
        public bool AllowChangeHeight { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public bool HideRotationHandle { get; set; }
        public bool HidePinPoint { get; set; }
        public HandleEditMode DefaultHandleEditMode { get; set; }
    }

    public enum HandleEditMode { Resize }

    public class LineStyle
    {
        public float LineWidth { get; set; } = 1f;
        public Color LineColor { get; set; } = Color.Black;
        public DashStyle DashStyle { get; set; }
        public float[] DashPattern { get; set; }

        internal Pen CreatePen()
        {
            return new Pen(LineColor, Math.Max(LineWidth, 1f)) { DashStyle = DashStyle == DashStyle.Custom ? DashStyle.Solid : DashStyle };
        }
    }

    public class FillStyle { public Color Color { get; set; } }

    public class ShadowStyle
    {
        public bool Visible { get; set; }
        public Color Color { get; set; } = Color.Gray;
        public Color ForeColor { get; set; }
        public float OffsetX { get; set; } = 2f;
        public float OffsetY { get; set; } = 2f;
    }

    public class FontStyle
    {
        public float Size { get; set; } = 8f;
        public string Family { get; set; } = "Arial";
        public bool Bold { get; set; }

        internal Font CreateFont()
        {
            return new Font(Family, Size, Bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, GraphicsUnit.Point);
        }
    }

    public class ColorStyle { public Color Color { get; set; } = Color.Black; }

    public class BackgroundStyle
    {
        public PathGradientBrushStyle PathBrushStyle { get; set; }
        public Color Color { get; set; }
    }

    public enum PathGradientBrushStyle { Rectangle }

    /// <summary>The mark at a line's head, drawn when Size is set.</summary>
    public class Decorator
    {
        public SizeF Size { get; set; }
        public LineStyle LineStyle { get; } = new LineStyle();
        public FillStyle FillStyle { get; } = new FillStyle();
        public DecoratorShape DecoratorShape { get; set; }
    }

    public enum DecoratorShape { Ellipse }

    public class PageSize
    {
        public PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public string DisplayName { get; set; }
        public float Height { get; set; }
        public float Width { get; set; }
    }

    public class PageScale
    {
        public string DisplayName { get; set; }
        public float Height { get; set; }
        public float Width { get; set; }
    }

    public enum AlignmentType { None, SelectedNodes }

    /// <summary>The diagram's document: its top-level nodes, drawn in order, and the events about them.</summary>
    public class Model : Component, ICompositeNode, ISupportInitialize
    {
        private int updating;
        private PageSize documentSize = new PageSize(800f, 600f);

        public Model()
        {
            Nodes = new NodeCollection(this);
        }

        public Model(IContainer container) : this()
        {
            container.Add(this);
        }

        public void BeginInit() { }
        public void EndInit() { }

        public NodeCollection Nodes { get; }
        public int ChildCount { get { return Nodes.Count; } }
        public ModelEventSink EventSink { get; } = new ModelEventSink();

        public int AppendChild(Node child) { return Nodes.Add(child); }
        public void InsertChild(Node child, int index) { Nodes.Insert(index, child); }
        public int GetChildIndex(Node child) { return Nodes.IndexOf(child); }
        public void Clear() { Nodes.Clear(); }

        /// <summary>Views repaint once at EndUpdate instead of at each change.</summary>
        public void BeginUpdate() { updating++; }

        public void EndUpdate()
        {
            if (updating > 0)
                updating--;
            OnChanged();
        }

        public AlignmentType AlignmentType { get; set; }
        public BackgroundStyle BackgroundStyle { get; } = new BackgroundStyle();
        public bool BoundaryConstraintsEnabled { get; set; }
        public PageScale DocumentScale { get; } = new PageScale();
        public PageSize DocumentSize
        {
            get { return documentSize; }
            set { documentSize = value; OnChanged(); }
        }

        public bool LineBridgingEnabled { get; set; }
        public bool LineRoutingEnabled { get; set; }
        public LineStyle LineStyle { get; } = new LineStyle();
        public SizeF LogicalSize { get; set; }
        public Padding Padding { get; set; }
        public ShadowStyle ShadowStyle { get; } = new ShadowStyle();
        public bool SizeToContent { get; set; }

        internal event EventHandler Changed;

        internal void OnChanged()
        {
            if (updating == 0)
                Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ModelEventSink
    {
        public event CollectionExEventHandler NodeCollectionChanging;
        public event PinPointChangedEventHandler PinPointChanged;

        internal void OnNodeCollectionChanging(CollectionExEventArgs e) { NodeCollectionChanging?.Invoke(e); }
        internal void OnPinPointChanged(PinPointChangedEventArgs e) { PinPointChanged?.Invoke(e); }
    }

    public enum CollectionExChangeType { Remove }

    public class CollectionExEventArgs : EventArgs
    {
        internal CollectionExEventArgs(CollectionExChangeType changeType, object element)
        {
            ChangeType = changeType;
            Element = element;
        }

        public CollectionExChangeType ChangeType { get; }
        public object Element { get; }
        public bool Cancel { get; set; }
    }

    public delegate void CollectionExEventHandler(CollectionExEventArgs evtArgs);

    public class PinPointChangedEventArgs : EventArgs
    {
        internal PinPointChangedEventArgs(Node node) { NodeAffected = node; }
        public Node NodeAffected { get; }
    }

    public delegate void PinPointChangedEventHandler(PinPointChangedEventArgs evtArgs);
}
