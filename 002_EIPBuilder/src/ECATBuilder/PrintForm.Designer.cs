namespace ECATBuilder
{
    partial class PrintForm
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkEdit_InitCommands = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit_DistributedClock = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit_Slave_IOMapping = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit_Slave_General = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit_SlaveConfiguration = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit_IOMapping = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit_Master_General = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit_MasterConfiguration = new DevExpress.XtraEditors.CheckEdit();
            this.checkEdit_Topology = new DevExpress.XtraEditors.CheckEdit();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.btnPrint = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.splashScreenManager = new DevExpress.XtraSplashScreen.SplashScreenManager(this, typeof(global::EIPBuilder.EIP.MyWaitForm), true, true);
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_InitCommands.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_DistributedClock.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_Slave_IOMapping.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_Slave_General.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_SlaveConfiguration.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_IOMapping.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_Master_General.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_MasterConfiguration.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_Topology.Properties)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkEdit_InitCommands);
            this.groupBox1.Controls.Add(this.checkEdit_DistributedClock);
            this.groupBox1.Controls.Add(this.checkEdit_Slave_IOMapping);
            this.groupBox1.Controls.Add(this.checkEdit_Slave_General);
            this.groupBox1.Controls.Add(this.checkEdit_SlaveConfiguration);
            this.groupBox1.Controls.Add(this.checkEdit_IOMapping);
            this.groupBox1.Controls.Add(this.checkEdit_Master_General);
            this.groupBox1.Controls.Add(this.checkEdit_MasterConfiguration);
            this.groupBox1.Controls.Add(this.checkEdit_Topology);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // checkEdit_InitCommands
            // 
            resources.ApplyResources(this.checkEdit_InitCommands, "checkEdit_InitCommands");
            this.checkEdit_InitCommands.Name = "checkEdit_InitCommands";
            this.checkEdit_InitCommands.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_InitCommands.Properties.Appearance.Font")));
            this.checkEdit_InitCommands.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_InitCommands.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_InitCommands.Properties.AutoHeight")));
            this.checkEdit_InitCommands.Properties.Caption = resources.GetString("checkEdit_InitCommands.Properties.Caption");
            this.checkEdit_InitCommands.CheckedChanged += new System.EventHandler(this.checkEdit_InitCommands_CheckedChanged);
            // 
            // checkEdit_DistributedClock
            // 
            resources.ApplyResources(this.checkEdit_DistributedClock, "checkEdit_DistributedClock");
            this.checkEdit_DistributedClock.Name = "checkEdit_DistributedClock";
            this.checkEdit_DistributedClock.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_DistributedClock.Properties.Appearance.Font")));
            this.checkEdit_DistributedClock.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_DistributedClock.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_DistributedClock.Properties.AutoHeight")));
            this.checkEdit_DistributedClock.Properties.Caption = resources.GetString("checkEdit_DistributedClock.Properties.Caption");
            this.checkEdit_DistributedClock.CheckedChanged += new System.EventHandler(this.checkEdit_DistributedClock_CheckedChanged);
            // 
            // checkEdit_Slave_IOMapping
            // 
            resources.ApplyResources(this.checkEdit_Slave_IOMapping, "checkEdit_Slave_IOMapping");
            this.checkEdit_Slave_IOMapping.Name = "checkEdit_Slave_IOMapping";
            this.checkEdit_Slave_IOMapping.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_Slave_IOMapping.Properties.Appearance.Font")));
            this.checkEdit_Slave_IOMapping.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_Slave_IOMapping.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_Slave_IOMapping.Properties.AutoHeight")));
            this.checkEdit_Slave_IOMapping.Properties.Caption = resources.GetString("checkEdit_Slave_IOMapping.Properties.Caption");
            this.checkEdit_Slave_IOMapping.CheckedChanged += new System.EventHandler(this.checkEdit_Slave_IOMapping_CheckedChanged);
            // 
            // checkEdit_Slave_General
            // 
            resources.ApplyResources(this.checkEdit_Slave_General, "checkEdit_Slave_General");
            this.checkEdit_Slave_General.Name = "checkEdit_Slave_General";
            this.checkEdit_Slave_General.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_Slave_General.Properties.Appearance.Font")));
            this.checkEdit_Slave_General.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_Slave_General.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_Slave_General.Properties.AutoHeight")));
            this.checkEdit_Slave_General.Properties.Caption = resources.GetString("checkEdit_Slave_General.Properties.Caption");
            this.checkEdit_Slave_General.CheckedChanged += new System.EventHandler(this.checkEdit_Slave_General_CheckedChanged);
            // 
            // checkEdit_SlaveConfiguration
            // 
            resources.ApplyResources(this.checkEdit_SlaveConfiguration, "checkEdit_SlaveConfiguration");
            this.checkEdit_SlaveConfiguration.Name = "checkEdit_SlaveConfiguration";
            this.checkEdit_SlaveConfiguration.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_SlaveConfiguration.Properties.Appearance.Font")));
            this.checkEdit_SlaveConfiguration.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_SlaveConfiguration.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_SlaveConfiguration.Properties.AutoHeight")));
            this.checkEdit_SlaveConfiguration.Properties.Caption = resources.GetString("checkEdit_SlaveConfiguration.Properties.Caption");
            this.checkEdit_SlaveConfiguration.CheckedChanged += new System.EventHandler(this.checkEdit_SlaveConfiguration_CheckedChanged);
            // 
            // checkEdit_IOMapping
            // 
            resources.ApplyResources(this.checkEdit_IOMapping, "checkEdit_IOMapping");
            this.checkEdit_IOMapping.Name = "checkEdit_IOMapping";
            this.checkEdit_IOMapping.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_IOMapping.Properties.Appearance.Font")));
            this.checkEdit_IOMapping.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_IOMapping.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_IOMapping.Properties.AutoHeight")));
            this.checkEdit_IOMapping.Properties.Caption = resources.GetString("checkEdit_IOMapping.Properties.Caption");
            this.checkEdit_IOMapping.CheckedChanged += new System.EventHandler(this.checkEdit_IOMapping_CheckedChanged);
            // 
            // checkEdit_Master_General
            // 
            resources.ApplyResources(this.checkEdit_Master_General, "checkEdit_Master_General");
            this.checkEdit_Master_General.Name = "checkEdit_Master_General";
            this.checkEdit_Master_General.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_Master_General.Properties.Appearance.Font")));
            this.checkEdit_Master_General.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_Master_General.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_Master_General.Properties.AutoHeight")));
            this.checkEdit_Master_General.Properties.Caption = resources.GetString("checkEdit_Master_General.Properties.Caption");
            this.checkEdit_Master_General.CheckedChanged += new System.EventHandler(this.checkEdit_Master_General_CheckedChanged);
            // 
            // checkEdit_MasterConfiguration
            // 
            resources.ApplyResources(this.checkEdit_MasterConfiguration, "checkEdit_MasterConfiguration");
            this.checkEdit_MasterConfiguration.Name = "checkEdit_MasterConfiguration";
            this.checkEdit_MasterConfiguration.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_MasterConfiguration.Properties.Appearance.Font")));
            this.checkEdit_MasterConfiguration.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_MasterConfiguration.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_MasterConfiguration.Properties.AutoHeight")));
            this.checkEdit_MasterConfiguration.Properties.Caption = resources.GetString("checkEdit_MasterConfiguration.Properties.Caption");
            this.checkEdit_MasterConfiguration.CheckedChanged += new System.EventHandler(this.checkEdit_MasterConfiguration_CheckedChanged);
            // 
            // checkEdit_Topology
            // 
            resources.ApplyResources(this.checkEdit_Topology, "checkEdit_Topology");
            this.checkEdit_Topology.Name = "checkEdit_Topology";
            this.checkEdit_Topology.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkEdit_Topology.Properties.Appearance.Font")));
            this.checkEdit_Topology.Properties.Appearance.Options.UseFont = true;
            this.checkEdit_Topology.Properties.AutoHeight = ((bool)(resources.GetObject("checkEdit_Topology.Properties.AutoHeight")));
            this.checkEdit_Topology.Properties.Caption = resources.GetString("checkEdit_Topology.Properties.Caption");
            this.checkEdit_Topology.CheckedChanged += new System.EventHandler(this.checkEdit_Topology_CheckedChanged);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.btnPrint, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnCancel, 2, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // btnPrint
            // 
            resources.ApplyResources(this.btnPrint, "btnPrint");
            this.btnPrint.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnPrint.Appearance.Font")));
            this.btnPrint.Appearance.Options.UseFont = true;
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Click += new System.EventHandler(this.simpleButton_Print_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnCancel.Appearance.Font")));
            this.btnCancel.Appearance.Options.UseFont = true;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.simpleButton_Cancel_Click);
            // 
            // splashScreenManager
            // 
            this.splashScreenManager.ClosingDelay = 500;
            // 
            // PrintForm
            // 
            this.Appearance.Options.UseFont = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PrintForm";
            this.ShowIcon = false;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PrintForm_KeyDown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_InitCommands.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_DistributedClock.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_Slave_IOMapping.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_Slave_General.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_SlaveConfiguration.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_IOMapping.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_Master_General.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_MasterConfiguration.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit_Topology.Properties)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox1;
        private DevExpress.XtraEditors.CheckEdit checkEdit_InitCommands;
        private DevExpress.XtraEditors.CheckEdit checkEdit_DistributedClock;
        private DevExpress.XtraEditors.CheckEdit checkEdit_Slave_IOMapping;
        private DevExpress.XtraEditors.CheckEdit checkEdit_Slave_General;
        private DevExpress.XtraEditors.CheckEdit checkEdit_SlaveConfiguration;
        private DevExpress.XtraEditors.CheckEdit checkEdit_IOMapping;
        private DevExpress.XtraEditors.CheckEdit checkEdit_Master_General;
        private DevExpress.XtraEditors.CheckEdit checkEdit_MasterConfiguration;
        private DevExpress.XtraEditors.CheckEdit checkEdit_Topology;
        private DevExpress.XtraEditors.SimpleButton btnPrint;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager;
    }
}
