namespace EIPBuilder.MessageWindow
{
    partial class OutputMsgForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Infralution.Localization.CultureManager cultureManager;
        private System.Windows.Forms.ImageList imageList;
        private DevExpress.XtraTreeList.TreeList treeList;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_No;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Description;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Location;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Category;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Hint;
        private DevExpress.XtraBars.Bar bar_tool;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarManager barManager;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.BarCheckItem barCheckItem_Error;
        private DevExpress.XtraBars.BarCheckItem barCheckItem_Warning;
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit repositoryItemPictureEdit;
        private DevExpress.XtraBars.BarCheckItem barCheckItem_Information;
        private DevExpress.XtraBars.BarCheckItem barCheckItem1;
        private DevExpress.XtraBars.BarCheckItem barCheckItem2;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem clearnAllMessagesToolStripMenuItem;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Time;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutputMsgForm));
            this.cultureManager = new Infralution.Localization.CultureManager();
            this.imageList = new System.Windows.Forms.ImageList();
            this.treeList = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumn_No = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Description = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Location = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Category = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Time = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Hint = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            this.clearnAllMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.repositoryItemPictureEdit = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            this.bar_tool = new DevExpress.XtraBars.Bar();
            this.barManager = new DevExpress.XtraBars.BarManager();
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.barCheckItem_Error = new DevExpress.XtraBars.BarCheckItem();
            this.barCheckItem_Warning = new DevExpress.XtraBars.BarCheckItem();
            this.barCheckItem_Information = new DevExpress.XtraBars.BarCheckItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            this.barCheckItem1 = new DevExpress.XtraBars.BarCheckItem();
            this.barCheckItem2 = new DevExpress.XtraBars.BarCheckItem();
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            this.SuspendLayout();
            // 
            // cultureManager
            // 
            this.cultureManager.ManagedControl = this;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            // 
            // treeList
            // 
            this.treeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn_No,
            this.treeListColumn_Description,
            this.treeListColumn_Location,
            this.treeListColumn_Category,
            this.treeListColumn_Hint,
            this.treeListColumn_Time});
            this.treeList.ContextMenuStrip = this.contextMenuStrip;
            this.treeList.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.treeList, "treeList");
            this.treeList.Name = "treeList";
            this.treeList.OptionsCustomization.AllowBandMoving = false;
            this.treeList.OptionsCustomization.AllowBandResizing = false;
            this.treeList.OptionsCustomization.AllowColumnMoving = false;
            this.treeList.OptionsCustomization.AllowQuickHideColumns = false;
            this.treeList.OptionsCustomization.ShowBandsInCustomizationForm = false;
            this.treeList.OptionsMenu.EnableColumnMenu = false;
            this.treeList.OptionsMenu.EnableFooterMenu = false;
            this.treeList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemPictureEdit});
            // 
            // treeListColumn_No
            // 
            resources.ApplyResources(this.treeListColumn_No, "treeListColumn_No");
            this.treeListColumn_No.FieldName = "No.";
            this.treeListColumn_No.Name = "treeListColumn_No";
            this.treeListColumn_No.OptionsColumn.AllowEdit = false;
            this.treeListColumn_No.OptionsColumn.ReadOnly = true;
            // 
            // treeListColumn_Description
            // 
            resources.ApplyResources(this.treeListColumn_Description, "treeListColumn_Description");
            this.treeListColumn_Description.FieldName = "Description";
            this.treeListColumn_Description.Name = "treeListColumn_Description";
            this.treeListColumn_Description.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Description.OptionsColumn.ReadOnly = true;
            // 
            // treeListColumn_Location
            // 
            resources.ApplyResources(this.treeListColumn_Location, "treeListColumn_Location");
            this.treeListColumn_Location.FieldName = "Location";
            this.treeListColumn_Location.Name = "treeListColumn_Location";
            this.treeListColumn_Location.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Location.OptionsColumn.ReadOnly = true;
            // 
            // treeListColumn_Category
            // 
            resources.ApplyResources(this.treeListColumn_Category, "treeListColumn_Category");
            this.treeListColumn_Category.FieldName = "Category";
            this.treeListColumn_Category.Name = "treeListColumn_Category";
            this.treeListColumn_Category.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Category.OptionsColumn.ReadOnly = true;
            // 
            // treeListColumn_Time
            // 
            resources.ApplyResources(this.treeListColumn_Time, "treeListColumn_Time");
            this.treeListColumn_Time.FieldName = "Time";
            this.treeListColumn_Time.Name = "treeListColumn_Time";
            this.treeListColumn_Time.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Time.OptionsColumn.ReadOnly = true;
            // 
            // treeListColumn_Hint
            // 
            resources.ApplyResources(this.treeListColumn_Hint, "treeListColumn_Hint");
            this.treeListColumn_Hint.FieldName = "Hint";
            this.treeListColumn_Hint.Name = "treeListColumn_Hint";
            this.treeListColumn_Hint.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Hint.OptionsColumn.ReadOnly = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearnAllMessagesToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            // 
            // clearnAllMessagesToolStripMenuItem
            // 
            this.clearnAllMessagesToolStripMenuItem.Name = "clearnAllMessagesToolStripMenuItem";
            resources.ApplyResources(this.clearnAllMessagesToolStripMenuItem, "clearnAllMessagesToolStripMenuItem");
            this.clearnAllMessagesToolStripMenuItem.Click += new System.EventHandler(this.clearnAllMessagesToolStripMenuItem_Click);
            // 
            // repositoryItemPictureEdit
            // 
            this.repositoryItemPictureEdit.Name = "repositoryItemPictureEdit";
            // 
            // bar_tool
            // 
            this.bar_tool.BarName = "Tools";
            this.bar_tool.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.bar_tool.DockCol = 0;
            this.bar_tool.DockRow = 0;
            this.bar_tool.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar_tool.OptionsBar.AllowQuickCustomization = false;
            this.bar_tool.OptionsBar.DisableClose = true;
            this.bar_tool.OptionsBar.DrawDragBorder = false;
            this.bar_tool.OptionsBar.UseWholeRow = true;
            resources.ApplyResources(this.bar_tool, "bar_tool");
            // 
            // barManager
            // 
            this.barManager.AllowCustomization = false;
            this.barManager.AllowMoveBarOnToolbar = false;
            this.barManager.AllowQuickCustomization = false;
            this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1});
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.Form = this;
            this.barManager.Images = this.imageList;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barCheckItem_Error,
            this.barCheckItem_Warning,
            this.barCheckItem_Information,
            this.barButtonItem1});
            this.barManager.MaxItemId = 9;
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItem_Error),
            new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItem_Warning),
            new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItem_Information)});
            this.bar1.OptionsBar.AllowQuickCustomization = false;
            this.bar1.OptionsBar.DisableClose = true;
            this.bar1.OptionsBar.DisableCustomization = true;
            this.bar1.OptionsBar.DrawDragBorder = false;
            this.bar1.OptionsBar.UseWholeRow = true;
            resources.ApplyResources(this.bar1, "bar1");
            this.bar1.Visible = false;
            // 
            // barCheckItem_Error
            // 
            resources.ApplyResources(this.barCheckItem_Error, "barCheckItem_Error");
            this.barCheckItem_Error.Enabled = false;
            this.barCheckItem_Error.Id = 5;
            this.barCheckItem_Error.ImageIndex = 0;
            this.barCheckItem_Error.Name = "barCheckItem_Error";
            this.barCheckItem_Error.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // barCheckItem_Warning
            // 
            resources.ApplyResources(this.barCheckItem_Warning, "barCheckItem_Warning");
            this.barCheckItem_Warning.Enabled = false;
            this.barCheckItem_Warning.Id = 6;
            this.barCheckItem_Warning.ImageIndex = 1;
            this.barCheckItem_Warning.Name = "barCheckItem_Warning";
            this.barCheckItem_Warning.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // barCheckItem_Information
            // 
            resources.ApplyResources(this.barCheckItem_Information, "barCheckItem_Information");
            this.barCheckItem_Information.Enabled = false;
            this.barCheckItem_Information.Id = 7;
            this.barCheckItem_Information.ImageIndex = 2;
            this.barCheckItem_Information.Name = "barCheckItem_Information";
            this.barCheckItem_Information.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            resources.ApplyResources(this.barDockControlTop, "barDockControlTop");
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            resources.ApplyResources(this.barDockControlBottom, "barDockControlBottom");
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            resources.ApplyResources(this.barDockControlLeft, "barDockControlLeft");
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            resources.ApplyResources(this.barDockControlRight, "barDockControlRight");
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.Id = 8;
            this.barButtonItem1.Name = "barButtonItem1";
            // 
            // barCheckItem1
            // 
            this.barCheckItem1.Enabled = false;
            this.barCheckItem1.Id = 6;
            this.barCheckItem1.ImageIndex = 1;
            this.barCheckItem1.Name = "barCheckItem1";
            this.barCheckItem1.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // barCheckItem2
            // 
            this.barCheckItem2.Enabled = false;
            this.barCheckItem2.Id = 6;
            this.barCheckItem2.ImageIndex = 1;
            this.barCheckItem2.Name = "barCheckItem2";
            this.barCheckItem2.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // OutputMsgForm
            // 
            this.Appearance.Options.UseFont = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeList);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "OutputMsgForm";
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
