/*
 * Shows checking messages in a DevExpress tree list, with three toolbar check buttons that filter
 * rows by type (error, warning, information) and show a count for each type. AddMessages and
 * ClearAllMessages queue themselves onto the UI thread with BeginInvoke when called from another
 * thread, then keep MessagesList and the tree nodes in step and call UpdateCount to refresh button
 * captions, enabled states and checked states. The button handlers save the user's choice in the
 * *BtnState fields and hide or show rows by matching the text of the Type column. Double-clicking
 * a row looks up its message and passes it to that message's Owner.
 */
using DevExpress.XtraBars;
using DevExpress.XtraTreeList.Nodes;
using Resource.Resx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EIPBuilder.MessageWindow
{
    /// <summary>
    /// Message window form; MessagesList maps each tree node to the message it displays, and that
    /// map is the source for counts and double-click lookups.
    /// </summary>
    public class CheckingMsgForm : DevExpress.XtraEditors.XtraForm, ICheckingMsg_Subject
    {
        #region Members
        /// <summary>
        /// Observer object.
        /// </summary>
        private List<ICheckingMsg_Observer> Observers = new List<ICheckingMsg_Observer>();

        /// <summary>
        /// Message could display in this grid.
        /// </summary>
        private Dictionary<TreeListNode, CheckingMessage> MessagesList = new Dictionary<TreeListNode, CheckingMessage>();

        /// <summary>
        /// Error Message Button Checked State.
        /// </summary>
        private bool ErrorBtnState = true;

        /// <summary>
        /// Warning Message Button Checked State.
        /// </summary>
        private bool WarningBtnState = true;

        /// <summary>
        /// Information Message Button Checked State.
        /// </summary>
        private bool InformationBtnState = true;
        #endregion

        #region CTOR
        public CheckingMsgForm()
        {
            // Builds the tree list, toolbar and culture manager; the three filter buttons start
            // disabled until UpdateCount finds messages of their type.
            InitializeComponent();
        }
        #endregion

        #region Function
        /// <summary>
        /// Call when UI changed, update all label by different UI language.
        /// </summary>
        /// <param name="newCulture"></param>
        private void cultureManager_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
            // Button captions come from MultiLanguage strings, so recomputing the counts also
            // rewrites the captions in the new UI language.
            this.UpdateCount();
        }

        /// <summary>
        /// Adds a batch of messages as new top rows. Off the UI thread it queues itself and returns
        /// true at once, before anything is added, so a null list passed from another thread still
        /// returns true here and the queued call returns false. On the UI thread a null list
        /// returns false.
        /// </summary>
        public bool AddMessages(List<CheckingMessage> messages)
        {
            if (this.treeList.InvokeRequired)
            {
                Func<List<CheckingMessage>, bool> d = new Func<List<CheckingMessage>, bool>(this.AddMessages);
                this.BeginInvoke(d,
                    new object[] { messages });
                return true;
            }

            if (messages == null)
            {
                return false;
            }

            // Suspends repainting while the batch is appended; EndUpdate below redraws once.
            this.treeList.BeginUpdate();
            foreach (CheckingMessage checkingMessage in messages)
            {
                TreeListNode treeListNode = null;

                if (checkingMessage.MsgType == CheckingMessage.MessageType.Error)
                {
                    // Row values follow the column order: No., icon, Description, Location,
                    // Category, Hint, Type. The number is MessagesList.Count + 1, so with 4
                    // messages already listed the next gets 5. The image index (0, 1, 2) matches
                    // the button ImageIndex, and Type stores the enum value as text (Error "0")
                    // that ShowMessagesOfType compares against.
                    treeListNode = this.treeList.AppendNode(new object[] { MessagesList.Count + 1, imageList.Images[0], checkingMessage.Description, checkingMessage.Location, checkingMessage.Category, checkingMessage.Hint, ((int)checkingMessage.MsgType).ToString() }, null);
                    // The row is visible only if this type's button is checked at the moment it is
                    // added.
                    treeListNode.Visible = this.barCheckItem_Error.Checked;
                }
                else if (checkingMessage.MsgType == CheckingMessage.MessageType.Warning)
                {
                    treeListNode = this.treeList.AppendNode(new object[] { MessagesList.Count + 1, imageList.Images[1], checkingMessage.Description, checkingMessage.Location, checkingMessage.Category, checkingMessage.Hint, ((int)checkingMessage.MsgType).ToString() }, null);
                    treeListNode.Visible = this.barCheckItem_Warning.Checked;
                }
                else if (checkingMessage.MsgType == CheckingMessage.MessageType.Information)
                {
                    treeListNode = this.treeList.AppendNode(new object[] { MessagesList.Count + 1, imageList.Images[2], checkingMessage.Description, checkingMessage.Location, checkingMessage.Category, checkingMessage.Hint, ((int)checkingMessage.MsgType).ToString() }, null);
                    treeListNode.Visible = this.barCheckItem_Information.Checked;
                }
                else
                {
                    // A value outside the three enum members (for example an int cast) gets a
                    // message box and no node or map entry.
                    DevExpress.XtraEditors.XtraMessageBox.Show("Bug Undefine Error Type");
                    continue;
                }

                // Moving each new node to index 0 puts the newest message on top while the No.
                // column keeps insertion order; after adding three messages the top row shows 3.
                treeList.SetNodeIndex(treeListNode, 0);
                // The node is the key, so the double-click handler can find the message from the
                // focused node.
                this.MessagesList.Add(treeListNode, checkingMessage);
            }
            this.treeList.EndUpdate();
            // Counts and button states are recomputed once per batch, not per message.
            this.UpdateCount();

            // True means the batch was processed on the UI thread.
            return true;
        }

        /// <summary>
        /// Clear all messages
        /// </summary>
        public void ClearAllMessages()
        {
            // Same UI-thread marshalling as AddMessages; from another thread the clear happens
            // later.
            if (this.treeList.InvokeRequired)
            {
                this.BeginInvoke(new Action(this.ClearAllMessages));
                return;
            }

            // The map and the nodes are cleared together, so counts drop to zero and numbering
            // restarts at 1.
            MessagesList.Clear();
            treeList.Nodes.Clear();
            UpdateCount();
        }

        /// <summary>
        /// Update error/warning/information count in bar button
        /// </summary>
        public void UpdateCount()
        {
            // Resizes the number and icon columns to fit their current contents.
            treeListColumn_No.BestFit();
            treeListColumn_Icon.BestFit();

            // With no messages every button is disabled, unchecked and shows 0; the code below
            // still runs and reaches the same result, because every count is 0.
            if (MessagesList.Count == 0)
            {
                barCheckItem_Error.Enabled = false;
                barCheckItem_Warning.Enabled = false;
                barCheckItem_Information.Enabled = false;
                barCheckItem_Error.Checked = false;
                barCheckItem_Warning.Checked = false;
                barCheckItem_Information.Checked = false;

                barCheckItem_Error.Caption = "0 " + MultiLanguage.GetString("MessageWindow", "ERROR");
                barCheckItem_Warning.Caption = "0 " + MultiLanguage.GetString("MessageWindow", "WARNING");
                barCheckItem_Information.Caption = "0 " + MultiLanguage.GetString("MessageWindow", "INFO");
            }

            // Counts are taken from MessagesList, so hidden rows are counted too.
            int errorCount = MessagesList.Count(x => x.Value.MsgType == CheckingMessage.MessageType.Error);
            int warningCount = MessagesList.Count(x => x.Value.MsgType == CheckingMessage.MessageType.Warning);
            int informationCount = MessagesList.Count(x => x.Value.MsgType == CheckingMessage.MessageType.Information);

            // A disabled button (no errors until now) is enabled and checked so new errors show;
            // an already enabled button gets back the last state the user chose, so errors the
            // user hid stay hidden when more arrive.
            if (errorCount > 0)
            {
                if (!barCheckItem_Error.Enabled)
                {
                    barCheckItem_Error.Enabled = true;
                    barCheckItem_Error.Checked = true;
                }
                else
                {
                    barCheckItem_Error.Checked = this.ErrorBtnState;
                }
            }
            else
            {
                barCheckItem_Error.Enabled = false;
                barCheckItem_Error.Checked = false;
            }

            if (warningCount > 0)
            {
                if (!barCheckItem_Warning.Enabled)
                {
                    barCheckItem_Warning.Enabled = true;
                    barCheckItem_Warning.Checked = true;
                }
                else
                {
                    barCheckItem_Warning.Checked = this.WarningBtnState;
                }
            }
            else
            {
                barCheckItem_Warning.Enabled = false;
                barCheckItem_Warning.Checked = false;
            }

            if (informationCount > 0)
            {
                if (!barCheckItem_Information.Enabled)
                {
                    barCheckItem_Information.Enabled = true;
                    barCheckItem_Information.Checked = true;
                }
                else
                {
                    barCheckItem_Information.Checked = this.InformationBtnState;
                }
            }
            else
            {
                barCheckItem_Information.Enabled = false;
                barCheckItem_Information.Checked = false;
            }

            // Counts below 2 use the singular resource key, so 0 and 1 read "ERROR" and 2 or more
            // read "ERRORS".
            barCheckItem_Error.Caption = errorCount < 2 ? (errorCount.ToString() + " " + MultiLanguage.GetString("MessageWindow", "ERROR")) : (errorCount.ToString() + " " + MultiLanguage.GetString("MessageWindow", "ERRORS"));
            barCheckItem_Warning.Caption = warningCount < 2 ? (warningCount.ToString() + " " + MultiLanguage.GetString("MessageWindow", "WARNING")) : (warningCount.ToString() + " " + MultiLanguage.GetString("MessageWindow", "WARNINGS"));
            barCheckItem_Information.Caption = informationCount < 2 ? (informationCount.ToString() + " " + MultiLanguage.GetString("MessageWindow", "INFO")) : (informationCount.ToString() + " " + MultiLanguage.GetString("MessageWindow", "INFOS"));
        }

        private void barCheckItem_Error_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Saves the user's choice so UpdateCount can restore it after later batches.
            this.ErrorBtnState = this.barCheckItem_Error.Checked;
            ShowMessagesOfType(CheckingMessage.MessageType.Error, this.barCheckItem_Error.Checked);
        }

        private void barCheckItem_Warning_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.WarningBtnState = this.barCheckItem_Warning.Checked;
            ShowMessagesOfType(CheckingMessage.MessageType.Warning, this.barCheckItem_Warning.Checked);
        }

        private void barCheckItem_Information_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.InformationBtnState = this.barCheckItem_Information.Checked;
            ShowMessagesOfType(CheckingMessage.MessageType.Information, this.barCheckItem_Information.Checked);
        }

        /// <summary>
        /// Hides or shows every row of one type. Only top-level nodes are visited, which covers
        /// every row because AppendNode is given no parent. Column 6 holds the enum value as text,
        /// so Warning matches rows whose Type is "1".
        /// </summary>
        private void ShowMessagesOfType(CheckingMessage.MessageType type, bool visible)
        {
            foreach (TreeListNode nodeItem in this.treeList.Nodes)
            {
                if (nodeItem.GetDisplayText(6) == ((int)type).ToString())
                {
                    nodeItem.Visible = visible;
                }
            }
        }

        /// <summary>
        /// Context menu command on the tree list; clears the map and all rows.
        /// </summary>
        private void clearnAllMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ClearAllMessages();
        }
        #endregion

        #region Interface Implement Member
        /// <summary>
        /// Notify observer a Message has double click.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>void</returns>
        public void NotifyObservers_MessageDoubleClick(CheckingMessage message)
        {
            // The message is sent only to its own Owner, not to the Observers list; a message with
            // no Owner is ignored.
            if (message.Owner != null)
            {
                message.Owner.CheckingMessageDoubleClick(message);
            }
        }

        /// <summary>
        /// Add a new observer to Observers.
        /// </summary>
        /// <param name="o"></param>
        /// <returns>void</returns>
        public void RegisterObserver(ICheckingMsg_Observer o)
        {
            // Null is ignored; the same observer can be added more than once.
            if (o != null)
            {
                this.Observers.Add(o);
            }
        }

        /// <summary>
        /// Removes the observer.
        /// </summary>
        /// <param name="o"></param>
        /// <returns>void</returns>
        public void RemoveObserver(ICheckingMsg_Observer o)
        {
            // List.Remove drops only the first match, so an observer added twice has to be removed
            // twice.
            if (o != null && this.Observers.Contains(o))
            {
                this.Observers.Remove(o);
            }
        }

        private void treeList_DoubleClick(object sender, EventArgs e)
        {
            // The sender is the tree list this handler is attached to in InitializeComponent.
            DevExpress.XtraTreeList.TreeList tree = sender as DevExpress.XtraTreeList.TreeList;
            if (tree.FocusedNode != null)
            {
                // Searches the map by key; when the node has no entry, FirstOrDefault returns a
                // default pair whose Value is null, and the check below handles that.
                CheckingMessage result = this.MessagesList.FirstOrDefault(x => x.Key == tree.FocusedNode).Value;
                if (result != null)
                {
                    NotifyObservers_MessageDoubleClick(result);
                }
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases designer components only when disposing is true.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckingMsgForm));
            this.cultureManager = new Infralution.Localization.CultureManager();
            this.imageList = new System.Windows.Forms.ImageList();
            this.treeList = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumn_No = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Icon = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemPictureEdit = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            this.treeListColumn_Description = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Location = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Category = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Hint = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Type = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            this.clearnAllMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            this.SuspendLayout();
            // 
            // cultureManager
            // 
            this.cultureManager.ManagedControl = this;
            this.cultureManager.UICultureChanged += new Infralution.Localization.CultureManager.CultureChangedHandler(this.cultureManager_UICultureChanged);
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
            this.treeListColumn_Icon,
            this.treeListColumn_Description,
            this.treeListColumn_Location,
            this.treeListColumn_Category,
            this.treeListColumn_Hint,
            this.treeListColumn_Type});
            this.treeList.ContextMenuStrip = this.contextMenuStrip;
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
            this.treeList.DoubleClick += new System.EventHandler(this.treeList_DoubleClick);
            // 
            // treeListColumn_No
            // 
            resources.ApplyResources(this.treeListColumn_No, "treeListColumn_No");
            this.treeListColumn_No.FieldName = "No.";
            this.treeListColumn_No.Name = "treeListColumn_No";
            this.treeListColumn_No.OptionsColumn.AllowEdit = false;
            this.treeListColumn_No.OptionsColumn.ReadOnly = true;
            // 
            // treeListColumn_Icon
            // 
            resources.ApplyResources(this.treeListColumn_Icon, "treeListColumn_Icon");
            this.treeListColumn_Icon.ColumnEdit = this.repositoryItemPictureEdit;
            this.treeListColumn_Icon.FieldName = "Error/Warning";
            this.treeListColumn_Icon.Name = "treeListColumn_Icon";
            this.treeListColumn_Icon.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Icon.OptionsColumn.ReadOnly = true;
            // 
            // repositoryItemPictureEdit
            // 
            this.repositoryItemPictureEdit.Name = "repositoryItemPictureEdit";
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
            // treeListColumn_Hint
            // 
            resources.ApplyResources(this.treeListColumn_Hint, "treeListColumn_Hint");
            this.treeListColumn_Hint.FieldName = "Hint";
            this.treeListColumn_Hint.Name = "treeListColumn_Hint";
            this.treeListColumn_Hint.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Hint.OptionsColumn.ReadOnly = true;
            // 
            // treeListColumn_Type
            // 
            resources.ApplyResources(this.treeListColumn_Type, "treeListColumn_Type");
            this.treeListColumn_Type.FieldName = "Type";
            this.treeListColumn_Type.Name = "treeListColumn_Type";
            this.treeListColumn_Type.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Type.OptionsColumn.ReadOnly = true;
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
            // 
            // barCheckItem_Error
            // 
            resources.ApplyResources(this.barCheckItem_Error, "barCheckItem_Error");
            this.barCheckItem_Error.Enabled = false;
            this.barCheckItem_Error.Id = 5;
            this.barCheckItem_Error.ImageIndex = 0;
            this.barCheckItem_Error.Name = "barCheckItem_Error";
            this.barCheckItem_Error.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
            this.barCheckItem_Error.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItem_Error_CheckedChanged);
            // 
            // barCheckItem_Warning
            // 
            resources.ApplyResources(this.barCheckItem_Warning, "barCheckItem_Warning");
            this.barCheckItem_Warning.Enabled = false;
            this.barCheckItem_Warning.Id = 6;
            this.barCheckItem_Warning.ImageIndex = 1;
            this.barCheckItem_Warning.Name = "barCheckItem_Warning";
            this.barCheckItem_Warning.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
            this.barCheckItem_Warning.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItem_Warning_CheckedChanged);
            // 
            // barCheckItem_Information
            // 
            resources.ApplyResources(this.barCheckItem_Information, "barCheckItem_Information");
            this.barCheckItem_Information.Enabled = false;
            this.barCheckItem_Information.Id = 7;
            this.barCheckItem_Information.ImageIndex = 2;
            this.barCheckItem_Information.Name = "barCheckItem_Information";
            this.barCheckItem_Information.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
            this.barCheckItem_Information.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItem_Information_CheckedChanged);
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
            this.barCheckItem1.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
            // 
            // barCheckItem2
            // 
            this.barCheckItem2.Enabled = false;
            this.barCheckItem2.Id = 6;
            this.barCheckItem2.ImageIndex = 1;
            this.barCheckItem2.Name = "barCheckItem2";
            this.barCheckItem2.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
            // 
            // CheckingMsgForm
            // 
            this.Appearance.Options.UseFont = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeList);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "CheckingMsgForm";
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private Infralution.Localization.CultureManager cultureManager;
        private System.Windows.Forms.ImageList imageList;
        private DevExpress.XtraTreeList.TreeList treeList;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Icon;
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
        /// <summary>
        /// Column 6; holds the enum value as text and is matched by ShowMessagesOfType to filter
        /// rows.
        /// </summary>
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Type;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem clearnAllMessagesToolStripMenuItem;
        #endregion
    }
}
