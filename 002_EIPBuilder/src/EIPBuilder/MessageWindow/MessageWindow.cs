/*
 * Shows connection messages (errors, warnings and information) as rows in a tree list, newest
 * first, with three toolbar check buttons that show the counts and hide or show each message type.
 * AddMessages appends one node per message and records the node with its message in MessagesList.
 * UpdateCount then recomputes the counts, the buttons' enabled and checked states, and their
 * captions from that dictionary. The CheckedChanged handlers remember the user's choice in the
 * *BtnState fields and set node visibility by matching the hidden Type column. AddMessages and
 * ClearAllMessages re-post themselves through BeginInvoke when they are called off the UI thread.
 */
using DevExpress.XtraBars;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EIPBuilder.MessageWindow
{
    public partial class ConnMsgForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Maps each tree node to its message and is the only source for the per-type counts. Its
        /// Count also gives the running row number. It must stay in step with treeList.Nodes, which
        /// is why ClearAllMessages clears both.
        /// </summary>
        Dictionary<DevExpress.XtraTreeList.Nodes.TreeListNode, ConnectionMessage> MessagesList = new Dictionary<DevExpress.XtraTreeList.Nodes.TreeListNode, ConnectionMessage>();
        /// <summary>
        /// Last checked state set through each button; UpdateCount reapplies it whenever the button
        /// is already enabled.
        /// </summary>
        private bool ErrorBtnState = true;
        private bool WarningBtnState = true;
        private bool InformationBtnState = true;
        public ConnMsgForm()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Captions are built in code from MultiLanguage strings rather than applied from
        /// resources, so they have to be rebuilt here in the new culture.
        /// </summary>
        private void cultureManager_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
            this.UpdateCount();
        }


        /// <summary>
        /// Add Message to the list, if the messages not fit messge window format, it not be added
        /// </summary>
        /// <param name="messages">List of information that will add to the viewer</param>
        public bool AddMessages(List<ConnectionMessage> messages)
        {
            // Off the UI thread the call is queued and true is returned at once, so the caller
            // never sees the queued call's result, including false for a null list.
            if (treeList.InvokeRequired)
            {
                Func<List<ConnectionMessage>, bool> del = new Func<List<ConnectionMessage>, bool>(AddMessages);
                BeginInvoke(del, messages);
                return true;
            }
                

            //check message is not null
            if (messages == null)
                return false;

            //add message to xtralist
            DevExpress.XtraTreeList.Nodes.TreeListNode node;
            // BeginUpdate and EndUpdate batch all appends into one repaint.
            this.treeList.BeginUpdate();
            foreach (var item in messages)
            {
                // The values must follow the seven designer columns in order: number, icon,
                // description, location, category, hint, type. With 3 messages stored, the next
                // row is numbered 4. Type is stored as the enum's integer text, for example "1"
                // for Warning, which the CheckedChanged handlers compare against. The new node's
                // visibility follows the current button state.
                if (item.MsgType == ConnectionMessage.MessageType.Error)
                {
                    node = this.treeList.AppendNode(new object[] { MessagesList.Count + 1, imageList.Images[0], item.Description, item.Location, item.Category, item.Hint, ((int)item.MsgType).ToString() }, null);
                    node.Visible = barCheckItem_Error.Checked;
                }
                else if (item.MsgType == ConnectionMessage.MessageType.Warning)
                {
                    node = this.treeList.AppendNode(new object[] { MessagesList.Count + 1, imageList.Images[1], item.Description, item.Location, item.Category, item.Hint, ((int)item.MsgType).ToString() }, null);
                    node.Visible = barCheckItem_Warning.Checked;
                }
                else if (item.MsgType == ConnectionMessage.MessageType.Information)
                {
                    node = this.treeList.AppendNode(new object[] { MessagesList.Count + 1, imageList.Images[2], item.Description, item.Location, item.Category, item.Hint, ((int)item.MsgType).ToString() }, null);
                    node.Visible = barCheckItem_Information.Checked;
                }
                else
                {
                    // A message with an unknown type is reported and skipped without being stored,
                    // so the row numbering does not advance for it.
                    DevExpress.XtraEditors.XtraMessageBox.Show("Bug Undefine Error Type");
                    continue;
                }


                // Moves each new node to the top so that the newest is shown first. Within one
                // batch, the last item ends up at the top.
                this.treeList.SetNodeIndex(node, 0);
                MessagesList.Add(node, item);
            }
            this.treeList.EndUpdate();

            //Update count of error, warning and info
            this.UpdateCount();
            return true;
        }


        /// <summary>
        /// Clear the list and the xtralist
        /// </summary>
        public void ClearAllMessages()
        {
            if (treeList.InvokeRequired)
            {
                Action del = new Action(ClearAllMessages);
                BeginInvoke(del);
                return;
            }
            // Both collections are emptied together so that node keys and rows cannot drift apart.
            MessagesList.Clear();
            treeList.Nodes.Clear();
            UpdateCount();
        }


        /// <summary>
        /// Update all the buttons count
        /// </summary>
        public void UpdateCount()
        {
            // Refits the number and icon columns to their current content.
            this.treeListColumn_No.BestFit();
            this.treeListColumn_Icon.BestFit();

            //Set buttons status
            if (MessagesList.Count == 0)
            {
                // With no messages, all three buttons are disabled and unchecked, and each caption
                // shows 0 with the singular word.
                barCheckItem_Error.Enabled = false;
                barCheckItem_Warning.Enabled = false;
                barCheckItem_Information.Enabled = false;

                barCheckItem_Error.Checked = false;
                barCheckItem_Warning.Checked = false;
                barCheckItem_Information.Checked = false;
                barCheckItem_Error.Caption = "0 " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "ERROR");
                barCheckItem_Warning.Caption = "0 " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "WARNING");
                barCheckItem_Information.Caption = "0 " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "INFO");
                return;
            }
                

            //Update buttons enable and checked also update button caption
            int ErrorCount = MessagesList.Count(x => x.Value.MsgType == ConnectionMessage.MessageType.Error);
            int WarningCount = MessagesList.Count(x => x.Value.MsgType == ConnectionMessage.MessageType.Warning);
            int InfoCount = MessagesList.Count(x => x.Value.MsgType == ConnectionMessage.MessageType.Information);

            //check the should enable button and update button status
            if (ErrorCount > 0)
            {
                // A button that was disabled is being enabled for the first time since its type
                // had no messages, so it starts checked. An already enabled button keeps the state
                // last chosen through it.
                if (!barCheckItem_Error.Enabled)
                {
                    barCheckItem_Error.Enabled = true;
                    barCheckItem_Error.Checked = true;
                }
                else
                {
                    barCheckItem_Error.Checked = ErrorBtnState;
                }
            }
            else
            {
                barCheckItem_Error.Enabled = false;
                barCheckItem_Error.Checked = false;
            }
            if (WarningCount > 0)
            {
                if (!barCheckItem_Warning.Enabled)
                {
                    barCheckItem_Warning.Enabled = true;
                    barCheckItem_Warning.Checked = true;
                }
                else
                {
                    barCheckItem_Warning.Checked = WarningBtnState;
                }
            }
            else
            {
                barCheckItem_Warning.Enabled = false;
                barCheckItem_Warning.Checked = false;
            }
            if (InfoCount > 0)
            {
                if (!barCheckItem_Information.Enabled)
                {
                    barCheckItem_Information.Enabled = true;
                    barCheckItem_Information.Checked = true;
                }
                else
                {
                    barCheckItem_Information.Checked = InformationBtnState;
                }
            }
            else
            {
                barCheckItem_Information.Enabled = false;
                barCheckItem_Information.Checked = false;
            }

            //UPdate the button caption
            if (ErrorCount < 2)
            {
                barCheckItem_Error.Caption = ErrorCount.ToString() + " " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "ERROR");
            }
            else
            {
                barCheckItem_Error.Caption = ErrorCount.ToString() + " " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "ERRORS");
            }
            if (WarningCount < 2)
            {
                barCheckItem_Warning.Caption = WarningCount.ToString() + " " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "WARNING");
            }
            else
            {
                barCheckItem_Warning.Caption = WarningCount.ToString() + " " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "WARNINGS");
            }
            if (InfoCount < 2)
            {
                barCheckItem_Information.Caption = InfoCount.ToString() + " " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "INFO");
            }
            else
            {
                barCheckItem_Information.Caption = InfoCount.ToString() + " " + Resource.Resx.MultiLanguage.GetString("MessageWindow", "INFOS");
            }
        }

        /// <summary>
        /// Saves the choice for UpdateCount, then walks the top-level nodes and changes visibility
        /// only where the Type text equals "0", the integer value of Error.
        /// </summary>
        private void barCheckItem_Error_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            ErrorBtnState = barCheckItem_Error.Checked;
            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode item in treeList.Nodes)
            {
                if (item.GetDisplayText(treeListColumn_Type.AbsoluteIndex) == ((int)ConnectionMessage.MessageType.Error).ToString())
                {
                    item.Visible = barCheckItem_Error.Checked;
                }
            }
        }

        /// <summary>
        /// Same as the error handler, but it matches the Type text "1", the integer value of
        /// Warning.
        /// </summary>
        private void barCheckItem_Warning_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            WarningBtnState = barCheckItem_Warning.Checked;
            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode item in treeList.Nodes)
            {
                if (item.GetDisplayText(treeListColumn_Type.AbsoluteIndex) == ((int)ConnectionMessage.MessageType.Warning).ToString())
                {
                    item.Visible = barCheckItem_Warning.Checked;
                }
            }
        }

        /// <summary>
        /// Same as the error handler, but it matches the Type text "2", the integer value of
        /// Information.
        /// </summary>
        private void barCheckItem_Information_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            InformationBtnState = barCheckItem_Information.Checked;
            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode item in treeList.Nodes)
            {
                if (item.GetDisplayText(treeListColumn_Type.AbsoluteIndex) == ((int)ConnectionMessage.MessageType.Information).ToString())
                {
                    item.Visible = barCheckItem_Information.Checked;
                }
            }
        }

        /// <summary>
        /// Context-menu entry on the tree list that empties the list through ClearAllMessages, so
        /// it also gets the thread check there.
        /// </summary>
        private void clearnAllMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ClearAllMessages();
        }



    }

    /// <summary>
    /// The class of message will display on windows
    /// </summary>
    public class ConnectionMessage
    {
        /// <summary>
        /// Every property except Tag is written into a visible column by AddMessages; MsgType also
        /// selects the icon, the button and the Type text.
        /// </summary>
        public MessageType MsgType { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Category { get; set; }
        public string Hint { get; set; }
        public string Tag { get; set; }


        /// <summary>
        /// The order matters: the values 0, 1 and 2 are the Type column text and also match
        /// imageList indexes 0, 1 and 2 used for the row icons and toolbar glyphs.
        /// </summary>
        public enum MessageType { Error, Warning, Information };
    }
}
