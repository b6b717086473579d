using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using EIPBuilder.EIP;
using EIPBuilder.MessageWindow;
using EIPBuilder.Utility;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class EipWindowJobTests
    {
        private readonly ITestOutputHelper output;
        public EipWindowJobTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>Acts on the first shown form of type T once a dialog opens it (ShowDialog keeps pumping).</summary>
        private static void OnDialog<T>(Action<T> act) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null) return;
                timer.Dispose();
                act(dialog);
            };
            timer.Start();
        }

        private static DockPanel Panel(MainForm form, string tag)
        {
            return EipHarness.Get<DockManager>(form, "dockManager").Panels.First(p => (string)p.Tag == tag);
        }

        [Fact]
        public void LayoutsSaveLoadDefaultDeleteAndReset()
        {
            var form = EipHarness.Start();
            string name = "test-" + Guid.NewGuid().ToString("N");
            string file = ProjectInfo.LAYOUT_PATH + "\\" + name + ".lau";
            try
            {
                Bar editToolbar = EipHarness.Get<Bar>(form, "editToolbar");
                DockPanel output = Panel(form, "OUTPUT");
                EipHarness.Get<BarCheckItem>(form, "Menu_OutputWindow").Checked = true;
                Assert.Equal(DockVisibility.Visible, output.Visibility);

                // Save: a layout with the output window shown and the edit toolbar hidden.
                EipHarness.Get<BarCheckItem>(form, "Menu_EditToolbar").Checked = false;
                OnDialog<EIPBuilder.Layout.SaveLayout>(d =>
                {
                    EipHarness.Get<DevExpress.XtraEditors.ComboBoxEdit>(d, "comboBox1").Text = name;
                    EipHarness.Call(d, "button_OK_Click", null, EventArgs.Empty);
                });
                EipHarness.Call(form, "Menu_SaveLayout_ItemClick", null, null);
                Assert.True(File.Exists(file));
                Assert.Equal(output.Text, EipHarness.Get<OutputMsgForm>(form, "m_outputForm").Text);

                // Default: the shipped DefLayout.lau shows the edit toolbar and hides the output window.
                EipHarness.Call(form, "LoadLayout", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefLayout.lau"));
                Assert.True(editToolbar.Visible);
                Assert.Equal(DockVisibility.Hidden, output.Visibility);

                // Load the saved one from the layout menu.
                var menu = EipHarness.Get<BarSubItem>(form, "Menu_Layout");
                EipHarness.Call(form, "Menu_Layout_Popup", menu, EventArgs.Empty);
                BarItem item = menu.ItemLinks.Cast<BarItemLink>().Select(l => l.Item).First(i => i.Caption == name);
                EipHarness.Call(form, "CustomLayout_ItemClick", item, new ItemClickEventArgs(item, null));
                Assert.False(editToolbar.Visible);
                Assert.Equal(DockVisibility.Visible, output.Visibility);
                Assert.Same(EipHarness.Get<OutputMsgForm>(form, "m_outputForm").Parent, output.Controls.Cast<Control>().Last());

                // Reset panels: both side panels back to 200 pixels.
                DockPanel tree = Panel(form, "PJTREE");
                tree.Width = 320;
                EipHarness.Call(form, "barButtonItem3_ItemClick", null, null);
                Assert.Equal(200, tree.Width);

                // Delete it again.
                OnDialog<EIPBuilder.Layout.DeleteLayout>(d =>
                {
                    var list = EipHarness.Get<ListBox>(d, "listBox");
                    list.SelectedItem = name;
                    EipHarness.Call(d, "button_Delete_Click", null, EventArgs.Empty);
                    d.Close();
                });
                EipHarness.Call(form, "Menu_DeleteLayout_ItemClick", null, null);
                Assert.False(File.Exists(file));
            }
            finally
            {
                File.Delete(file);
                form.Close();
            }
        }
    }
}
