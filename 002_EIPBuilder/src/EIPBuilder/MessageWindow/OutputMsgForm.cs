/*
 * Shows output messages as rows in a tree list, numbering each row and stamping it with the time
 * it was added. Callers on any thread can use AddMessages or ClearAllMessages. When called off the
 * control's thread, each method posts itself to that thread with BeginInvoke, so the Messages list
 * and the tree nodes are only touched there. The two are kept in step, and the list's count
 * supplies the next row number. The context menu item clears both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

namespace EIPBuilder.MessageWindow
{
    public partial class OutputMsgForm : XtraForm
    {
        //for multi-thread Invoke, the "this" object can only be used in main-thread
        private List<OutputMessage> Messages = new List<OutputMessage>();

        public OutputMsgForm()
        {
            InitializeComponent();
        }

        public bool AddMessages(List<OutputMessage> messages)
        {
            // Off the control's thread the call is queued and true is returned at once. The queued
            // call's own result, including false for a null list, never reaches the caller.
            if (treeList.InvokeRequired)
            {
                Func<List<OutputMessage>, bool> r = new Func<List<OutputMessage>, bool>(AddMessages);
                BeginInvoke(r, messages);
                return true; //no usage
            }
            else
            {
                if (messages == null)
                { return false; }

                treeList.BeginUpdate();

                foreach (OutputMessage m in messages)
                {
                    // The format gives a 12-hour clock reading with no AM/PM marker.
                    string now = DateTime.Now.ToString("hh:mm:ss");
                    // The values follow the column order No, Description, Location, Category,
                    // Hint, Time, and a null parent makes each row a root node. The row number is
                    // taken before Add, so it starts at 1: with 2 earlier messages, the next row
                    // is 3.
                    treeList.AppendNode(new object[] {Messages.Count + 1, m.Description, m.Location, m.Category, m.Hint, now }, null);

                    Messages.Add(m);
                }

                treeList.EndUpdate();

                UpdateCount();
            }

            return true;
        }

        public void ClearAllMessages()
        {
            if (treeList.InvokeRequired)
            {
                Action r = new Action(ClearAllMessages);
                BeginInvoke(r);
            }
            else
            {
                // Clearing the list as well as the nodes makes row numbering restart at 1.
                Messages.Clear();
                treeList.Nodes.Clear();

                UpdateCount();
            }
        }

        private void clearnAllMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearAllMessages();
        }

        public void UpdateCount()
        {
            
        }
    }

    public class OutputMessage
    {
        public string Owner { get; set; }

        public string Description { get; set; }

        public string Location { get; set; }

        public string Category { get; set; }

        public string Hint { get; set; }

        public string Tag { get; set; }

        public OutputMessage()
        {
            
        }
    }
}
