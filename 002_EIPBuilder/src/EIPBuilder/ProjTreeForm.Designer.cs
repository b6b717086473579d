namespace EIPBuilder
{
    partial class ProjTreeForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjTreeForm));
            this.projTreeView = new System.Windows.Forms.TreeView();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteTheStationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripEcat = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.contextMenuStripEcat.SuspendLayout();
            this.SuspendLayout();
            // 
            // projTreeView
            // 
            resources.ApplyResources(this.projTreeView, "projTreeView");
            this.projTreeView.Name = "projTreeView";
            this.projTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.projTreeView_AfterSelect);
            this.projTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.projTreeView_NodeMouseClick);
            this.projTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.projTreeView_NodeMouseDoubleClick);
            this.projTreeView.DoubleClick += new System.EventHandler(this.projTreeView_DoubleClick);
            this.projTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.projTreeView_KeyDown);
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "");
            this.imageList2.Images.SetKeyName(1, "");
            this.imageList2.Images.SetKeyName(2, "");
            this.imageList2.Images.SetKeyName(3, "");
            this.imageList2.Images.SetKeyName(4, "");
            // 
            // contextMenuStrip1
            // 
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteTheStationToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            // 
            // deleteTheStationToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteTheStationToolStripMenuItem, "deleteTheStationToolStripMenuItem");
            this.deleteTheStationToolStripMenuItem.Name = "deleteTheStationToolStripMenuItem";
            this.deleteTheStationToolStripMenuItem.Click += new System.EventHandler(this.deleteTheStationToolStripMenuItem_Click);
            // 
            // contextMenuStripEcat
            // 
            resources.ApplyResources(this.contextMenuStripEcat, "contextMenuStripEcat");
            this.contextMenuStripEcat.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem});
            this.contextMenuStripEcat.Name = "contextMenuStripEcat";
            this.contextMenuStripEcat.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripEcat_Opening);
            // 
            // deleteToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            this.cultureManager1.UICultureChanged += new Infralution.Localization.CultureManager.CultureChangedHandler(this.cultureManager1_UICultureChanged);
            // 
            // ProjTreeForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.projTreeView);
            this.MaximizeBox = false;
            this.Name = "ProjTreeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.contextMenuStrip1.ResumeLayout(false);
            this.contextMenuStripEcat.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Infralution.Localization.CultureManager cultureManager1;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem deleteTheStationToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripEcat;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.TreeView projTreeView;
    }
}
