/*
 * Drives a started MainForm through its menu and window jobs and checks the visible effect on
 * bars, dock panels, documents, files and ProjectInfo. EipHarness reaches the form's private
 * fields and handlers: Get reads a field by name, Call runs a handler by name, and OnDialog
 * registers a callback for a dialog before the handler that opens it runs. Each test starts its
 * own form and closes it in finally, so a failed assertion does not leave the window open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using ECATBuilder.ECAT.Extension;
using EIPBuilder.EIP;
using EIPBuilder.MessageWindow;
using EIPBuilder.Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MainForm's window jobs on a started program: New and Close, language, layouts, skins, toolbars, message windows,
    /// tiles and tabs, About. Menu items are clicked through their handlers; a check item's click is its Checked toggled.
    /// </summary>
    public class EipWindowJobTests
    {
        private static DockPanel Panel(MainForm form, string tag)
        {
            // Dock panels are told apart by their Tag string (such as "PJTREE", "OUTPUT" or
            // "CHECKMSG"); First throws if no panel has the tag, which fails the test.
            return EipHarness.Get<DockManager>(form, "dockManager").Panels.First(p => (string)p.Tag == tag);
        }

        /// <summary>The product list's device node of that name, as the diagram's drop gets it.</summary>
        private static TreeNode Product(MainForm form, string name)
        {
            var list = EipHarness.Get<EIPBuilder.Forms.ProdListForm>(form, "m_prodListForm").GetProductList();
            // The whole product tree is flattened, and only nodes that carry a Tag are taken, so a
            // node with the same text but no Tag is passed over; with no match First throws.
            return list.FlattenTree().First(n => n.Text == name && n.Tag != null);
        }

        /// <summary>New, Save and Close on the program started on a new project.</summary>
        [Fact]
        public void NewSaveAndCloseWorkOnTheStartedProject()
        {
            // Started on a project named "Cell", so Save writes Cell.ecatproj and Cell.ecateni
            // into ProjectInfo.ProjectPath.
            var form = EipHarness.Start("Cell");
            bool closed = false;
            try
            {
                // EniBuilder in the ECAT folder, as the program's start copies it from beside EIPBuilder.exe.
                foreach (string file in new[] { "EniBuilder.exe", "EniBuilder.exe.config", "EcEniEngine.dll" })
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(ProjectInfo.EcatProjectPath, "ENIBuilder", file));
                var op = ProjectInfo.GetOperator();
                Assert.True(form.AddStation(Product(form, "SAMPLE-DRV")) >= 0);
                // Two nodes: the master the new project starts with, plus the station just added.
                Assert.Equal(2, op.GetNodeCount());
                string project = Path.Combine(ProjectInfo.ProjectPath, "Cell.ecatproj");

                EipHarness.Call(form, "Menu_Save_ItemClick", null, null);
                Assert.True(File.Exists(project));
                Assert.True(File.Exists(Path.Combine(ProjectInfo.ProjectPath, "Cell.ecateni")));
                // Kept so the test can show later that the save on Close rewrote the project file.
                DateTime saved = File.GetLastWriteTimeUtc(project);

                // New leaves the master alone.
                EipHarness.Call(form, "Menu_New_ItemClick", null, null);
                // New takes the count back to the single master and resets IsOperated.
                Assert.Equal(1, op.GetNodeCount());
                Assert.False(ProjectInfo.IsOperated);

                // Close asks to save the changed project; Yes saves it, and the work files go.
                Assert.True(form.AddStation(Product(form, "SAMPLE-DRV")) >= 0);
                // The flag tells the finally block whether the form has already closed, so it does
                // not call Close a second time.
                form.FormClosed += (s, e) => closed = true;
                // The short pause lets the clock move past saved, so the later write time can
                // compare as strictly greater.
                System.Threading.Thread.Sleep(20);
                EipHarness.Call(form, "Menu_Exit_ItemClick", null, null);
                Assert.True(closed);
                Assert.True(File.GetLastWriteTimeUtc(project) > saved);
                // The network work file is gone from the project folder after Close, while the
                // project file itself was rewritten.
                Assert.False(File.Exists(Path.Combine(ProjectInfo.ProjectPath, ProjectInfo.ECAT_NETWORK)));
            }
            finally
            {
                // Only closes the form if the Exit handler did not, since closed is set from
                // FormClosed.
                if (!closed) form.Close();
            }
        }

        /// <summary>The start's LCID chooses the language; the (hidden) language menu's items switch every caption.</summary>
        [Fact]
        public void LanguageMenuSwitchesTheCaptions()
        {
            // 1028 is the Windows LCID for Chinese (Taiwan), so the first captions checked are in
            // that language.
            var form = EipHarness.Start(lcid: 1028);
            try
            {
                var file = EipHarness.Get<BarSubItem>(form, "Menu_File");
                DockPanel tree = Panel(form, "PJTREE");
                Assert.Equal("檔案", file.Caption);
                Assert.Equal("專案", tree.Text);

                EipHarness.Call(form, "Menu_zhCN_ItemClick", null, null);
                Assert.Equal("文件", file.Caption);
                Assert.Equal("项目", tree.Text);
                // Switching to simplified Chinese also sets ProjectInfo.LangCode to 2052, that
                // language's LCID.
                Assert.Equal(2052, ProjectInfo.LangCode);

                EipHarness.Call(form, "Menu_enUS_ItemClick", null, null);
                Assert.Equal("File", file.Caption);
                Assert.Equal("Project", tree.Text);
                // The output panel is checked as well, to show the switch reaches dock panels
                // other than the project tree.
                Assert.Equal("Output", Panel(form, "OUTPUT").Text);
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>Skins, toolbars and message windows on and off, documents tiled and tabbed.</summary>
        [Fact]
        public void SkinsToolbarsMessageWindowsTileAndTab()
        {
            var form = EipHarness.Start();
            try
            {
                // Every link under the skin menu is cast to BarCheckItem; a link to any other item
                // type would throw here.
                var skins = EipHarness.Get<BarSubItem>(form, "barSubItem_Skin").ItemLinks.Cast<BarItemLink>().Select(l => (BarCheckItem)l.Item).ToList();
                skins.First(i => i.Caption == "Office 2013").Checked = true;
                // Checking a second skin unchecks the first: only "Coffee" stays checked, and it
                // becomes the default look-and-feel skin.
                skins.First(i => i.Caption == "Coffee").Checked = true;
                Assert.Equal("Coffee", DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName);
                Assert.Equal(new[] { "Coffee" }, skins.Where(i => i.Checked).Select(i => i.Caption));

                Bar comm = EipHarness.Get<Bar>(form, "commToolbar");
                var commItem = EipHarness.Get<BarCheckItem>(form, "Menu_CommToolbar");
                // The toolbar's Visible follows the check item both ways, off and back on.
                commItem.Checked = false;
                Assert.False(comm.Visible);
                commItem.Checked = true;
                Assert.True(comm.Visible);

                var checking = EipHarness.Get<BarCheckItem>(form, "barButtonItem_CheckingWindow");
                var connection = EipHarness.Get<BarCheckItem>(form, "barButtonItem_ConnectionWindow");
                checking.Checked = true;
                connection.Checked = true;
                // Each message window is a dock panel found by its tag; turning the checking
                // window off hides only CHECKMSG.
                Assert.Equal(DockVisibility.Visible, Panel(form, "CHECKMSG").Visibility);
                Assert.Equal(DockVisibility.Visible, Panel(form, "CONNMSG").Visibility);
                checking.Checked = false;
                Assert.Equal(DockVisibility.Hidden, Panel(form, "CHECKMSG").Visibility);

                // A second document: the tab of a slave's E-Bus diagram.
                int nodeId = form.AddStation(Product(form, "SAMPLE-COUPLER"));
                // The coupler's diagram for its CPU module opens as a second document beside the
                // main one, which is why two visible documents are expected.
                form.OpenCouplerDiagram(nodeId, EIPBuilder.NetworkNode.ModuleInfo.CPU_MOUDLE_ID);
                var view = EipHarness.Get<DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView>(form, "tabbedView1");
                // The controls of the visible documents are kept, so their bounds can be compared
                // after each layout change.
                var shown = view.Documents.Where(d => d.IsVisible).Select(d => d.Control).ToList();
                Assert.Equal(2, shown.Count);
                EipHarness.Call(form, "Menu_TileVert_ItemClick", null, null);
                // Vertical tiling puts the documents side by side, horizontal tiling stacks them,
                // and the tab switch gives both the same bounds.
                Assert.True(shown[1].Left >= shown[0].Right);
                EipHarness.Call(form, "Menu_TileHori_ItemClick", null, null);
                Assert.True(shown[1].Top >= shown[0].Bottom);
                EipHarness.Call(form, "Menu_TabSwitch_ItemClick", null, null);
                Assert.Equal(shown[0].Bounds, shown[1].Bounds);
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>Message windows: the type filter, clear, and a checking message's double click reaching its owner.</summary>
        [Fact]
        public void MessageWindowsFilterClearAndCheckingMessageOwner()
        {
            var form = EipHarness.Start();
            try
            {
                // The connection message window, reached through the form's private field; its
                // tree shows one node per added message.
                var conn = EipHarness.Get<ConnMsgForm>(form, "m_connMsgForm");
                var tree = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(conn, "treeList");
                conn.AddMessages(new List<ConnectionMessage>
                {
                    new ConnectionMessage { MsgType = ConnectionMessage.MessageType.Error, Description = "lost" },
                    new ConnectionMessage { MsgType = ConnectionMessage.MessageType.Information, Description = "found" },
                });
                Assert.Equal(2, tree.Nodes.Count);
                var error = EipHarness.Get<BarCheckItem>(conn, "barCheckItem_Error");
                // The error check item's caption carries the number of error messages, "1 Error"
                // for the single one added.
                Assert.Equal("1 Error", error.Caption);
                error.Checked = false;
                // Unchecking Error hides the error row rather than removing it, so visible nodes
                // are filtered; column 2 holds the Description.
                Assert.Equal(new[] { "found" }, tree.Nodes.Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>().Where(n => n.Visible).Select(n => n.GetDisplayText(2)));
                // The handler name is used as it stands in the form; clearing empties the node
                // collection, not just its visible rows.
                EipHarness.Call(conn, "clearnAllMessagesToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Empty(tree.Nodes);

                var checkingForm = EipHarness.Get<CheckingMsgForm>(form, "m_checkingMsgForm");
                var owner = new Owner();
                var message = new CheckingMessage { MsgType = CheckingMessage.MessageType.Warning, Description = "duplicate", Owner = owner };
                checkingForm.AddMessages(new List<CheckingMessage> { message });
                var checkingTree = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(checkingForm, "treeList");
                // The first node is focused before the double click, so the handler has a message
                // to act on.
                checkingTree.FocusedNode = checkingTree.Nodes[0];
                EipHarness.Call(checkingForm, "treeList_DoubleClick", checkingTree, EventArgs.Empty);
                // Same checks that the very message object added, with its Owner, was the one
                // passed to the observer.
                Assert.Same(message, owner.Clicked);
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>The checking window's warning filter shows the first warnings, hides them, and keeps later ones hidden.</summary>
        [Fact]
        public void CheckingWindowWarningFilter()
        {
            var form = EipHarness.Start();
            try
            {
                var checkingForm = EipHarness.Get<CheckingMsgForm>(form, "m_checkingMsgForm");
                var tree = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(checkingForm, "treeList");
                checkingForm.AddMessages(new List<CheckingMessage>
                {
                    new CheckingMessage { MsgType = CheckingMessage.MessageType.Warning, Description = "duplicate" },
                    new CheckingMessage { MsgType = CheckingMessage.MessageType.Error, Description = "missing" },
                });
                // Re-reads the Description column of the visible rows each time the lambda is
                // called.
                Func<IEnumerable<string>> shown = () => tree.Nodes.Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>().Where(n => n.Visible).Select(n => n.GetDisplayText(2));
                // The error comes out first, even though the warning was added first.
                Assert.Equal(new[] { "missing", "duplicate" }, shown());
                EipHarness.Get<BarCheckItem>(checkingForm, "barCheckItem_Warning").Checked = false;
                checkingForm.AddMessages(new List<CheckingMessage> { new CheckingMessage { MsgType = CheckingMessage.MessageType.Warning, Description = "unused" } });
                // A warning added after the filter was turned off is hidden as well, so the filter
                // also covers messages that arrive later.
                Assert.Equal(new[] { "missing" }, shown());
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>
        /// Observer that records the last message handed to it, so the test can compare it with the
        /// one double-clicked.
        /// </summary>
        private class Owner : ICheckingMsg_Observer
        {
            public CheckingMessage Clicked;
            public void CheckingMessageDoubleClick(CheckingMessage message) { Clicked = message; }
        }

        [Fact]
        public void AboutShowsTheProgramsVersion()
        {
            var form = EipHarness.Start();
            try
            {
                string version = null;
                // The callback is set up before the click that shows the dialog; it reads the
                // version label and then closes the dialog.
                EipHarness.OnDialog<EIPBuilder.EIP.About.AboutForm>(d =>
                {
                    version = EipHarness.Get<DevExpress.XtraEditors.LabelControl>(d, "labelControl_Version").Text;
                    d.Close();
                });
                EipHarness.Call(form, "Menu_About_ItemClick", null, null);
                // The label reads "Version " followed by the version of MainForm's assembly.
                Assert.Equal("Version " + typeof(MainForm).Assembly.GetName().Version, version);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void LayoutsSaveLoadDefaultDeleteAndReset()
        {
            var form = EipHarness.Start();
            // A unique name, so the saved layout file cannot clash with one already present.
            string name = "test-" + Guid.NewGuid().ToString("N");
            // Layout files are name.lau under LAYOUT_PATH, joined with a backslash.
            string file = ProjectInfo.LAYOUT_PATH + "\\" + name + ".lau";
            try
            {
                Bar editToolbar = EipHarness.Get<Bar>(form, "editToolbar");
                DockPanel output = Panel(form, "OUTPUT");
                // The output window is shown first, so the layout saved below holds it as visible.
                EipHarness.Get<BarCheckItem>(form, "Menu_OutputWindow").Checked = true;
                Assert.Equal(DockVisibility.Visible, output.Visibility);

                // Save: a layout with the output window shown and the edit toolbar hidden.
                EipHarness.Get<BarCheckItem>(form, "Menu_EditToolbar").Checked = false;
                EipHarness.OnDialog<EIPBuilder.Layout.SaveLayout>(d =>
                {
                    EipHarness.Get<DevExpress.XtraEditors.ComboBoxEdit>(d, "comboBox1").Text = name;
                    // The name is typed into the dialog's combo box, then OK saves the layout
                    // under it.
                    EipHarness.Call(d, "button_OK_Click", null, EventArgs.Empty);
                });
                EipHarness.Call(form, "Menu_SaveLayout_ItemClick", null, null);
                Assert.True(File.Exists(file));
                Assert.Equal(output.Text, EipHarness.Get<OutputMsgForm>(form, "m_outputForm").Text);

                // Default: the shipped DefLayout.lau shows the edit toolbar and hides the output window.
                EipHarness.Call(form, "Menu_DefaultLayout_ItemClick", null, null);
                Assert.True(editToolbar.Visible);
                Assert.Equal(DockVisibility.Hidden, output.Visibility);

                // Load the saved one from the layout menu.
                var menu = EipHarness.Get<BarSubItem>(form, "Menu_Layout");
                // The popup handler is run first so the layout menu lists the layout just saved.
                EipHarness.Call(form, "Menu_Layout_Popup", menu, EventArgs.Empty);
                BarItem item = menu.ItemLinks.Cast<BarItemLink>().Select(l => l.Item).First(i => i.Caption == name);
                EipHarness.Call(form, "CustomLayout_ItemClick", item, new ItemClickEventArgs(item, null));
                Assert.False(editToolbar.Visible);
                Assert.Equal(DockVisibility.Visible, output.Visibility);
                // Loading the layout also puts the output form back inside the output panel, as
                // that panel's last child control.
                Assert.Same(EipHarness.Get<OutputMsgForm>(form, "m_outputForm").Parent, output.Controls.Cast<Control>().Last());

                // Reset panels: both side panels back to 200 pixels.
                DockPanel tree = Panel(form, "PJTREE");
                // 320 differs from 200, so the reset to 200 can be seen.
                tree.Width = 320;
                EipHarness.Call(form, "barButtonItem3_ItemClick", null, null);
                Assert.Equal(200, tree.Width);

                // Delete it again.
                EipHarness.OnDialog<EIPBuilder.Layout.DeleteLayout>(d =>
                {
                    var list = EipHarness.Get<ListBox>(d, "listBox");
                    // The list box items are layout names, so the new name is selected before
                    // Delete is clicked.
                    list.SelectedItem = name;
                    EipHarness.Call(d, "button_Delete_Click", null, EventArgs.Empty);
                    d.Close();
                });
                EipHarness.Call(form, "Menu_DeleteLayout_ItemClick", null, null);
                Assert.False(File.Exists(file));
            }
            finally
            {
                // Runs even when an assertion failed earlier; File.Delete does not throw when the
                // file is already gone.
                File.Delete(file);
                form.Close();
            }
        }
    }
}
