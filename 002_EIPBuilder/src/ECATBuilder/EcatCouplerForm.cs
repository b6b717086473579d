/*
 * Builds a split window whose top panel embeds an EcatCouplerDiagram for the given ECAT module,
 * and whose bottom panel holds a tab control. One SlaveConfigForm is created per window and
 * reused. ShowBottomTab_Ecat looks up the node and module through the project operator, makes sure
 * a working ini copy exists in the project folder, passes it to that slave form, then shows or
 * creates the "ECAT_Slave" tab. Errors on that path appear in a warning box instead of
 * propagating.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Delta;
using Delta.PLC.Common;
using DevExpress.XtraSplashScreen;
using Resx = Resource.Resx;
using Microsoft.Win32;
using EIPBuilder.Utility;
using EIPBuilder.NetworkNode;
using Infralution.Localization;

namespace ECATBuilder
{
    public partial class EcatCouplerForm : DevExpress.XtraEditors.XtraForm
    {
        public EcatCouplerDiagram EcatCouplerDiagram { get; set; }
        public SlaveConfigForm EcatSlaveForm;
        BaseOperator Operator = null;
        public EIPBuilder.EIP.MainForm mainForm = null;
        private bool IsShowMasterTab = false;

        public EcatCouplerForm()
        {
            InitializeComponent();

            splashScreenManager = new SplashScreenManager(null, typeof(EIPBuilder.EIP.MyWaitForm), true, true);

            this.EcatSlaveForm = new SlaveConfigForm();
        }
        /// <summary>
        /// Chains to the parameterless constructor so the components and slave form exist before
        /// InitForm runs. If the caller is not a MainForm, mainForm stays null and null is passed
        /// on to the diagram.
        /// </summary>
        public EcatCouplerForm(System.Windows.Forms.Form callingForm, ModuleECAT moduleEcat)
            : this()
        {
            if (callingForm is EIPBuilder.EIP.MainForm)
            {
                mainForm = callingForm as EIPBuilder.EIP.MainForm;
            }

            Operator = ProjectInfo.GetOperator();

            InitForm(moduleEcat);
        }

        private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
            System.Globalization.CultureInfo ci = Infralution.Localization.CultureManager.ApplicationUICulture;
        }

        private void EcatCouplerForm_Shown(object sender, EventArgs e)
        {
            // Runs on Shown, when the final height is known. For example, a height of 600 gives
            // 400 pixels to the diagram and the rest to the tabs.
            this.splitContainerControl.SplitterPosition = 2 * this.splitContainerControl.Height / 3;
        }

        private void EcatCouplerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close request is cancelled, so this window and its embedded forms are never
            // torn down by a user close.
            e.Cancel = true;
        }

        public void ShowBottomTab_Ecat(int nodeId, bool isRight, int moduleId)
        {
            // While this flag is set, the call returns at once and leaves the current tab
            // untouched.
            if (EcatUtility.IsTempPauseRefreshBottomTab)
                return;

            Operator = ProjectInfo.GetOperator();
            NodeInfo node = Operator.GetNode(nodeId);

            this.IsShowMasterTab = node.IsMaster;

            try
            {
                // For a master node nothing is changed, and an existing ECAT_Slave tab stays as it
                // was.
                if (!node.IsMaster)
                {
                    ModuleInfo cpu = null;
                    // The CPU module id is resolved from the node itself. Any other id is looked
                    // up on the given side.
                    if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
                    {
                        cpu = node.CpuModule;
                    }
                    else
                    {
                        cpu = Operator.GetModuleInfo(nodeId, moduleId, isRight);
                    }

                    if (cpu == null)
                        return;

                    ModuleECAT tEcat = cpu.ModuleBase as ModuleECAT;
                    if (tEcat == null)
                        return;

                    // With CreateTime "T", the working file is "~T.ini" and the saved file is
                    // "T.ini" in the project folder. An existing working copy is reused. Otherwise
                    // it is seeded from the saved file, or from the module's description file if
                    // there is no saved file.
                    string create_time = cpu.CreateTime;
                    string tempFilePath = ProjectInfo.ProjectPath + "\\~" + create_time + ".ini";
                    string srcFilePath = ProjectInfo.ProjectPath + "\\" + create_time + ".ini";
                    if (!System.IO.File.Exists(tempFilePath))
                    {
                        if (!System.IO.File.Exists(srcFilePath))
                        {
                            System.IO.File.Copy(cpu.DescFilePath, tempFilePath);
                        }
                        else
                        {
                            System.IO.File.Copy(srcFilePath, tempFilePath);
                        }
                    }

                    EcatSlaveForm.UpdateFocus(this, nodeId, isRight, moduleId, tEcat, tempFilePath);

                    // The tab is found by its text. The first call adds it, and later calls only
                    // make it visible again, since the same slave form instance is reused.
                    var tabSlave = NWtabCtrl.TabPages.FirstOrDefault(x => x.Text == "ECAT_Slave");
                    if (tabSlave == null)
                    {
                        AddNewTab("ECAT_Slave", EcatSlaveForm);
                    }
                    else
                    {
                        tabSlave.PageVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is shown under a localized
                // warning caption.
                string mes = ex.ToString();
                string caption = Resx.MultiLanguage.GetString("Common", "WARNING");
                DevExpress.XtraEditors.XtraMessageBox.Show(mes, caption,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #region private methods

        /// <summary>
        /// The diagram is a form, so TopLevel must be false before it can be added as a child
        /// control filling Panel1.
        /// </summary>
        private void InitForm(ModuleECAT moduleEcat)
        {
            EcatCouplerDiagram EcatEditor = new EcatCouplerDiagram(mainForm, this, moduleEcat);
            EcatEditor.TopLevel = false;
            splitContainerControl.Panel1.Controls.Add(EcatEditor);
            EcatEditor.Dock = DockStyle.Fill;
            EcatEditor.Show();

            this.EcatCouplerDiagram = EcatEditor;
            splitContainerControl.Panel1.AutoScroll = true;
        }

        /// <summary>
        /// The form is docked inside a new page between BeginUpdate and EndUpdate, so the tab
        /// control redraws once.
        /// </summary>
        private void AddNewTab(string name, Form form)
        {
            NWtabCtrl.BeginUpdate();

            DevExpress.XtraTab.XtraTabPage tabPage = new DevExpress.XtraTab.XtraTabPage();
            form.Dock = DockStyle.Fill;
            form.TopLevel = false;
            form.Visible = true;
            tabPage.Controls.Add(form);
            tabPage.Text = name;
            NWtabCtrl.TabPages.Add(tabPage);

            NWtabCtrl.EndUpdate();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
        private DevExpress.XtraTab.XtraTabControl NWtabCtrl;
        private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EcatCouplerForm));
            this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
            this.NWtabCtrl = new DevExpress.XtraTab.XtraTabControl();
            this.splashScreenManager = new DevExpress.XtraSplashScreen.SplashScreenManager(this, typeof(EIPBuilder.EIP.MyWaitForm), true, true);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
            this.splitContainerControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NWtabCtrl)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainerControl
            // 
            this.splitContainerControl.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
            resources.ApplyResources(this.splitContainerControl, "splitContainerControl");
            this.splitContainerControl.Horizontal = false;
            this.splitContainerControl.Name = "splitContainerControl";
            // 
            // splitContainerControl.Panel1
            // 
            this.splitContainerControl.Panel1.MinSize = 25;
            resources.ApplyResources(this.splitContainerControl.Panel1, "splitContainerControl.Panel1");
            // 
            // splitContainerControl.Panel2
            // 
            this.splitContainerControl.Panel2.Controls.Add(this.NWtabCtrl);
            this.splitContainerControl.Panel2.MinSize = 25;
            resources.ApplyResources(this.splitContainerControl.Panel2, "splitContainerControl.Panel2");
            this.splitContainerControl.SplitterPosition = 126;
            // 
            // NWtabCtrl
            // 
            resources.ApplyResources(this.NWtabCtrl, "NWtabCtrl");
            this.NWtabCtrl.Name = "NWtabCtrl";
            // 
            // splashScreenManager
            // 
            this.splashScreenManager.ClosingDelay = 500;
            // 
            // EcatCouplerForm
            // 
            this.Appearance.Options.UseFont = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerControl);
            this.Name = "EcatCouplerForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EcatCouplerForm_FormClosing);
            this.Shown += new System.EventHandler(this.EcatCouplerForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
            this.splitContainerControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.NWtabCtrl)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
