using Syncfusion.Windows.Forms.Diagram;

namespace ECATBuilder
{
    partial class EcatCouplerDiagram
    {
        private System.ComponentModel.IContainer components = null;
        private Syncfusion.Windows.Forms.Diagram.Controls.Diagram diagram;
        private Syncfusion.Windows.Forms.Diagram.Model model;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem removeSlaveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Syncfusion.Windows.Forms.Diagram.Binding binding1 = new Syncfusion.Windows.Forms.Diagram.Binding();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EcatCouplerDiagram));
            this.diagram = new Syncfusion.Windows.Forms.Diagram.Controls.Diagram(this.components);
            this.model = new Syncfusion.Windows.Forms.Diagram.Model(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeSlaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.diagram)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.model)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // diagram
            // 
            this.diagram.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
            binding1.DefaultConnector = null;
            binding1.DefaultNode = null;
            binding1.Diagram = this.diagram;
            binding1.Id = null;
            binding1.Label = ((System.Collections.Generic.List<string>)(resources.GetObject("binding1.Label")));
            binding1.ParentId = null;
            this.diagram.Binding = binding1;
            this.diagram.Controller.Constraint = Syncfusion.Windows.Forms.Diagram.Constraints.PageBounds | Syncfusion.Windows.Forms.Diagram.Constraints.NegativeQuadrant;
            this.diagram.Controller.PasteOffset = new System.Drawing.SizeF(10F, 10F);
            resources.ApplyResources(this.diagram, "diagram");
            this.diagram.ForeColor = System.Drawing.Color.FromArgb(32, 31, 53);
            this.diagram.LayoutManager = null;
            this.diagram.Model = this.model;
            this.diagram.Name = "diagram";
            this.diagram.ScrollVirtualBounds = ((System.Drawing.RectangleF)(resources.GetObject("diagram.ScrollVirtualBounds")));
            this.diagram.SmartSizeBox = false;
            this.diagram.View.BackgroundColor = System.Drawing.Color.FromArgb(235, 236, 239);
            this.diagram.View.ClientRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.diagram.View.Controller = this.diagram.Controller;
            this.diagram.View.Grid.MinPixelSpacing = 4F;
            this.diagram.View.ScrollVirtualBounds = ((System.Drawing.RectangleF)(resources.GetObject("resource.ScrollVirtualBounds")));
            this.diagram.View.ZoomType = Syncfusion.Windows.Forms.Diagram.ZoomType.Center;
            this.diagram.KeyUp += new System.Windows.Forms.KeyEventHandler(this.diagram_KeyUp);
            this.diagram.MouseDown += new System.Windows.Forms.MouseEventHandler(this.diagram_MouseDown);
            this.diagram.MouseMove += new System.Windows.Forms.MouseEventHandler(this.diagram_MouseMove);
            this.diagram.MouseUp += new System.Windows.Forms.MouseEventHandler(this.diagram_MouseUp);
            // 
            // model
            // 
            this.model.AlignmentType = AlignmentType.SelectedNodes;
            this.model.BackgroundStyle.PathBrushStyle = Syncfusion.Windows.Forms.Diagram.PathGradientBrushStyle.Rectangle;
            this.model.BoundaryConstraintsEnabled = false;
            this.model.DocumentScale.DisplayName = "No Scale";
            this.model.DocumentScale.Height = 1F;
            this.model.DocumentScale.Width = 1F;
            this.model.DocumentSize.DisplayName = "SameAsPrinter";
            this.model.DocumentSize.Height = 566.9291F;
            this.model.DocumentSize.Width = 396.8504F;
            this.model.LineBridgingEnabled = true;
            this.model.LineRoutingEnabled = true;
            this.model.LineStyle.DashPattern = null;
            this.model.LineStyle.LineColor = System.Drawing.Color.Black;
            this.model.LogicalSize = new System.Drawing.SizeF(396.8504F, 566.9291F);
            this.model.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.model.ShadowStyle.Color = System.Drawing.Color.FromArgb(128, 105, 105, 105);
            this.model.ShadowStyle.ForeColor = System.Drawing.Color.FromArgb(128, 105, 105, 105);
            this.model.SizeToContent = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeSlaveToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // removeSlaveToolStripMenuItem
            // 
            this.removeSlaveToolStripMenuItem.Name = "removeSlaveToolStripMenuItem";
            resources.ApplyResources(this.removeSlaveToolStripMenuItem, "removeSlaveToolStripMenuItem");
            this.removeSlaveToolStripMenuItem.Click += new System.EventHandler(this.removeSlaveToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // EcatCouplerDiagram
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.diagram);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "EcatCouplerDiagram";
            this.Load += new System.EventHandler(this.EcatCouplerDiagram_Load);
            ((System.ComponentModel.ISupportInitialize)(this.diagram)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.model)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
