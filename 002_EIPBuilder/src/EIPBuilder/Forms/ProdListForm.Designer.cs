namespace EIPBuilder.Forms
{
    partial class ProdListForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProdListForm));
            this.treeView_Product = new System.Windows.Forms.TreeView();
            this.searchControl = new System.Windows.Forms.TextBox();
            this.labelControl_Selected = new DevExpress.XtraEditors.LabelControl();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.SuspendLayout();
            // 
            // treeView_Product
            // 
            this.treeView_Product.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView_Product.HideSelection = false;
            this.treeView_Product.Name = "treeView_Product";
            this.treeView_Product.ShowNodeToolTips = true;
            this.treeView_Product.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_Product_ItemDrag);
            this.treeView_Product.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_Product_MouseDown);
            this.treeView_Product.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView_Product_MouseMove);
            this.treeView_Product.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_Product_NodeMouseDoubleClick);
            // 
            // searchControl
            // 
            this.searchControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.searchControl.Name = "searchControl";
            this.searchControl.TextChanged += new System.EventHandler(this.searchControl_TextChanged);
            // 
            // labelControl_Selected
            // 
            this.labelControl_Selected.AutoSize = false;
            this.labelControl_Selected.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelControl_Selected.Height = 20;
            this.labelControl_Selected.Name = "labelControl_Selected";
            this.labelControl_Selected.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            // 
            // ProdListForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(260, 500);
            this.Controls.Add(this.treeView_Product);
            this.Controls.Add(this.searchControl);
            this.Controls.Add(this.labelControl_Selected);
            this.Name = "ProdListForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TreeView treeView_Product;
        private System.Windows.Forms.TextBox searchControl;
        private DevExpress.XtraEditors.LabelControl labelControl_Selected;
        private Infralution.Localization.CultureManager cultureManager1;
    }
}
