namespace ECATBuilder
{
    partial class SlaveConfigForm
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SlaveConfigForm));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage_General = new System.Windows.Forms.TabPage();
            this.lb_PortA = new System.Windows.Forms.Label();
            this.tableLayoutPanel15 = new System.Windows.Forms.TableLayoutPanel();
            this.panel8 = new System.Windows.Forms.Panel();
            this.lb_UnitName = new System.Windows.Forms.Label();
            this.label_VerNum_Edit = new System.Windows.Forms.Label();
            this.label_ProdCode_Edit = new System.Windows.Forms.Label();
            this.label_Vendor_Edit = new System.Windows.Forms.Label();
            this.label_Descr_Edit = new System.Windows.Forms.Label();
            this.numUpDown_NodeId = new System.Windows.Forms.NumericUpDown();
            this.label_VerNum = new System.Windows.Forms.Label();
            this.label_ProdCode = new System.Windows.Forms.Label();
            this.label_Vendor = new System.Windows.Forms.Label();
            this.label_Descr = new System.Windows.Forms.Label();
            this.label_UnitName = new System.Windows.Forms.Label();
            this.label_NodeId = new System.Windows.Forms.Label();
            this.panel9 = new System.Windows.Forms.Panel();
            this.lblPhysicsValue = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lb_PortC = new System.Windows.Forms.Label();
            this.lb_PortB = new System.Windows.Forms.Label();
            this.lb_PortD = new System.Windows.Forms.Label();
            this.label_PortC = new System.Windows.Forms.Label();
            this.label_PortB = new System.Windows.Forms.Label();
            this.label_PortD = new System.Windows.Forms.Label();
            this.label_PortA = new System.Windows.Forms.Label();
            this.label_Ports = new System.Windows.Forms.Label();
            this.panel10 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.checkEditRevisionNo = new DevExpress.XtraEditors.CheckEdit();
            this.checkEditProductID = new DevExpress.XtraEditors.CheckEdit();
            this.checkEditVendorID = new DevExpress.XtraEditors.CheckEdit();
            this.tabPage_PdoMapping = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.cellMergeTreeList_Output = new MergeCellTreeList.CellMergeTreeList();
            this.treeListColumn_Output_Name = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Output_Index = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Output_Length = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Output_SectionName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label17 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label18 = new System.Windows.Forms.Label();
            this.cellMergeTreeList_Input = new MergeCellTreeList.CellMergeTreeList();
            this.treeListColumn_Input_Name = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Input_Index = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Input_Length = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn_Input_SectionName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.btnPdoMappingEdit = new DevExpress.XtraEditors.SimpleButton();
            this.btnPdoMappingDelete = new DevExpress.XtraEditors.SimpleButton();
            this.tabPage_IOMapping = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.btnAutoFillSymbol = new DevExpress.XtraEditors.SimpleButton();
            this.btnClearSymbol = new DevExpress.XtraEditors.SimpleButton();
            this.IOMapping_TreeList = new DevExpress.XtraTreeList.TreeList();
            this.Variables_Name = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Variables_Datatype = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Variables_Offset = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Variables_Size = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Variables_Variables = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Variables_Comment = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Variables_Key = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Variables = new System.Windows.Forms.Label();
            this.tabPage_InitCmd = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.lb_InitCommands = new System.Windows.Forms.Label();
            this.treeList_InitCmd = new DevExpress.XtraTreeList.TreeList();
            this.InittreeList_Transition = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.InittreeList_Protocol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.InittreeList_Index = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.InittreeList_Value = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.InittreeList_Comment = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.InittreeList_Access = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_Section = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.tableLayoutPanel9 = new System.Windows.Forms.TableLayoutPanel();
            this.btnInitCmdEdit = new DevExpress.XtraEditors.SimpleButton();
            this.btnInitCmdDelete = new DevExpress.XtraEditors.SimpleButton();
            this.btnInitCmdNew = new DevExpress.XtraEditors.SimpleButton();
            this.btnInitCmdCopy = new DevExpress.XtraEditors.SimpleButton();
            this.tabPage_Para = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel10 = new System.Windows.Forms.TableLayoutPanel();
            this.treeList_Parameter = new DevExpress.XtraTreeList.TreeList();
            this.treeList_ParaIndex = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaFlags = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaType = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaValue = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.label3 = new System.Windows.Forms.Label();
            this.tableLayoutPanel12 = new System.Windows.Forms.TableLayoutPanel();
            this.btnParaUpload = new DevExpress.XtraEditors.SimpleButton();
            this.btnParaAdd = new DevExpress.XtraEditors.SimpleButton();
            this.btnParaDelete = new DevExpress.XtraEditors.SimpleButton();
            this.btnParaDownloadAll = new DevExpress.XtraEditors.SimpleButton();
            this.tabPage_distributedClock = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.cB_OperationMode = new DevExpress.XtraEditors.ComboBoxEdit();
            this.tB_ShiftTime2 = new System.Windows.Forms.TextBox();
            this.tB_SyncUnitCycle = new System.Windows.Forms.TextBox();
            this.lb_ShitTime2 = new System.Windows.Forms.Label();
            this.lb_SyncUnitCycle = new System.Windows.Forms.Label();
            this.lb_OperationMode = new System.Windows.Forms.Label();
            this.lb_DistributedClock = new System.Windows.Forms.Label();
            this.tabPage_AdvOptions = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel11 = new System.Windows.Forms.TableLayoutPanel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.cB_CheckRevNum = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cB_PotentialReferenceClock = new System.Windows.Forms.CheckBox();
            this.lb_DistributedClocks = new System.Windows.Forms.Label();
            this.lb_ms6 = new System.Windows.Forms.Label();
            this.numUpDown_Cyclic = new System.Windows.Forms.NumericUpDown();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rB_StateChange = new System.Windows.Forms.RadioButton();
            this.rB_Cyclic = new System.Windows.Forms.RadioButton();
            this.lb_MailboxMode = new System.Windows.Forms.Label();
            this.numeUpDown_SMWatchdog = new System.Windows.Forms.NumericUpDown();
            this.numeUpDown_PDIWatchdog = new System.Windows.Forms.NumericUpDown();
            this.numUpDown_Multiplier = new System.Windows.Forms.NumericUpDown();
            this.cB_SetSMWatchdog = new System.Windows.Forms.CheckBox();
            this.cB_SetPDIWatchdog = new System.Windows.Forms.CheckBox();
            this.cB_SetMultiplier = new System.Windows.Forms.CheckBox();
            this.lb_OverwriteWatchdog = new System.Windows.Forms.Label();
            this.lb_bytes2 = new System.Windows.Forms.Label();
            this.numUpDown_InputSize = new System.Windows.Forms.NumericUpDown();
            this.cB_InputSize = new System.Windows.Forms.CheckBox();
            this.lb_bytes1 = new System.Windows.Forms.Label();
            this.numUpDown_OutputSize = new System.Windows.Forms.NumericUpDown();
            this.cB_OutputSize = new System.Windows.Forms.CheckBox();
            this.lb_OverwriteMailboxSize = new System.Windows.Forms.Label();
            this.lb_ms5 = new System.Windows.Forms.Label();
            this.lb_ms4 = new System.Windows.Forms.Label();
            this.lb_ms3 = new System.Windows.Forms.Label();
            this.lb_OpSafeOp = new System.Windows.Forms.Label();
            this.lb_BacktoPreOp = new System.Windows.Forms.Label();
            this.numUpDown_OpSafeOp = new System.Windows.Forms.NumericUpDown();
            this.numUpDown_BacktoPreOp = new System.Windows.Forms.NumericUpDown();
            this.numUpDown_PreOpSafeOp = new System.Windows.Forms.NumericUpDown();
            this.lb_InitPreOp = new System.Windows.Forms.Label();
            this.lb_ms2 = new System.Windows.Forms.Label();
            this.lb_ms1 = new System.Windows.Forms.Label();
            this.numUpDown_InitPreOp = new System.Windows.Forms.NumericUpDown();
            this.lb_PreOpSafeOp = new System.Windows.Forms.Label();
            this.UpDown_SDOAccess = new System.Windows.Forms.NumericUpDown();
            this.lb_SDOAccess = new System.Windows.Forms.Label();
            this.lb_Timeouts = new System.Windows.Forms.Label();
            this.cB_DisableLRW = new System.Windows.Forms.CheckBox();
            this.lb_ProcessDataMode = new System.Windows.Forms.Label();
            this.cB_CheckSerialNumber = new System.Windows.Forms.CheckBox();
            this.cB_CheckRevisionNumber = new System.Windows.Forms.CheckBox();
            this.cB_CheckProductCode = new System.Windows.Forms.CheckBox();
            this.cB_CheckVenderID = new System.Windows.Forms.CheckBox();
            this.lb_StartupChecking = new System.Windows.Forms.Label();
            this.tabPage_Modules = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel13 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.simpleButtonUnplug = new DevExpress.XtraEditors.SimpleButton();
            this.label2 = new System.Windows.Forms.Label();
            this.simpleButtonPlug = new DevExpress.XtraEditors.SimpleButton();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.labelControlModuleIdent = new DevExpress.XtraEditors.LabelControl();
            this.labelControlModuleName = new DevExpress.XtraEditors.LabelControl();
            this.labelControlModuleDetailName = new DevExpress.XtraEditors.LabelControl();
            this.labelControlSlotIndex = new DevExpress.XtraEditors.LabelControl();
            this.labelControlSlotName = new DevExpress.XtraEditors.LabelControl();
            this.labelControlVendorName = new DevExpress.XtraEditors.LabelControl();
            this.labelControl10 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl9 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutPanel14 = new System.Windows.Forms.TableLayoutPanel();
            this.treeListSlot = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumnSlot = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.splashScreenManager = new DevExpress.XtraSplashScreen.SplashScreenManager(this, typeof(EIPBuilder.EIP.MyWaitForm), true, true);
            this.tabControl.SuspendLayout();
            this.tabPage_General.SuspendLayout();
            this.tableLayoutPanel15.SuspendLayout();
            this.panel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_NodeId)).BeginInit();
            this.panel9.SuspendLayout();
            this.panel10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditRevisionNo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditProductID.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditVendorID.Properties)).BeginInit();
            this.tabPage_PdoMapping.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cellMergeTreeList_Output)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cellMergeTreeList_Input)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit)).BeginInit();
            this.tableLayoutPanel3.SuspendLayout();
            this.tabPage_IOMapping.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.IOMapping_TreeList)).BeginInit();
            this.tabPage_InitCmd.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_InitCmd)).BeginInit();
            this.tableLayoutPanel9.SuspendLayout();
            this.tabPage_Para.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.tableLayoutPanel10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_Parameter)).BeginInit();
            this.tableLayoutPanel12.SuspendLayout();
            this.tabPage_distributedClock.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cB_OperationMode.Properties)).BeginInit();
            this.tabPage_AdvOptions.SuspendLayout();
            this.tableLayoutPanel11.SuspendLayout();
            this.panel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cB_CheckRevNum.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_Cyclic)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeUpDown_SMWatchdog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeUpDown_PDIWatchdog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_Multiplier)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_InputSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_OutputSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_OpSafeOp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_BacktoPreOp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_PreOpSafeOp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_InitPreOp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UpDown_SDOAccess)).BeginInit();
            this.tabPage_Modules.SuspendLayout();
            this.tableLayoutPanel13.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.tableLayoutPanel14.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeListSlot)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.tabPage_General);
            this.tabControl.Controls.Add(this.tabPage_PdoMapping);
            this.tabControl.Controls.Add(this.tabPage_IOMapping);
            this.tabControl.Controls.Add(this.tabPage_InitCmd);
            this.tabControl.Controls.Add(this.tabPage_Para);
            this.tabControl.Controls.Add(this.tabPage_distributedClock);
            this.tabControl.Controls.Add(this.tabPage_AdvOptions);
            this.tabControl.Controls.Add(this.tabPage_Modules);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabPage_General
            // 
            resources.ApplyResources(this.tabPage_General, "tabPage_General");
            this.tabPage_General.Controls.Add(this.lb_PortA);
            this.tabPage_General.Controls.Add(this.tableLayoutPanel15);
            this.tabPage_General.Name = "tabPage_General";
            this.tabPage_General.UseVisualStyleBackColor = true;
            this.tabPage_General.Leave += new System.EventHandler(this.tabPage_Leave);
            // 
            // lb_PortA
            // 
            resources.ApplyResources(this.lb_PortA, "lb_PortA");
            this.lb_PortA.Name = "lb_PortA";
            // 
            // tableLayoutPanel15
            // 
            resources.ApplyResources(this.tableLayoutPanel15, "tableLayoutPanel15");
            this.tableLayoutPanel15.Controls.Add(this.panel8, 0, 0);
            this.tableLayoutPanel15.Controls.Add(this.panel9, 1, 0);
            this.tableLayoutPanel15.Controls.Add(this.panel10, 2, 0);
            this.tableLayoutPanel15.Name = "tableLayoutPanel15";
            // 
            // panel8
            // 
            resources.ApplyResources(this.panel8, "panel8");
            this.panel8.Controls.Add(this.lb_UnitName);
            this.panel8.Controls.Add(this.label_VerNum_Edit);
            this.panel8.Controls.Add(this.label_ProdCode_Edit);
            this.panel8.Controls.Add(this.label_Vendor_Edit);
            this.panel8.Controls.Add(this.label_Descr_Edit);
            this.panel8.Controls.Add(this.numUpDown_NodeId);
            this.panel8.Controls.Add(this.label_VerNum);
            this.panel8.Controls.Add(this.label_ProdCode);
            this.panel8.Controls.Add(this.label_Vendor);
            this.panel8.Controls.Add(this.label_Descr);
            this.panel8.Controls.Add(this.label_UnitName);
            this.panel8.Controls.Add(this.label_NodeId);
            this.panel8.Name = "panel8";
            // 
            // lb_UnitName
            // 
            resources.ApplyResources(this.lb_UnitName, "lb_UnitName");
            this.lb_UnitName.Name = "lb_UnitName";
            // 
            // label_VerNum_Edit
            // 
            resources.ApplyResources(this.label_VerNum_Edit, "label_VerNum_Edit");
            this.label_VerNum_Edit.Name = "label_VerNum_Edit";
            // 
            // label_ProdCode_Edit
            // 
            resources.ApplyResources(this.label_ProdCode_Edit, "label_ProdCode_Edit");
            this.label_ProdCode_Edit.Name = "label_ProdCode_Edit";
            // 
            // label_Vendor_Edit
            // 
            resources.ApplyResources(this.label_Vendor_Edit, "label_Vendor_Edit");
            this.label_Vendor_Edit.Name = "label_Vendor_Edit";
            // 
            // label_Descr_Edit
            // 
            resources.ApplyResources(this.label_Descr_Edit, "label_Descr_Edit");
            this.label_Descr_Edit.Name = "label_Descr_Edit";
            // 
            // numUpDown_NodeId
            // 
            resources.ApplyResources(this.numUpDown_NodeId, "numUpDown_NodeId");
            this.numUpDown_NodeId.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numUpDown_NodeId.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numUpDown_NodeId.Name = "numUpDown_NodeId";
            this.numUpDown_NodeId.Value = new decimal(new int[] {
            1001,
            0,
            0,
            0});
            this.numUpDown_NodeId.ValueChanged += new System.EventHandler(this.numUpDown_NodeId_ValueChanged);
            // 
            // label_VerNum
            // 
            resources.ApplyResources(this.label_VerNum, "label_VerNum");
            this.label_VerNum.Name = "label_VerNum";
            // 
            // label_ProdCode
            // 
            resources.ApplyResources(this.label_ProdCode, "label_ProdCode");
            this.label_ProdCode.Name = "label_ProdCode";
            // 
            // label_Vendor
            // 
            resources.ApplyResources(this.label_Vendor, "label_Vendor");
            this.label_Vendor.Name = "label_Vendor";
            // 
            // label_Descr
            // 
            resources.ApplyResources(this.label_Descr, "label_Descr");
            this.label_Descr.Name = "label_Descr";
            // 
            // label_UnitName
            // 
            resources.ApplyResources(this.label_UnitName, "label_UnitName");
            this.label_UnitName.Name = "label_UnitName";
            // 
            // label_NodeId
            // 
            resources.ApplyResources(this.label_NodeId, "label_NodeId");
            this.label_NodeId.Name = "label_NodeId";
            // 
            // panel9
            // 
            resources.ApplyResources(this.panel9, "panel9");
            this.panel9.Controls.Add(this.lblPhysicsValue);
            this.panel9.Controls.Add(this.label1);
            this.panel9.Controls.Add(this.lb_PortC);
            this.panel9.Controls.Add(this.lb_PortB);
            this.panel9.Controls.Add(this.lb_PortD);
            this.panel9.Controls.Add(this.label_PortC);
            this.panel9.Controls.Add(this.label_PortB);
            this.panel9.Controls.Add(this.label_PortD);
            this.panel9.Controls.Add(this.label_PortA);
            this.panel9.Controls.Add(this.label_Ports);
            this.panel9.Name = "panel9";
            // 
            // lblPhysicsValue
            // 
            resources.ApplyResources(this.lblPhysicsValue, "lblPhysicsValue");
            this.lblPhysicsValue.Name = "lblPhysicsValue";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lb_PortC
            // 
            resources.ApplyResources(this.lb_PortC, "lb_PortC");
            this.lb_PortC.Name = "lb_PortC";
            // 
            // lb_PortB
            // 
            resources.ApplyResources(this.lb_PortB, "lb_PortB");
            this.lb_PortB.Name = "lb_PortB";
            // 
            // lb_PortD
            // 
            resources.ApplyResources(this.lb_PortD, "lb_PortD");
            this.lb_PortD.Name = "lb_PortD";
            // 
            // label_PortC
            // 
            resources.ApplyResources(this.label_PortC, "label_PortC");
            this.label_PortC.Name = "label_PortC";
            // 
            // label_PortB
            // 
            resources.ApplyResources(this.label_PortB, "label_PortB");
            this.label_PortB.Name = "label_PortB";
            // 
            // label_PortD
            // 
            resources.ApplyResources(this.label_PortD, "label_PortD");
            this.label_PortD.Name = "label_PortD";
            // 
            // label_PortA
            // 
            resources.ApplyResources(this.label_PortA, "label_PortA");
            this.label_PortA.Name = "label_PortA";
            // 
            // label_Ports
            // 
            resources.ApplyResources(this.label_Ports, "label_Ports");
            this.label_Ports.Name = "label_Ports";
            // 
            // panel10
            // 
            resources.ApplyResources(this.panel10, "panel10");
            this.panel10.Controls.Add(this.label4);
            this.panel10.Controls.Add(this.checkEditRevisionNo);
            this.panel10.Controls.Add(this.checkEditProductID);
            this.panel10.Controls.Add(this.checkEditVendorID);
            this.panel10.Name = "panel10";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // checkEditRevisionNo
            // 
            resources.ApplyResources(this.checkEditRevisionNo, "checkEditRevisionNo");
            this.checkEditRevisionNo.Name = "checkEditRevisionNo";
            this.checkEditRevisionNo.Properties.AccessibleDescription = resources.GetString("checkEditRevisionNo.Properties.AccessibleDescription");
            this.checkEditRevisionNo.Properties.AccessibleName = resources.GetString("checkEditRevisionNo.Properties.AccessibleName");
            this.checkEditRevisionNo.Properties.AutoHeight = ((bool)(resources.GetObject("checkEditRevisionNo.Properties.AutoHeight")));
            this.checkEditRevisionNo.Properties.Caption = resources.GetString("checkEditRevisionNo.Properties.Caption");
            this.checkEditRevisionNo.Properties.DisplayValueChecked = resources.GetString("checkEditRevisionNo.Properties.DisplayValueChecked");
            this.checkEditRevisionNo.Properties.DisplayValueGrayed = resources.GetString("checkEditRevisionNo.Properties.DisplayValueGrayed");
            this.checkEditRevisionNo.Properties.DisplayValueUnchecked = resources.GetString("checkEditRevisionNo.Properties.DisplayValueUnchecked");
            this.checkEditRevisionNo.Properties.GlyphVerticalAlignment = ((DevExpress.Utils.VertAlignment)(resources.GetObject("checkEditRevisionNo.Properties.GlyphVerticalAlignment")));
            this.checkEditRevisionNo.CheckedChanged += new System.EventHandler(this.checkEditRevisionNo_CheckedChanged);
            // 
            // checkEditProductID
            // 
            resources.ApplyResources(this.checkEditProductID, "checkEditProductID");
            this.checkEditProductID.Name = "checkEditProductID";
            this.checkEditProductID.Properties.AccessibleDescription = resources.GetString("checkEditProductID.Properties.AccessibleDescription");
            this.checkEditProductID.Properties.AccessibleName = resources.GetString("checkEditProductID.Properties.AccessibleName");
            this.checkEditProductID.Properties.AutoHeight = ((bool)(resources.GetObject("checkEditProductID.Properties.AutoHeight")));
            this.checkEditProductID.Properties.Caption = resources.GetString("checkEditProductID.Properties.Caption");
            this.checkEditProductID.Properties.DisplayValueChecked = resources.GetString("checkEditProductID.Properties.DisplayValueChecked");
            this.checkEditProductID.Properties.DisplayValueGrayed = resources.GetString("checkEditProductID.Properties.DisplayValueGrayed");
            this.checkEditProductID.Properties.DisplayValueUnchecked = resources.GetString("checkEditProductID.Properties.DisplayValueUnchecked");
            this.checkEditProductID.Properties.GlyphVerticalAlignment = ((DevExpress.Utils.VertAlignment)(resources.GetObject("checkEditProductID.Properties.GlyphVerticalAlignment")));
            this.checkEditProductID.CheckedChanged += new System.EventHandler(this.checkEditProductID_CheckedChanged);
            // 
            // checkEditVendorID
            // 
            resources.ApplyResources(this.checkEditVendorID, "checkEditVendorID");
            this.checkEditVendorID.Name = "checkEditVendorID";
            this.checkEditVendorID.Properties.AccessibleDescription = resources.GetString("checkEditVendorID.Properties.AccessibleDescription");
            this.checkEditVendorID.Properties.AccessibleName = resources.GetString("checkEditVendorID.Properties.AccessibleName");
            this.checkEditVendorID.Properties.AutoHeight = ((bool)(resources.GetObject("checkEditVendorID.Properties.AutoHeight")));
            this.checkEditVendorID.Properties.Caption = resources.GetString("checkEditVendorID.Properties.Caption");
            this.checkEditVendorID.Properties.DisplayValueChecked = resources.GetString("checkEditVendorID.Properties.DisplayValueChecked");
            this.checkEditVendorID.Properties.DisplayValueGrayed = resources.GetString("checkEditVendorID.Properties.DisplayValueGrayed");
            this.checkEditVendorID.Properties.DisplayValueUnchecked = resources.GetString("checkEditVendorID.Properties.DisplayValueUnchecked");
            this.checkEditVendorID.Properties.GlyphVerticalAlignment = ((DevExpress.Utils.VertAlignment)(resources.GetObject("checkEditVendorID.Properties.GlyphVerticalAlignment")));
            this.checkEditVendorID.CheckedChanged += new System.EventHandler(this.checkEditVendorID_CheckedChanged);
            // 
            // tabPage_PdoMapping
            // 
            resources.ApplyResources(this.tabPage_PdoMapping, "tabPage_PdoMapping");
            this.tabPage_PdoMapping.Controls.Add(this.tableLayoutPanel2);
            this.tabPage_PdoMapping.Name = "tabPage_PdoMapping";
            this.tabPage_PdoMapping.UseVisualStyleBackColor = true;
            this.tabPage_PdoMapping.Leave += new System.EventHandler(this.tabPage_Leave);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.cellMergeTreeList_Output, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel3, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.cellMergeTreeList_Input, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // cellMergeTreeList_Output
            // 
            resources.ApplyResources(this.cellMergeTreeList_Output, "cellMergeTreeList_Output");
            this.cellMergeTreeList_Output.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn_Output_Name,
            this.treeListColumn_Output_Index,
            this.treeListColumn_Output_Length,
            this.treeListColumn_Output_SectionName});
            this.cellMergeTreeList_Output.Cursor = System.Windows.Forms.Cursors.Default;
            this.cellMergeTreeList_Output.Name = "cellMergeTreeList_Output";
            this.cellMergeTreeList_Output.OptionsMenu.EnableColumnMenu = false;
            this.cellMergeTreeList_Output.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1});
            this.cellMergeTreeList_Output.CustomNodeCellEdit += new DevExpress.XtraTreeList.GetCustomNodeCellEditEventHandler(this.cellMergeTreeList_CustomNodeCellEdit);
            this.cellMergeTreeList_Output.AfterFocusNode += new DevExpress.XtraTreeList.NodeEventHandler(this.cellMergeTreeList_Output_AfterFocusNode);
            this.cellMergeTreeList_Output.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.TreeListDrawCell);
            this.cellMergeTreeList_Output.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.cellMergeTreeList_Output_ShowingEditor);
            // 
            // treeListColumn_Output_Name
            // 
            resources.ApplyResources(this.treeListColumn_Output_Name, "treeListColumn_Output_Name");
            this.treeListColumn_Output_Name.FieldName = "Name";
            this.treeListColumn_Output_Name.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumn_Output_Name.ImageOptions.ImageIndex")));
            this.treeListColumn_Output_Name.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumn_Output_Name.ImageOptions.SvgImage")));
            this.treeListColumn_Output_Name.Name = "treeListColumn_Output_Name";
            this.treeListColumn_Output_Name.OptionsColumn.AllowSort = false;
            this.treeListColumn_Output_Name.OptionsFilter.AllowFilter = false;
            // 
            // treeListColumn_Output_Index
            // 
            resources.ApplyResources(this.treeListColumn_Output_Index, "treeListColumn_Output_Index");
            this.treeListColumn_Output_Index.FieldName = "Index";
            this.treeListColumn_Output_Index.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumn_Output_Index.ImageOptions.ImageIndex")));
            this.treeListColumn_Output_Index.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumn_Output_Index.ImageOptions.SvgImage")));
            this.treeListColumn_Output_Index.Name = "treeListColumn_Output_Index";
            this.treeListColumn_Output_Index.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Output_Index.OptionsColumn.AllowSort = false;
            this.treeListColumn_Output_Index.OptionsFilter.AllowFilter = false;
            // 
            // treeListColumn_Output_Length
            // 
            resources.ApplyResources(this.treeListColumn_Output_Length, "treeListColumn_Output_Length");
            this.treeListColumn_Output_Length.FieldName = "Length";
            this.treeListColumn_Output_Length.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumn_Output_Length.ImageOptions.ImageIndex")));
            this.treeListColumn_Output_Length.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumn_Output_Length.ImageOptions.SvgImage")));
            this.treeListColumn_Output_Length.Name = "treeListColumn_Output_Length";
            this.treeListColumn_Output_Length.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Output_Length.OptionsColumn.AllowSort = false;
            this.treeListColumn_Output_Length.OptionsFilter.AllowFilter = false;
            // 
            // treeListColumn_Output_SectionName
            // 
            resources.ApplyResources(this.treeListColumn_Output_SectionName, "treeListColumn_Output_SectionName");
            this.treeListColumn_Output_SectionName.FieldName = "SectionName";
            this.treeListColumn_Output_SectionName.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumn_Output_SectionName.ImageOptions.ImageIndex")));
            this.treeListColumn_Output_SectionName.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumn_Output_SectionName.ImageOptions.SvgImage")));
            this.treeListColumn_Output_SectionName.Name = "treeListColumn_Output_SectionName";
            this.treeListColumn_Output_SectionName.OptionsColumn.AllowSort = false;
            this.treeListColumn_Output_SectionName.OptionsFilter.AllowFilter = false;
            // 
            // repositoryItemCheckEdit1
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit1, "repositoryItemCheckEdit1");
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.label17);
            this.panel2.Name = "panel2";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.label18);
            this.panel3.Name = "panel3";
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // cellMergeTreeList_Input
            // 
            resources.ApplyResources(this.cellMergeTreeList_Input, "cellMergeTreeList_Input");
            this.cellMergeTreeList_Input.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn_Input_Name,
            this.treeListColumn_Input_Index,
            this.treeListColumn_Input_Length,
            this.treeListColumn_Input_SectionName});
            this.cellMergeTreeList_Input.Cursor = System.Windows.Forms.Cursors.Default;
            this.cellMergeTreeList_Input.Name = "cellMergeTreeList_Input";
            this.cellMergeTreeList_Input.OptionsMenu.EnableColumnMenu = false;
            this.cellMergeTreeList_Input.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit});
            this.cellMergeTreeList_Input.CustomNodeCellEdit += new DevExpress.XtraTreeList.GetCustomNodeCellEditEventHandler(this.cellMergeTreeList_CustomNodeCellEdit);
            this.cellMergeTreeList_Input.AfterFocusNode += new DevExpress.XtraTreeList.NodeEventHandler(this.cellMergeTreeList_Input_AfterFocusNode);
            this.cellMergeTreeList_Input.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.TreeListDrawCell);
            this.cellMergeTreeList_Input.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.cellMergeTreeList_Input_ShowingEditor);
            // 
            // treeListColumn_Input_Name
            // 
            resources.ApplyResources(this.treeListColumn_Input_Name, "treeListColumn_Input_Name");
            this.treeListColumn_Input_Name.FieldName = "Name";
            this.treeListColumn_Input_Name.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumn_Input_Name.ImageOptions.ImageIndex")));
            this.treeListColumn_Input_Name.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumn_Input_Name.ImageOptions.SvgImage")));
            this.treeListColumn_Input_Name.Name = "treeListColumn_Input_Name";
            this.treeListColumn_Input_Name.OptionsColumn.AllowSort = false;
            this.treeListColumn_Input_Name.OptionsFilter.AllowFilter = false;
            // 
            // treeListColumn_Input_Index
            // 
            resources.ApplyResources(this.treeListColumn_Input_Index, "treeListColumn_Input_Index");
            this.treeListColumn_Input_Index.FieldName = "Index";
            this.treeListColumn_Input_Index.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumn_Input_Index.ImageOptions.ImageIndex")));
            this.treeListColumn_Input_Index.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumn_Input_Index.ImageOptions.SvgImage")));
            this.treeListColumn_Input_Index.Name = "treeListColumn_Input_Index";
            this.treeListColumn_Input_Index.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Input_Index.OptionsColumn.AllowSort = false;
            this.treeListColumn_Input_Index.OptionsFilter.AllowFilter = false;
            // 
            // treeListColumn_Input_Length
            // 
            resources.ApplyResources(this.treeListColumn_Input_Length, "treeListColumn_Input_Length");
            this.treeListColumn_Input_Length.FieldName = "Length";
            this.treeListColumn_Input_Length.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumn_Input_Length.ImageOptions.ImageIndex")));
            this.treeListColumn_Input_Length.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumn_Input_Length.ImageOptions.SvgImage")));
            this.treeListColumn_Input_Length.Name = "treeListColumn_Input_Length";
            this.treeListColumn_Input_Length.OptionsColumn.AllowEdit = false;
            this.treeListColumn_Input_Length.OptionsColumn.AllowSort = false;
            this.treeListColumn_Input_Length.OptionsFilter.AllowFilter = false;
            // 
            // treeListColumn_Input_SectionName
            // 
            resources.ApplyResources(this.treeListColumn_Input_SectionName, "treeListColumn_Input_SectionName");
            this.treeListColumn_Input_SectionName.FieldName = "SectionName";
            this.treeListColumn_Input_SectionName.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumn_Input_SectionName.ImageOptions.ImageIndex")));
            this.treeListColumn_Input_SectionName.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumn_Input_SectionName.ImageOptions.SvgImage")));
            this.treeListColumn_Input_SectionName.Name = "treeListColumn_Input_SectionName";
            this.treeListColumn_Input_SectionName.OptionsColumn.AllowSort = false;
            this.treeListColumn_Input_SectionName.OptionsFilter.AllowFilter = false;
            // 
            // repositoryItemCheckEdit
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit, "repositoryItemCheckEdit");
            this.repositoryItemCheckEdit.Name = "repositoryItemCheckEdit";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.btnPdoMappingEdit, 3, 0);
            this.tableLayoutPanel3.Controls.Add(this.btnPdoMappingDelete, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // btnPdoMappingEdit
            // 
            resources.ApplyResources(this.btnPdoMappingEdit, "btnPdoMappingEdit");
            this.btnPdoMappingEdit.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnPdoMappingEdit.Appearance.Font")));
            this.btnPdoMappingEdit.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnPdoMappingEdit.Appearance.FontSizeDelta")));
            this.btnPdoMappingEdit.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnPdoMappingEdit.Appearance.FontStyleDelta")));
            this.btnPdoMappingEdit.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnPdoMappingEdit.Appearance.GradientMode")));
            this.btnPdoMappingEdit.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnPdoMappingEdit.Appearance.Image")));
            this.btnPdoMappingEdit.Appearance.Options.UseFont = true;
            this.btnPdoMappingEdit.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnPdoMappingEdit.ImageOptions.ImageIndex")));
            this.btnPdoMappingEdit.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnPdoMappingEdit.ImageOptions.SvgImage")));
            this.btnPdoMappingEdit.Name = "btnPdoMappingEdit";
            this.btnPdoMappingEdit.Click += new System.EventHandler(this.edit_btn_Click);
            // 
            // btnPdoMappingDelete
            // 
            resources.ApplyResources(this.btnPdoMappingDelete, "btnPdoMappingDelete");
            this.btnPdoMappingDelete.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnPdoMappingDelete.Appearance.Font")));
            this.btnPdoMappingDelete.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnPdoMappingDelete.Appearance.FontSizeDelta")));
            this.btnPdoMappingDelete.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnPdoMappingDelete.Appearance.FontStyleDelta")));
            this.btnPdoMappingDelete.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnPdoMappingDelete.Appearance.GradientMode")));
            this.btnPdoMappingDelete.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnPdoMappingDelete.Appearance.Image")));
            this.btnPdoMappingDelete.Appearance.Options.UseFont = true;
            this.btnPdoMappingDelete.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnPdoMappingDelete.ImageOptions.ImageIndex")));
            this.btnPdoMappingDelete.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnPdoMappingDelete.ImageOptions.SvgImage")));
            this.btnPdoMappingDelete.Name = "btnPdoMappingDelete";
            this.btnPdoMappingDelete.Click += new System.EventHandler(this.delete_btn_Click);
            // 
            // tabPage_IOMapping
            // 
            resources.ApplyResources(this.tabPage_IOMapping, "tabPage_IOMapping");
            this.tabPage_IOMapping.Controls.Add(this.tableLayoutPanel4);
            this.tabPage_IOMapping.Name = "tabPage_IOMapping";
            this.tabPage_IOMapping.UseVisualStyleBackColor = true;
            this.tabPage_IOMapping.Leave += new System.EventHandler(this.tabPage_Leave);
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel5, 1, 2);
            this.tableLayoutPanel4.Controls.Add(this.IOMapping_TreeList, 1, 1);
            this.tableLayoutPanel4.Controls.Add(this.Variables, 1, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // tableLayoutPanel5
            // 
            resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
            this.tableLayoutPanel5.Controls.Add(this.btnAutoFillSymbol, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.btnClearSymbol, 2, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            // 
            // btnAutoFillSymbol
            // 
            resources.ApplyResources(this.btnAutoFillSymbol, "btnAutoFillSymbol");
            this.btnAutoFillSymbol.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnAutoFillSymbol.Appearance.Font")));
            this.btnAutoFillSymbol.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnAutoFillSymbol.Appearance.FontSizeDelta")));
            this.btnAutoFillSymbol.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnAutoFillSymbol.Appearance.FontStyleDelta")));
            this.btnAutoFillSymbol.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnAutoFillSymbol.Appearance.GradientMode")));
            this.btnAutoFillSymbol.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoFillSymbol.Appearance.Image")));
            this.btnAutoFillSymbol.Appearance.Options.UseFont = true;
            this.btnAutoFillSymbol.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnAutoFillSymbol.ImageOptions.ImageIndex")));
            this.btnAutoFillSymbol.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnAutoFillSymbol.ImageOptions.SvgImage")));
            this.btnAutoFillSymbol.Name = "btnAutoFillSymbol";
            this.btnAutoFillSymbol.Click += new System.EventHandler(this.btn_autoFillSymbol_Click);
            // 
            // btnClearSymbol
            // 
            resources.ApplyResources(this.btnClearSymbol, "btnClearSymbol");
            this.btnClearSymbol.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnClearSymbol.Appearance.Font")));
            this.btnClearSymbol.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnClearSymbol.Appearance.FontSizeDelta")));
            this.btnClearSymbol.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnClearSymbol.Appearance.FontStyleDelta")));
            this.btnClearSymbol.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnClearSymbol.Appearance.GradientMode")));
            this.btnClearSymbol.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSymbol.Appearance.Image")));
            this.btnClearSymbol.Appearance.Options.UseFont = true;
            this.btnClearSymbol.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnClearSymbol.ImageOptions.ImageIndex")));
            this.btnClearSymbol.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnClearSymbol.ImageOptions.SvgImage")));
            this.btnClearSymbol.Name = "btnClearSymbol";
            this.btnClearSymbol.Click += new System.EventHandler(this.btn_ClearSymbol_Click);
            // 
            // IOMapping_TreeList
            // 
            resources.ApplyResources(this.IOMapping_TreeList, "IOMapping_TreeList");
            this.IOMapping_TreeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.Variables_Name,
            this.Variables_Datatype,
            this.Variables_Offset,
            this.Variables_Size,
            this.Variables_Variables,
            this.Variables_Comment,
            this.Variables_Key});
            this.IOMapping_TreeList.Cursor = System.Windows.Forms.Cursors.Default;
            this.IOMapping_TreeList.Name = "IOMapping_TreeList";
            this.IOMapping_TreeList.OptionsMenu.EnableColumnMenu = false;
            this.IOMapping_TreeList.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.IOMapping_TreeList_CellValueChanged);
            // 
            // Variables_Name
            // 
            resources.ApplyResources(this.Variables_Name, "Variables_Name");
            this.Variables_Name.FieldName = "Name";
            this.Variables_Name.ImageOptions.ImageIndex = ((int)(resources.GetObject("Variables_Name.ImageOptions.ImageIndex")));
            this.Variables_Name.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("Variables_Name.ImageOptions.SvgImage")));
            this.Variables_Name.Name = "Variables_Name";
            this.Variables_Name.OptionsColumn.AllowEdit = false;
            this.Variables_Name.OptionsColumn.AllowSort = false;
            this.Variables_Name.OptionsFilter.AllowFilter = false;
            // 
            // Variables_Datatype
            // 
            resources.ApplyResources(this.Variables_Datatype, "Variables_Datatype");
            this.Variables_Datatype.FieldName = "Datatype";
            this.Variables_Datatype.ImageOptions.ImageIndex = ((int)(resources.GetObject("Variables_Datatype.ImageOptions.ImageIndex")));
            this.Variables_Datatype.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("Variables_Datatype.ImageOptions.SvgImage")));
            this.Variables_Datatype.Name = "Variables_Datatype";
            this.Variables_Datatype.OptionsColumn.AllowEdit = false;
            this.Variables_Datatype.OptionsColumn.AllowSort = false;
            this.Variables_Datatype.OptionsFilter.AllowFilter = false;
            // 
            // Variables_Offset
            // 
            resources.ApplyResources(this.Variables_Offset, "Variables_Offset");
            this.Variables_Offset.FieldName = "Offset";
            this.Variables_Offset.ImageOptions.ImageIndex = ((int)(resources.GetObject("Variables_Offset.ImageOptions.ImageIndex")));
            this.Variables_Offset.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("Variables_Offset.ImageOptions.SvgImage")));
            this.Variables_Offset.Name = "Variables_Offset";
            this.Variables_Offset.OptionsColumn.AllowEdit = false;
            this.Variables_Offset.OptionsColumn.AllowSort = false;
            this.Variables_Offset.OptionsFilter.AllowFilter = false;
            this.Variables_Offset.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;
            // 
            // Variables_Size
            // 
            resources.ApplyResources(this.Variables_Size, "Variables_Size");
            this.Variables_Size.FieldName = "Size";
            this.Variables_Size.ImageOptions.ImageIndex = ((int)(resources.GetObject("Variables_Size.ImageOptions.ImageIndex")));
            this.Variables_Size.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("Variables_Size.ImageOptions.SvgImage")));
            this.Variables_Size.Name = "Variables_Size";
            this.Variables_Size.OptionsColumn.AllowEdit = false;
            this.Variables_Size.OptionsColumn.AllowSort = false;
            this.Variables_Size.OptionsFilter.AllowFilter = false;
            // 
            // Variables_Variables
            // 
            resources.ApplyResources(this.Variables_Variables, "Variables_Variables");
            this.Variables_Variables.FieldName = "Variables";
            this.Variables_Variables.ImageOptions.ImageIndex = ((int)(resources.GetObject("Variables_Variables.ImageOptions.ImageIndex")));
            this.Variables_Variables.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("Variables_Variables.ImageOptions.SvgImage")));
            this.Variables_Variables.Name = "Variables_Variables";
            this.Variables_Variables.OptionsColumn.AllowSort = false;
            this.Variables_Variables.OptionsFilter.AllowFilter = false;
            this.Variables_Variables.Tag = "symbol";
            // 
            // Variables_Comment
            // 
            resources.ApplyResources(this.Variables_Comment, "Variables_Comment");
            this.Variables_Comment.FieldName = "Comment";
            this.Variables_Comment.ImageOptions.ImageIndex = ((int)(resources.GetObject("Variables_Comment.ImageOptions.ImageIndex")));
            this.Variables_Comment.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("Variables_Comment.ImageOptions.SvgImage")));
            this.Variables_Comment.Name = "Variables_Comment";
            this.Variables_Comment.OptionsColumn.AllowSort = false;
            this.Variables_Comment.OptionsFilter.AllowFilter = false;
            this.Variables_Comment.Tag = "comment";
            // 
            // Variables_Key
            // 
            resources.ApplyResources(this.Variables_Key, "Variables_Key");
            this.Variables_Key.FieldName = "Key";
            this.Variables_Key.ImageOptions.ImageIndex = ((int)(resources.GetObject("Variables_Key.ImageOptions.ImageIndex")));
            this.Variables_Key.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("Variables_Key.ImageOptions.SvgImage")));
            this.Variables_Key.Name = "Variables_Key";
            this.Variables_Key.OptionsFilter.AllowFilter = false;
            // 
            // Variables
            // 
            resources.ApplyResources(this.Variables, "Variables");
            this.Variables.Name = "Variables";
            // 
            // tabPage_InitCmd
            // 
            resources.ApplyResources(this.tabPage_InitCmd, "tabPage_InitCmd");
            this.tabPage_InitCmd.Controls.Add(this.tableLayoutPanel7);
            this.tabPage_InitCmd.Name = "tabPage_InitCmd";
            this.tabPage_InitCmd.UseVisualStyleBackColor = true;
            this.tabPage_InitCmd.Leave += new System.EventHandler(this.tabPage_Leave);
            // 
            // tableLayoutPanel7
            // 
            resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
            this.tableLayoutPanel7.Controls.Add(this.lb_InitCommands, 1, 0);
            this.tableLayoutPanel7.Controls.Add(this.treeList_InitCmd, 1, 1);
            this.tableLayoutPanel7.Controls.Add(this.tableLayoutPanel9, 1, 2);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            // 
            // lb_InitCommands
            // 
            resources.ApplyResources(this.lb_InitCommands, "lb_InitCommands");
            this.lb_InitCommands.Name = "lb_InitCommands";
            // 
            // treeList_InitCmd
            // 
            resources.ApplyResources(this.treeList_InitCmd, "treeList_InitCmd");
            this.treeList_InitCmd.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.InittreeList_Transition,
            this.InittreeList_Protocol,
            this.InittreeList_Index,
            this.InittreeList_Value,
            this.InittreeList_Comment,
            this.InittreeList_Access,
            this.treeList_Section});
            this.treeList_InitCmd.Cursor = System.Windows.Forms.Cursors.Default;
            this.treeList_InitCmd.Name = "treeList_InitCmd";
            this.treeList_InitCmd.OptionsMenu.EnableColumnMenu = false;
            this.treeList_InitCmd.AfterFocusNode += new DevExpress.XtraTreeList.NodeEventHandler(this.treeList_InitCmd_AfterFocusNode);
            this.treeList_InitCmd.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeList_InitCmd_FocusedNodeChanged);
            // 
            // InittreeList_Transition
            // 
            resources.ApplyResources(this.InittreeList_Transition, "InittreeList_Transition");
            this.InittreeList_Transition.FieldName = "Transition";
            this.InittreeList_Transition.ImageOptions.ImageIndex = ((int)(resources.GetObject("InittreeList_Transition.ImageOptions.ImageIndex")));
            this.InittreeList_Transition.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("InittreeList_Transition.ImageOptions.SvgImage")));
            this.InittreeList_Transition.Name = "InittreeList_Transition";
            this.InittreeList_Transition.OptionsColumn.AllowEdit = false;
            this.InittreeList_Transition.OptionsColumn.AllowSort = false;
            this.InittreeList_Transition.OptionsFilter.AllowFilter = false;
            // 
            // InittreeList_Protocol
            // 
            resources.ApplyResources(this.InittreeList_Protocol, "InittreeList_Protocol");
            this.InittreeList_Protocol.FieldName = "Protocol";
            this.InittreeList_Protocol.ImageOptions.ImageIndex = ((int)(resources.GetObject("InittreeList_Protocol.ImageOptions.ImageIndex")));
            this.InittreeList_Protocol.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("InittreeList_Protocol.ImageOptions.SvgImage")));
            this.InittreeList_Protocol.Name = "InittreeList_Protocol";
            this.InittreeList_Protocol.OptionsColumn.AllowEdit = false;
            this.InittreeList_Protocol.OptionsColumn.AllowSort = false;
            this.InittreeList_Protocol.OptionsFilter.AllowFilter = false;
            // 
            // InittreeList_Index
            // 
            resources.ApplyResources(this.InittreeList_Index, "InittreeList_Index");
            this.InittreeList_Index.FieldName = "Index";
            this.InittreeList_Index.ImageOptions.ImageIndex = ((int)(resources.GetObject("InittreeList_Index.ImageOptions.ImageIndex")));
            this.InittreeList_Index.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("InittreeList_Index.ImageOptions.SvgImage")));
            this.InittreeList_Index.Name = "InittreeList_Index";
            this.InittreeList_Index.OptionsColumn.AllowEdit = false;
            this.InittreeList_Index.OptionsColumn.AllowSort = false;
            this.InittreeList_Index.OptionsFilter.AllowFilter = false;
            // 
            // InittreeList_Value
            // 
            resources.ApplyResources(this.InittreeList_Value, "InittreeList_Value");
            this.InittreeList_Value.FieldName = "Value";
            this.InittreeList_Value.ImageOptions.ImageIndex = ((int)(resources.GetObject("InittreeList_Value.ImageOptions.ImageIndex")));
            this.InittreeList_Value.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("InittreeList_Value.ImageOptions.SvgImage")));
            this.InittreeList_Value.Name = "InittreeList_Value";
            this.InittreeList_Value.OptionsColumn.AllowEdit = false;
            this.InittreeList_Value.OptionsColumn.AllowSort = false;
            this.InittreeList_Value.OptionsFilter.AllowFilter = false;
            // 
            // InittreeList_Comment
            // 
            resources.ApplyResources(this.InittreeList_Comment, "InittreeList_Comment");
            this.InittreeList_Comment.FieldName = "Comment";
            this.InittreeList_Comment.ImageOptions.ImageIndex = ((int)(resources.GetObject("InittreeList_Comment.ImageOptions.ImageIndex")));
            this.InittreeList_Comment.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("InittreeList_Comment.ImageOptions.SvgImage")));
            this.InittreeList_Comment.Name = "InittreeList_Comment";
            this.InittreeList_Comment.OptionsColumn.AllowEdit = false;
            this.InittreeList_Comment.OptionsColumn.AllowSort = false;
            this.InittreeList_Comment.OptionsFilter.AllowFilter = false;
            // 
            // InittreeList_Access
            // 
            resources.ApplyResources(this.InittreeList_Access, "InittreeList_Access");
            this.InittreeList_Access.FieldName = "Access";
            this.InittreeList_Access.ImageOptions.ImageIndex = ((int)(resources.GetObject("InittreeList_Access.ImageOptions.ImageIndex")));
            this.InittreeList_Access.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("InittreeList_Access.ImageOptions.SvgImage")));
            this.InittreeList_Access.Name = "InittreeList_Access";
            this.InittreeList_Access.OptionsColumn.AllowEdit = false;
            this.InittreeList_Access.OptionsColumn.AllowSort = false;
            this.InittreeList_Access.OptionsFilter.AllowFilter = false;
            // 
            // treeList_Section
            // 
            resources.ApplyResources(this.treeList_Section, "treeList_Section");
            this.treeList_Section.FieldName = "Section";
            this.treeList_Section.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeList_Section.ImageOptions.ImageIndex")));
            this.treeList_Section.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeList_Section.ImageOptions.SvgImage")));
            this.treeList_Section.Name = "treeList_Section";
            this.treeList_Section.OptionsFilter.AllowFilter = false;
            // 
            // tableLayoutPanel9
            // 
            resources.ApplyResources(this.tableLayoutPanel9, "tableLayoutPanel9");
            this.tableLayoutPanel9.Controls.Add(this.btnInitCmdEdit, 4, 0);
            this.tableLayoutPanel9.Controls.Add(this.btnInitCmdDelete, 3, 0);
            this.tableLayoutPanel9.Controls.Add(this.btnInitCmdNew, 2, 0);
            this.tableLayoutPanel9.Controls.Add(this.btnInitCmdCopy, 1, 0);
            this.tableLayoutPanel9.Name = "tableLayoutPanel9";
            // 
            // btnInitCmdEdit
            // 
            resources.ApplyResources(this.btnInitCmdEdit, "btnInitCmdEdit");
            this.btnInitCmdEdit.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnInitCmdEdit.Appearance.Font")));
            this.btnInitCmdEdit.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnInitCmdEdit.Appearance.FontSizeDelta")));
            this.btnInitCmdEdit.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnInitCmdEdit.Appearance.FontStyleDelta")));
            this.btnInitCmdEdit.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnInitCmdEdit.Appearance.GradientMode")));
            this.btnInitCmdEdit.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnInitCmdEdit.Appearance.Image")));
            this.btnInitCmdEdit.Appearance.Options.UseFont = true;
            this.btnInitCmdEdit.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnInitCmdEdit.ImageOptions.ImageIndex")));
            this.btnInitCmdEdit.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnInitCmdEdit.ImageOptions.SvgImage")));
            this.btnInitCmdEdit.Name = "btnInitCmdEdit";
            this.btnInitCmdEdit.Click += new System.EventHandler(this.bt_Edit_Click);
            // 
            // btnInitCmdDelete
            // 
            resources.ApplyResources(this.btnInitCmdDelete, "btnInitCmdDelete");
            this.btnInitCmdDelete.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnInitCmdDelete.Appearance.Font")));
            this.btnInitCmdDelete.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnInitCmdDelete.Appearance.FontSizeDelta")));
            this.btnInitCmdDelete.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnInitCmdDelete.Appearance.FontStyleDelta")));
            this.btnInitCmdDelete.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnInitCmdDelete.Appearance.GradientMode")));
            this.btnInitCmdDelete.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnInitCmdDelete.Appearance.Image")));
            this.btnInitCmdDelete.Appearance.Options.UseFont = true;
            this.btnInitCmdDelete.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnInitCmdDelete.ImageOptions.ImageIndex")));
            this.btnInitCmdDelete.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnInitCmdDelete.ImageOptions.SvgImage")));
            this.btnInitCmdDelete.Name = "btnInitCmdDelete";
            this.btnInitCmdDelete.Click += new System.EventHandler(this.bt_Delete_Click);
            // 
            // btnInitCmdNew
            // 
            resources.ApplyResources(this.btnInitCmdNew, "btnInitCmdNew");
            this.btnInitCmdNew.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnInitCmdNew.Appearance.Font")));
            this.btnInitCmdNew.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnInitCmdNew.Appearance.FontSizeDelta")));
            this.btnInitCmdNew.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnInitCmdNew.Appearance.FontStyleDelta")));
            this.btnInitCmdNew.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnInitCmdNew.Appearance.GradientMode")));
            this.btnInitCmdNew.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnInitCmdNew.Appearance.Image")));
            this.btnInitCmdNew.Appearance.Options.UseFont = true;
            this.btnInitCmdNew.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnInitCmdNew.ImageOptions.ImageIndex")));
            this.btnInitCmdNew.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnInitCmdNew.ImageOptions.SvgImage")));
            this.btnInitCmdNew.Name = "btnInitCmdNew";
            this.btnInitCmdNew.Click += new System.EventHandler(this.bt_New_Click);
            // 
            // btnInitCmdCopy
            // 
            resources.ApplyResources(this.btnInitCmdCopy, "btnInitCmdCopy");
            this.btnInitCmdCopy.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnInitCmdCopy.Appearance.FontSizeDelta")));
            this.btnInitCmdCopy.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnInitCmdCopy.Appearance.FontStyleDelta")));
            this.btnInitCmdCopy.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnInitCmdCopy.Appearance.GradientMode")));
            this.btnInitCmdCopy.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnInitCmdCopy.Appearance.Image")));
            this.btnInitCmdCopy.Appearance.Options.UseFont = true;
            this.btnInitCmdCopy.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnInitCmdCopy.ImageOptions.ImageIndex")));
            this.btnInitCmdCopy.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnInitCmdCopy.ImageOptions.SvgImage")));
            this.btnInitCmdCopy.Name = "btnInitCmdCopy";
            this.btnInitCmdCopy.Click += new System.EventHandler(this.btnInitCmdCopy_Click);
            // 
            // tabPage_Para
            // 
            resources.ApplyResources(this.tabPage_Para, "tabPage_Para");
            this.tabPage_Para.Controls.Add(this.tableLayoutPanel8);
            this.tabPage_Para.Name = "tabPage_Para";
            this.tabPage_Para.UseVisualStyleBackColor = true;
            this.tabPage_Para.Leave += new System.EventHandler(this.tabPage_Leave);
            // 
            // tableLayoutPanel8
            // 
            resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
            this.tableLayoutPanel8.Controls.Add(this.tableLayoutPanel10, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.tableLayoutPanel12, 0, 1);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            // 
            // tableLayoutPanel10
            // 
            resources.ApplyResources(this.tableLayoutPanel10, "tableLayoutPanel10");
            this.tableLayoutPanel10.Controls.Add(this.treeList_Parameter, 1, 1);
            this.tableLayoutPanel10.Controls.Add(this.label3, 1, 0);
            this.tableLayoutPanel10.Name = "tableLayoutPanel10";
            // 
            // treeList_Parameter
            // 
            resources.ApplyResources(this.treeList_Parameter, "treeList_Parameter");
            this.treeList_Parameter.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeList_ParaIndex,
            this.treeList_ParaName,
            this.treeList_ParaFlags,
            this.treeList_ParaType,
            this.treeList_ParaValue});
            this.treeList_Parameter.Cursor = System.Windows.Forms.Cursors.Default;
            this.treeList_Parameter.Name = "treeList_Parameter";
            this.treeList_Parameter.OptionsMenu.EnableColumnMenu = false;
            this.treeList_Parameter.OptionsClipboard.AllowCopy = DevExpress.Utils.DefaultBoolean.True;
            this.treeList_Parameter.OptionsClipboard.CopyNodeHierarchy = DevExpress.Utils.DefaultBoolean.True;
            this.treeList_Parameter.CustomNodeCellEdit += new DevExpress.XtraTreeList.GetCustomNodeCellEditEventHandler(this.treeList_Parameter_CustomNodeCellEdit);
            this.treeList_Parameter.AfterFocusNode += new DevExpress.XtraTreeList.NodeEventHandler(this.treeList_Parameter_AfterFocusNode);
            this.treeList_Parameter.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeList_Parameter_FocusedNodeChanged);
            this.treeList_Parameter.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.treeList_Parameter_CellValueChanged);
            // 
            // treeList_ParaIndex
            // 
            resources.ApplyResources(this.treeList_ParaIndex, "treeList_ParaIndex");
            this.treeList_ParaIndex.FieldName = "Index";
            this.treeList_ParaIndex.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeList_ParaIndex.ImageOptions.ImageIndex")));
            this.treeList_ParaIndex.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeList_ParaIndex.ImageOptions.SvgImage")));
            this.treeList_ParaIndex.Name = "treeList_ParaIndex";
            this.treeList_ParaIndex.OptionsColumn.AllowEdit = false;
            this.treeList_ParaIndex.OptionsColumn.AllowSort = false;
            this.treeList_ParaIndex.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaName
            // 
            resources.ApplyResources(this.treeList_ParaName, "treeList_ParaName");
            this.treeList_ParaName.FieldName = "treeList_ParaName";
            this.treeList_ParaName.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeList_ParaName.ImageOptions.ImageIndex")));
            this.treeList_ParaName.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeList_ParaName.ImageOptions.SvgImage")));
            this.treeList_ParaName.Name = "treeList_ParaName";
            this.treeList_ParaName.OptionsColumn.AllowEdit = false;
            this.treeList_ParaName.OptionsColumn.AllowSort = false;
            this.treeList_ParaName.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaFlags
            // 
            resources.ApplyResources(this.treeList_ParaFlags, "treeList_ParaFlags");
            this.treeList_ParaFlags.FieldName = "Flags";
            this.treeList_ParaFlags.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeList_ParaFlags.ImageOptions.ImageIndex")));
            this.treeList_ParaFlags.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeList_ParaFlags.ImageOptions.SvgImage")));
            this.treeList_ParaFlags.Name = "treeList_ParaFlags";
            this.treeList_ParaFlags.OptionsColumn.AllowEdit = false;
            this.treeList_ParaFlags.OptionsColumn.AllowSort = false;
            this.treeList_ParaFlags.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaType
            // 
            resources.ApplyResources(this.treeList_ParaType, "treeList_ParaType");
            this.treeList_ParaType.FieldName = "Type";
            this.treeList_ParaType.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeList_ParaType.ImageOptions.ImageIndex")));
            this.treeList_ParaType.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeList_ParaType.ImageOptions.SvgImage")));
            this.treeList_ParaType.Name = "treeList_ParaType";
            this.treeList_ParaType.OptionsColumn.AllowEdit = false;
            this.treeList_ParaType.OptionsColumn.AllowSort = false;
            this.treeList_ParaType.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaValue
            // 
            resources.ApplyResources(this.treeList_ParaValue, "treeList_ParaValue");
            this.treeList_ParaValue.FieldName = "Value";
            this.treeList_ParaValue.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeList_ParaValue.ImageOptions.ImageIndex")));
            this.treeList_ParaValue.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeList_ParaValue.ImageOptions.SvgImage")));
            this.treeList_ParaValue.Name = "treeList_ParaValue";
            this.treeList_ParaValue.OptionsColumn.AllowSort = false;
            this.treeList_ParaValue.OptionsFilter.AllowFilter = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // tableLayoutPanel12
            // 
            resources.ApplyResources(this.tableLayoutPanel12, "tableLayoutPanel12");
            this.tableLayoutPanel12.Controls.Add(this.btnParaUpload, 5, 0);
            this.tableLayoutPanel12.Controls.Add(this.btnParaAdd, 2, 0);
            this.tableLayoutPanel12.Controls.Add(this.btnParaDelete, 3, 0);
            this.tableLayoutPanel12.Controls.Add(this.btnParaDownloadAll, 4, 0);
            this.tableLayoutPanel12.Name = "tableLayoutPanel12";
            // 
            // btnParaUpload
            // 
            resources.ApplyResources(this.btnParaUpload, "btnParaUpload");
            this.btnParaUpload.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnParaUpload.Appearance.Font")));
            this.btnParaUpload.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnParaUpload.Appearance.FontSizeDelta")));
            this.btnParaUpload.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnParaUpload.Appearance.FontStyleDelta")));
            this.btnParaUpload.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnParaUpload.Appearance.GradientMode")));
            this.btnParaUpload.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnParaUpload.Appearance.Image")));
            this.btnParaUpload.Appearance.Options.UseFont = true;
            this.btnParaUpload.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnParaUpload.ImageOptions.ImageIndex")));
            this.btnParaUpload.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnParaUpload.ImageOptions.SvgImage")));
            this.btnParaUpload.Name = "btnParaUpload";
            this.btnParaUpload.Click += new System.EventHandler(this.bt_ParaUpload_Click);
            // 
            // btnParaAdd
            // 
            resources.ApplyResources(this.btnParaAdd, "btnParaAdd");
            this.btnParaAdd.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnParaAdd.Appearance.Font")));
            this.btnParaAdd.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnParaAdd.Appearance.FontSizeDelta")));
            this.btnParaAdd.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnParaAdd.Appearance.FontStyleDelta")));
            this.btnParaAdd.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnParaAdd.Appearance.GradientMode")));
            this.btnParaAdd.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnParaAdd.Appearance.Image")));
            this.btnParaAdd.Appearance.Options.UseFont = true;
            this.btnParaAdd.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnParaAdd.ImageOptions.ImageIndex")));
            this.btnParaAdd.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnParaAdd.ImageOptions.SvgImage")));
            this.btnParaAdd.Name = "btnParaAdd";
            this.btnParaAdd.Click += new System.EventHandler(this.bt_ParaAdd_Click);
            // 
            // btnParaDelete
            // 
            resources.ApplyResources(this.btnParaDelete, "btnParaDelete");
            this.btnParaDelete.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnParaDelete.Appearance.Font")));
            this.btnParaDelete.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnParaDelete.Appearance.FontSizeDelta")));
            this.btnParaDelete.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnParaDelete.Appearance.FontStyleDelta")));
            this.btnParaDelete.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnParaDelete.Appearance.GradientMode")));
            this.btnParaDelete.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnParaDelete.Appearance.Image")));
            this.btnParaDelete.Appearance.Options.UseFont = true;
            this.btnParaDelete.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnParaDelete.ImageOptions.ImageIndex")));
            this.btnParaDelete.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnParaDelete.ImageOptions.SvgImage")));
            this.btnParaDelete.Name = "btnParaDelete";
            this.btnParaDelete.Click += new System.EventHandler(this.bt_ParaDelete_Click);
            // 
            // btnParaDownloadAll
            // 
            resources.ApplyResources(this.btnParaDownloadAll, "btnParaDownloadAll");
            this.btnParaDownloadAll.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnParaDownloadAll.Appearance.Font")));
            this.btnParaDownloadAll.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnParaDownloadAll.Appearance.FontSizeDelta")));
            this.btnParaDownloadAll.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnParaDownloadAll.Appearance.FontStyleDelta")));
            this.btnParaDownloadAll.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnParaDownloadAll.Appearance.GradientMode")));
            this.btnParaDownloadAll.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnParaDownloadAll.Appearance.Image")));
            this.btnParaDownloadAll.Appearance.Options.UseFont = true;
            this.btnParaDownloadAll.ImageOptions.ImageIndex = ((int)(resources.GetObject("btnParaDownloadAll.ImageOptions.ImageIndex")));
            this.btnParaDownloadAll.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("btnParaDownloadAll.ImageOptions.SvgImage")));
            this.btnParaDownloadAll.Name = "btnParaDownloadAll";
            this.btnParaDownloadAll.Click += new System.EventHandler(this.btnParaDownloadAll_Click);
            // 
            // tabPage_distributedClock
            // 
            resources.ApplyResources(this.tabPage_distributedClock, "tabPage_distributedClock");
            this.tabPage_distributedClock.Controls.Add(this.tableLayoutPanel6);
            this.tabPage_distributedClock.Name = "tabPage_distributedClock";
            this.tabPage_distributedClock.UseVisualStyleBackColor = true;
            this.tabPage_distributedClock.Leave += new System.EventHandler(this.tabPage_Leave);
            // 
            // tableLayoutPanel6
            // 
            resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
            this.tableLayoutPanel6.Controls.Add(this.panel5, 0, 0);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            // 
            // panel5
            // 
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Controls.Add(this.cB_OperationMode);
            this.panel5.Controls.Add(this.tB_ShiftTime2);
            this.panel5.Controls.Add(this.tB_SyncUnitCycle);
            this.panel5.Controls.Add(this.lb_ShitTime2);
            this.panel5.Controls.Add(this.lb_SyncUnitCycle);
            this.panel5.Controls.Add(this.lb_OperationMode);
            this.panel5.Controls.Add(this.lb_DistributedClock);
            this.panel5.Name = "panel5";
            // 
            // cB_OperationMode
            // 
            resources.ApplyResources(this.cB_OperationMode, "cB_OperationMode");
            this.cB_OperationMode.Name = "cB_OperationMode";
            this.cB_OperationMode.Properties.AccessibleDescription = resources.GetString("cB_OperationMode.Properties.AccessibleDescription");
            this.cB_OperationMode.Properties.AccessibleName = resources.GetString("cB_OperationMode.Properties.AccessibleName");
            this.cB_OperationMode.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("cB_OperationMode.Properties.Appearance.Font")));
            this.cB_OperationMode.Properties.Appearance.FontSizeDelta = ((int)(resources.GetObject("cB_OperationMode.Properties.Appearance.FontSizeDelta")));
            this.cB_OperationMode.Properties.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("cB_OperationMode.Properties.Appearance.FontStyleDelta")));
            this.cB_OperationMode.Properties.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("cB_OperationMode.Properties.Appearance.GradientMode")));
            this.cB_OperationMode.Properties.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("cB_OperationMode.Properties.Appearance.Image")));
            this.cB_OperationMode.Properties.Appearance.Options.UseFont = true;
            this.cB_OperationMode.Properties.AutoHeight = ((bool)(resources.GetObject("cB_OperationMode.Properties.AutoHeight")));
            this.cB_OperationMode.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.cB_OperationMode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("cB_OperationMode.Properties.Buttons")))),});
            this.cB_OperationMode.Properties.NullValuePrompt = resources.GetString("cB_OperationMode.Properties.NullValuePrompt");
            this.cB_OperationMode.Properties.NullValuePromptShowForEmptyValue = ((bool)(resources.GetObject("cB_OperationMode.Properties.NullValuePromptShowForEmptyValue")));
            this.cB_OperationMode.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cB_OperationMode.SelectedIndexChanged += new System.EventHandler(this.cB_OperationMode_SelectedIndexChanged);
            // 
            // tB_ShiftTime2
            // 
            resources.ApplyResources(this.tB_ShiftTime2, "tB_ShiftTime2");
            this.tB_ShiftTime2.BackColor = System.Drawing.Color.Gainsboro;
            this.tB_ShiftTime2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tB_ShiftTime2.Name = "tB_ShiftTime2";
            // 
            // tB_SyncUnitCycle
            // 
            resources.ApplyResources(this.tB_SyncUnitCycle, "tB_SyncUnitCycle");
            this.tB_SyncUnitCycle.BackColor = System.Drawing.Color.Gainsboro;
            this.tB_SyncUnitCycle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tB_SyncUnitCycle.Name = "tB_SyncUnitCycle";
            // 
            // lb_ShitTime2
            // 
            resources.ApplyResources(this.lb_ShitTime2, "lb_ShitTime2");
            this.lb_ShitTime2.Name = "lb_ShitTime2";
            // 
            // lb_SyncUnitCycle
            // 
            resources.ApplyResources(this.lb_SyncUnitCycle, "lb_SyncUnitCycle");
            this.lb_SyncUnitCycle.Name = "lb_SyncUnitCycle";
            // 
            // lb_OperationMode
            // 
            resources.ApplyResources(this.lb_OperationMode, "lb_OperationMode");
            this.lb_OperationMode.Name = "lb_OperationMode";
            // 
            // lb_DistributedClock
            // 
            resources.ApplyResources(this.lb_DistributedClock, "lb_DistributedClock");
            this.lb_DistributedClock.Name = "lb_DistributedClock";
            // 
            // tabPage_AdvOptions
            // 
            resources.ApplyResources(this.tabPage_AdvOptions, "tabPage_AdvOptions");
            this.tabPage_AdvOptions.Controls.Add(this.tableLayoutPanel11);
            this.tabPage_AdvOptions.Name = "tabPage_AdvOptions";
            this.tabPage_AdvOptions.UseVisualStyleBackColor = true;
            this.tabPage_AdvOptions.Leave += new System.EventHandler(this.tabPage_Leave);
            // 
            // tableLayoutPanel11
            // 
            resources.ApplyResources(this.tableLayoutPanel11, "tableLayoutPanel11");
            this.tableLayoutPanel11.Controls.Add(this.panel7, 0, 0);
            this.tableLayoutPanel11.Name = "tableLayoutPanel11";
            // 
            // panel7
            // 
            resources.ApplyResources(this.panel7, "panel7");
            this.panel7.Controls.Add(this.cB_CheckRevNum);
            this.panel7.Controls.Add(this.cB_PotentialReferenceClock);
            this.panel7.Controls.Add(this.lb_DistributedClocks);
            this.panel7.Controls.Add(this.lb_ms6);
            this.panel7.Controls.Add(this.numUpDown_Cyclic);
            this.panel7.Controls.Add(this.groupBox1);
            this.panel7.Controls.Add(this.lb_MailboxMode);
            this.panel7.Controls.Add(this.numeUpDown_SMWatchdog);
            this.panel7.Controls.Add(this.numeUpDown_PDIWatchdog);
            this.panel7.Controls.Add(this.numUpDown_Multiplier);
            this.panel7.Controls.Add(this.cB_SetSMWatchdog);
            this.panel7.Controls.Add(this.cB_SetPDIWatchdog);
            this.panel7.Controls.Add(this.cB_SetMultiplier);
            this.panel7.Controls.Add(this.lb_OverwriteWatchdog);
            this.panel7.Controls.Add(this.lb_bytes2);
            this.panel7.Controls.Add(this.numUpDown_InputSize);
            this.panel7.Controls.Add(this.cB_InputSize);
            this.panel7.Controls.Add(this.lb_bytes1);
            this.panel7.Controls.Add(this.numUpDown_OutputSize);
            this.panel7.Controls.Add(this.cB_OutputSize);
            this.panel7.Controls.Add(this.lb_OverwriteMailboxSize);
            this.panel7.Controls.Add(this.lb_ms5);
            this.panel7.Controls.Add(this.lb_ms4);
            this.panel7.Controls.Add(this.lb_ms3);
            this.panel7.Controls.Add(this.lb_OpSafeOp);
            this.panel7.Controls.Add(this.lb_BacktoPreOp);
            this.panel7.Controls.Add(this.numUpDown_OpSafeOp);
            this.panel7.Controls.Add(this.numUpDown_BacktoPreOp);
            this.panel7.Controls.Add(this.numUpDown_PreOpSafeOp);
            this.panel7.Controls.Add(this.lb_InitPreOp);
            this.panel7.Controls.Add(this.lb_ms2);
            this.panel7.Controls.Add(this.lb_ms1);
            this.panel7.Controls.Add(this.numUpDown_InitPreOp);
            this.panel7.Controls.Add(this.lb_PreOpSafeOp);
            this.panel7.Controls.Add(this.UpDown_SDOAccess);
            this.panel7.Controls.Add(this.lb_SDOAccess);
            this.panel7.Controls.Add(this.lb_Timeouts);
            this.panel7.Controls.Add(this.cB_DisableLRW);
            this.panel7.Controls.Add(this.lb_ProcessDataMode);
            this.panel7.Controls.Add(this.cB_CheckSerialNumber);
            this.panel7.Controls.Add(this.cB_CheckRevisionNumber);
            this.panel7.Controls.Add(this.cB_CheckProductCode);
            this.panel7.Controls.Add(this.cB_CheckVenderID);
            this.panel7.Controls.Add(this.lb_StartupChecking);
            this.panel7.Name = "panel7";
            // 
            // cB_CheckRevNum
            // 
            resources.ApplyResources(this.cB_CheckRevNum, "cB_CheckRevNum");
            this.cB_CheckRevNum.Name = "cB_CheckRevNum";
            this.cB_CheckRevNum.Properties.AccessibleDescription = resources.GetString("cB_CheckRevNum.Properties.AccessibleDescription");
            this.cB_CheckRevNum.Properties.AccessibleName = resources.GetString("cB_CheckRevNum.Properties.AccessibleName");
            this.cB_CheckRevNum.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("cB_CheckRevNum.Properties.Appearance.Font")));
            this.cB_CheckRevNum.Properties.Appearance.FontSizeDelta = ((int)(resources.GetObject("cB_CheckRevNum.Properties.Appearance.FontSizeDelta")));
            this.cB_CheckRevNum.Properties.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("cB_CheckRevNum.Properties.Appearance.FontStyleDelta")));
            this.cB_CheckRevNum.Properties.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("cB_CheckRevNum.Properties.Appearance.GradientMode")));
            this.cB_CheckRevNum.Properties.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("cB_CheckRevNum.Properties.Appearance.Image")));
            this.cB_CheckRevNum.Properties.Appearance.Options.UseFont = true;
            this.cB_CheckRevNum.Properties.AutoHeight = ((bool)(resources.GetObject("cB_CheckRevNum.Properties.AutoHeight")));
            this.cB_CheckRevNum.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.cB_CheckRevNum.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("cB_CheckRevNum.Properties.Buttons")))),});
            this.cB_CheckRevNum.Properties.Items.AddRange(new object[] {
            resources.GetString("cB_CheckRevNum.Properties.Items"),
            resources.GetString("cB_CheckRevNum.Properties.Items1"),
            resources.GetString("cB_CheckRevNum.Properties.Items2")});
            this.cB_CheckRevNum.Properties.NullValuePrompt = resources.GetString("cB_CheckRevNum.Properties.NullValuePrompt");
            this.cB_CheckRevNum.Properties.NullValuePromptShowForEmptyValue = ((bool)(resources.GetObject("cB_CheckRevNum.Properties.NullValuePromptShowForEmptyValue")));
            this.cB_CheckRevNum.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // cB_PotentialReferenceClock
            // 
            resources.ApplyResources(this.cB_PotentialReferenceClock, "cB_PotentialReferenceClock");
            this.cB_PotentialReferenceClock.Name = "cB_PotentialReferenceClock";
            this.cB_PotentialReferenceClock.UseVisualStyleBackColor = true;
            // 
            // lb_DistributedClocks
            // 
            resources.ApplyResources(this.lb_DistributedClocks, "lb_DistributedClocks");
            this.lb_DistributedClocks.Name = "lb_DistributedClocks";
            // 
            // lb_ms6
            // 
            resources.ApplyResources(this.lb_ms6, "lb_ms6");
            this.lb_ms6.Name = "lb_ms6";
            // 
            // numUpDown_Cyclic
            // 
            resources.ApplyResources(this.numUpDown_Cyclic, "numUpDown_Cyclic");
            this.numUpDown_Cyclic.BackColor = System.Drawing.Color.Gainsboro;
            this.numUpDown_Cyclic.Name = "numUpDown_Cyclic";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.rB_StateChange);
            this.groupBox1.Controls.Add(this.rB_Cyclic);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // rB_StateChange
            // 
            resources.ApplyResources(this.rB_StateChange, "rB_StateChange");
            this.rB_StateChange.Name = "rB_StateChange";
            this.rB_StateChange.TabStop = true;
            this.rB_StateChange.UseVisualStyleBackColor = true;
            // 
            // rB_Cyclic
            // 
            resources.ApplyResources(this.rB_Cyclic, "rB_Cyclic");
            this.rB_Cyclic.Name = "rB_Cyclic";
            this.rB_Cyclic.TabStop = true;
            this.rB_Cyclic.UseVisualStyleBackColor = true;
            this.rB_Cyclic.CheckedChanged += new System.EventHandler(this.rB_Cyclic_CheckedChanged_1);
            // 
            // lb_MailboxMode
            // 
            resources.ApplyResources(this.lb_MailboxMode, "lb_MailboxMode");
            this.lb_MailboxMode.Name = "lb_MailboxMode";
            // 
            // numeUpDown_SMWatchdog
            // 
            resources.ApplyResources(this.numeUpDown_SMWatchdog, "numeUpDown_SMWatchdog");
            this.numeUpDown_SMWatchdog.BackColor = System.Drawing.Color.Gainsboro;
            this.numeUpDown_SMWatchdog.Name = "numeUpDown_SMWatchdog";
            // 
            // numeUpDown_PDIWatchdog
            // 
            resources.ApplyResources(this.numeUpDown_PDIWatchdog, "numeUpDown_PDIWatchdog");
            this.numeUpDown_PDIWatchdog.BackColor = System.Drawing.Color.Gainsboro;
            this.numeUpDown_PDIWatchdog.Name = "numeUpDown_PDIWatchdog";
            // 
            // numUpDown_Multiplier
            // 
            resources.ApplyResources(this.numUpDown_Multiplier, "numUpDown_Multiplier");
            this.numUpDown_Multiplier.BackColor = System.Drawing.Color.Gainsboro;
            this.numUpDown_Multiplier.Name = "numUpDown_Multiplier";
            // 
            // cB_SetSMWatchdog
            // 
            resources.ApplyResources(this.cB_SetSMWatchdog, "cB_SetSMWatchdog");
            this.cB_SetSMWatchdog.Name = "cB_SetSMWatchdog";
            this.cB_SetSMWatchdog.UseVisualStyleBackColor = true;
            this.cB_SetSMWatchdog.CheckedChanged += new System.EventHandler(this.cB_SetSMWatchdog_CheckedChanged);
            // 
            // cB_SetPDIWatchdog
            // 
            resources.ApplyResources(this.cB_SetPDIWatchdog, "cB_SetPDIWatchdog");
            this.cB_SetPDIWatchdog.Name = "cB_SetPDIWatchdog";
            this.cB_SetPDIWatchdog.UseVisualStyleBackColor = true;
            this.cB_SetPDIWatchdog.CheckedChanged += new System.EventHandler(this.cB_SetPDIWatchdog_CheckedChanged);
            // 
            // cB_SetMultiplier
            // 
            resources.ApplyResources(this.cB_SetMultiplier, "cB_SetMultiplier");
            this.cB_SetMultiplier.Name = "cB_SetMultiplier";
            this.cB_SetMultiplier.UseVisualStyleBackColor = true;
            this.cB_SetMultiplier.CheckedChanged += new System.EventHandler(this.cB_SetMultiplier_CheckedChanged_1);
            // 
            // lb_OverwriteWatchdog
            // 
            resources.ApplyResources(this.lb_OverwriteWatchdog, "lb_OverwriteWatchdog");
            this.lb_OverwriteWatchdog.Name = "lb_OverwriteWatchdog";
            // 
            // lb_bytes2
            // 
            resources.ApplyResources(this.lb_bytes2, "lb_bytes2");
            this.lb_bytes2.Name = "lb_bytes2";
            // 
            // numUpDown_InputSize
            // 
            resources.ApplyResources(this.numUpDown_InputSize, "numUpDown_InputSize");
            this.numUpDown_InputSize.BackColor = System.Drawing.Color.Gainsboro;
            this.numUpDown_InputSize.Name = "numUpDown_InputSize";
            // 
            // cB_InputSize
            // 
            resources.ApplyResources(this.cB_InputSize, "cB_InputSize");
            this.cB_InputSize.Name = "cB_InputSize";
            this.cB_InputSize.UseVisualStyleBackColor = true;
            this.cB_InputSize.CheckedChanged += new System.EventHandler(this.cB_InputSize_CheckedChanged_1);
            // 
            // lb_bytes1
            // 
            resources.ApplyResources(this.lb_bytes1, "lb_bytes1");
            this.lb_bytes1.Name = "lb_bytes1";
            // 
            // numUpDown_OutputSize
            // 
            resources.ApplyResources(this.numUpDown_OutputSize, "numUpDown_OutputSize");
            this.numUpDown_OutputSize.BackColor = System.Drawing.Color.Gainsboro;
            this.numUpDown_OutputSize.Name = "numUpDown_OutputSize";
            // 
            // cB_OutputSize
            // 
            resources.ApplyResources(this.cB_OutputSize, "cB_OutputSize");
            this.cB_OutputSize.Name = "cB_OutputSize";
            this.cB_OutputSize.UseVisualStyleBackColor = true;
            this.cB_OutputSize.CheckedChanged += new System.EventHandler(this.cB_OutputSize_CheckedChanged_1);
            // 
            // lb_OverwriteMailboxSize
            // 
            resources.ApplyResources(this.lb_OverwriteMailboxSize, "lb_OverwriteMailboxSize");
            this.lb_OverwriteMailboxSize.Name = "lb_OverwriteMailboxSize";
            // 
            // lb_ms5
            // 
            resources.ApplyResources(this.lb_ms5, "lb_ms5");
            this.lb_ms5.Name = "lb_ms5";
            // 
            // lb_ms4
            // 
            resources.ApplyResources(this.lb_ms4, "lb_ms4");
            this.lb_ms4.Name = "lb_ms4";
            // 
            // lb_ms3
            // 
            resources.ApplyResources(this.lb_ms3, "lb_ms3");
            this.lb_ms3.Name = "lb_ms3";
            // 
            // lb_OpSafeOp
            // 
            resources.ApplyResources(this.lb_OpSafeOp, "lb_OpSafeOp");
            this.lb_OpSafeOp.Name = "lb_OpSafeOp";
            // 
            // lb_BacktoPreOp
            // 
            resources.ApplyResources(this.lb_BacktoPreOp, "lb_BacktoPreOp");
            this.lb_BacktoPreOp.Name = "lb_BacktoPreOp";
            // 
            // numUpDown_OpSafeOp
            // 
            resources.ApplyResources(this.numUpDown_OpSafeOp, "numUpDown_OpSafeOp");
            this.numUpDown_OpSafeOp.Name = "numUpDown_OpSafeOp";
            // 
            // numUpDown_BacktoPreOp
            // 
            resources.ApplyResources(this.numUpDown_BacktoPreOp, "numUpDown_BacktoPreOp");
            this.numUpDown_BacktoPreOp.Name = "numUpDown_BacktoPreOp";
            // 
            // numUpDown_PreOpSafeOp
            // 
            resources.ApplyResources(this.numUpDown_PreOpSafeOp, "numUpDown_PreOpSafeOp");
            this.numUpDown_PreOpSafeOp.Name = "numUpDown_PreOpSafeOp";
            // 
            // lb_InitPreOp
            // 
            resources.ApplyResources(this.lb_InitPreOp, "lb_InitPreOp");
            this.lb_InitPreOp.Name = "lb_InitPreOp";
            // 
            // lb_ms2
            // 
            resources.ApplyResources(this.lb_ms2, "lb_ms2");
            this.lb_ms2.Name = "lb_ms2";
            // 
            // lb_ms1
            // 
            resources.ApplyResources(this.lb_ms1, "lb_ms1");
            this.lb_ms1.Name = "lb_ms1";
            // 
            // numUpDown_InitPreOp
            // 
            resources.ApplyResources(this.numUpDown_InitPreOp, "numUpDown_InitPreOp");
            this.numUpDown_InitPreOp.Name = "numUpDown_InitPreOp";
            // 
            // lb_PreOpSafeOp
            // 
            resources.ApplyResources(this.lb_PreOpSafeOp, "lb_PreOpSafeOp");
            this.lb_PreOpSafeOp.Name = "lb_PreOpSafeOp";
            // 
            // UpDown_SDOAccess
            // 
            resources.ApplyResources(this.UpDown_SDOAccess, "UpDown_SDOAccess");
            this.UpDown_SDOAccess.Name = "UpDown_SDOAccess";
            // 
            // lb_SDOAccess
            // 
            resources.ApplyResources(this.lb_SDOAccess, "lb_SDOAccess");
            this.lb_SDOAccess.Name = "lb_SDOAccess";
            // 
            // lb_Timeouts
            // 
            resources.ApplyResources(this.lb_Timeouts, "lb_Timeouts");
            this.lb_Timeouts.Name = "lb_Timeouts";
            // 
            // cB_DisableLRW
            // 
            resources.ApplyResources(this.cB_DisableLRW, "cB_DisableLRW");
            this.cB_DisableLRW.Name = "cB_DisableLRW";
            this.cB_DisableLRW.UseVisualStyleBackColor = true;
            // 
            // lb_ProcessDataMode
            // 
            resources.ApplyResources(this.lb_ProcessDataMode, "lb_ProcessDataMode");
            this.lb_ProcessDataMode.Name = "lb_ProcessDataMode";
            // 
            // cB_CheckSerialNumber
            // 
            resources.ApplyResources(this.cB_CheckSerialNumber, "cB_CheckSerialNumber");
            this.cB_CheckSerialNumber.Name = "cB_CheckSerialNumber";
            this.cB_CheckSerialNumber.UseVisualStyleBackColor = true;
            // 
            // cB_CheckRevisionNumber
            // 
            resources.ApplyResources(this.cB_CheckRevisionNumber, "cB_CheckRevisionNumber");
            this.cB_CheckRevisionNumber.Name = "cB_CheckRevisionNumber";
            this.cB_CheckRevisionNumber.UseVisualStyleBackColor = true;
            this.cB_CheckRevisionNumber.CheckedChanged += new System.EventHandler(this.cB_CheckRevisionNumber_CheckedChanged);
            // 
            // cB_CheckProductCode
            // 
            resources.ApplyResources(this.cB_CheckProductCode, "cB_CheckProductCode");
            this.cB_CheckProductCode.Name = "cB_CheckProductCode";
            this.cB_CheckProductCode.UseVisualStyleBackColor = true;
            // 
            // cB_CheckVenderID
            // 
            resources.ApplyResources(this.cB_CheckVenderID, "cB_CheckVenderID");
            this.cB_CheckVenderID.Name = "cB_CheckVenderID";
            this.cB_CheckVenderID.UseVisualStyleBackColor = true;
            // 
            // lb_StartupChecking
            // 
            resources.ApplyResources(this.lb_StartupChecking, "lb_StartupChecking");
            this.lb_StartupChecking.Name = "lb_StartupChecking";
            // 
            // tabPage_Modules
            // 
            resources.ApplyResources(this.tabPage_Modules, "tabPage_Modules");
            this.tabPage_Modules.Controls.Add(this.tableLayoutPanel13);
            this.tabPage_Modules.Name = "tabPage_Modules";
            this.tabPage_Modules.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel13
            // 
            resources.ApplyResources(this.tableLayoutPanel13, "tableLayoutPanel13");
            this.tableLayoutPanel13.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel13.Controls.Add(this.panel4, 3, 0);
            this.tableLayoutPanel13.Controls.Add(this.panel6, 3, 1);
            this.tableLayoutPanel13.Controls.Add(this.tableLayoutPanel14, 1, 1);
            this.tableLayoutPanel13.Name = "tableLayoutPanel13";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.simpleButtonUnplug);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.simpleButtonPlug);
            this.panel1.Name = "panel1";
            // 
            // simpleButtonUnplug
            // 
            resources.ApplyResources(this.simpleButtonUnplug, "simpleButtonUnplug");
            this.simpleButtonUnplug.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("simpleButtonUnplug.Appearance.BackColor")));
            this.simpleButtonUnplug.Appearance.BorderColor = ((System.Drawing.Color)(resources.GetObject("simpleButtonUnplug.Appearance.BorderColor")));
            this.simpleButtonUnplug.Appearance.FontSizeDelta = ((int)(resources.GetObject("simpleButtonUnplug.Appearance.FontSizeDelta")));
            this.simpleButtonUnplug.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("simpleButtonUnplug.Appearance.FontStyleDelta")));
            this.simpleButtonUnplug.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("simpleButtonUnplug.Appearance.GradientMode")));
            this.simpleButtonUnplug.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("simpleButtonUnplug.Appearance.Image")));
            this.simpleButtonUnplug.Appearance.Options.UseBackColor = true;
            this.simpleButtonUnplug.Appearance.Options.UseBorderColor = true;
            this.simpleButtonUnplug.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("simpleButtonUnplug.ImageOptions.Image")));
            this.simpleButtonUnplug.ImageOptions.ImageIndex = ((int)(resources.GetObject("simpleButtonUnplug.ImageOptions.ImageIndex")));
            this.simpleButtonUnplug.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("simpleButtonUnplug.ImageOptions.SvgImage")));
            this.simpleButtonUnplug.Name = "simpleButtonUnplug";
            this.simpleButtonUnplug.Click += new System.EventHandler(this.simpleButtonUnplug_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // simpleButtonPlug
            // 
            resources.ApplyResources(this.simpleButtonPlug, "simpleButtonPlug");
            this.simpleButtonPlug.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("simpleButtonPlug.Appearance.BackColor")));
            this.simpleButtonPlug.Appearance.BackColor2 = ((System.Drawing.Color)(resources.GetObject("simpleButtonPlug.Appearance.BackColor2")));
            this.simpleButtonPlug.Appearance.FontSizeDelta = ((int)(resources.GetObject("simpleButtonPlug.Appearance.FontSizeDelta")));
            this.simpleButtonPlug.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("simpleButtonPlug.Appearance.FontStyleDelta")));
            this.simpleButtonPlug.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("simpleButtonPlug.Appearance.GradientMode")));
            this.simpleButtonPlug.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("simpleButtonPlug.Appearance.Image")));
            this.simpleButtonPlug.Appearance.Options.UseBackColor = true;
            this.simpleButtonPlug.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("simpleButtonPlug.ImageOptions.Image")));
            this.simpleButtonPlug.ImageOptions.ImageIndex = ((int)(resources.GetObject("simpleButtonPlug.ImageOptions.ImageIndex")));
            this.simpleButtonPlug.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("simpleButtonPlug.ImageOptions.SvgImage")));
            this.simpleButtonPlug.Name = "simpleButtonPlug";
            this.simpleButtonPlug.Click += new System.EventHandler(this.simpleButtonPlug_Click);
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // panel6
            // 
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Controls.Add(this.labelControlModuleIdent);
            this.panel6.Controls.Add(this.labelControlModuleName);
            this.panel6.Controls.Add(this.labelControlModuleDetailName);
            this.panel6.Controls.Add(this.labelControlSlotIndex);
            this.panel6.Controls.Add(this.labelControlSlotName);
            this.panel6.Controls.Add(this.labelControlVendorName);
            this.panel6.Controls.Add(this.labelControl10);
            this.panel6.Controls.Add(this.labelControl9);
            this.panel6.Controls.Add(this.labelControl8);
            this.panel6.Controls.Add(this.labelControl6);
            this.panel6.Controls.Add(this.labelControl5);
            this.panel6.Controls.Add(this.labelControl4);
            this.panel6.Controls.Add(this.labelControl3);
            this.panel6.Controls.Add(this.labelControl2);
            this.panel6.Controls.Add(this.labelControl1);
            this.panel6.Name = "panel6";
            // 
            // labelControlModuleIdent
            // 
            resources.ApplyResources(this.labelControlModuleIdent, "labelControlModuleIdent");
            this.labelControlModuleIdent.Name = "labelControlModuleIdent";
            // 
            // labelControlModuleName
            // 
            resources.ApplyResources(this.labelControlModuleName, "labelControlModuleName");
            this.labelControlModuleName.Name = "labelControlModuleName";
            // 
            // labelControlModuleDetailName
            // 
            resources.ApplyResources(this.labelControlModuleDetailName, "labelControlModuleDetailName");
            this.labelControlModuleDetailName.Name = "labelControlModuleDetailName";
            // 
            // labelControlSlotIndex
            // 
            resources.ApplyResources(this.labelControlSlotIndex, "labelControlSlotIndex");
            this.labelControlSlotIndex.Name = "labelControlSlotIndex";
            // 
            // labelControlSlotName
            // 
            resources.ApplyResources(this.labelControlSlotName, "labelControlSlotName");
            this.labelControlSlotName.Name = "labelControlSlotName";
            // 
            // labelControlVendorName
            // 
            resources.ApplyResources(this.labelControlVendorName, "labelControlVendorName");
            this.labelControlVendorName.Name = "labelControlVendorName";
            // 
            // labelControl10
            // 
            resources.ApplyResources(this.labelControl10, "labelControl10");
            this.labelControl10.Name = "labelControl10";
            // 
            // labelControl9
            // 
            resources.ApplyResources(this.labelControl9, "labelControl9");
            this.labelControl9.Name = "labelControl9";
            // 
            // labelControl8
            // 
            resources.ApplyResources(this.labelControl8, "labelControl8");
            this.labelControl8.Name = "labelControl8";
            // 
            // labelControl6
            // 
            resources.ApplyResources(this.labelControl6, "labelControl6");
            this.labelControl6.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("labelControl6.Appearance.Font")));
            this.labelControl6.Appearance.FontSizeDelta = ((int)(resources.GetObject("labelControl6.Appearance.FontSizeDelta")));
            this.labelControl6.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("labelControl6.Appearance.FontStyleDelta")));
            this.labelControl6.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("labelControl6.Appearance.GradientMode")));
            this.labelControl6.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("labelControl6.Appearance.Image")));
            this.labelControl6.Appearance.Options.UseFont = true;
            this.labelControl6.Name = "labelControl6";
            // 
            // labelControl5
            // 
            resources.ApplyResources(this.labelControl5, "labelControl5");
            this.labelControl5.Name = "labelControl5";
            // 
            // labelControl4
            // 
            resources.ApplyResources(this.labelControl4, "labelControl4");
            this.labelControl4.Name = "labelControl4";
            // 
            // labelControl3
            // 
            resources.ApplyResources(this.labelControl3, "labelControl3");
            this.labelControl3.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("labelControl3.Appearance.Font")));
            this.labelControl3.Appearance.FontSizeDelta = ((int)(resources.GetObject("labelControl3.Appearance.FontSizeDelta")));
            this.labelControl3.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("labelControl3.Appearance.FontStyleDelta")));
            this.labelControl3.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("labelControl3.Appearance.GradientMode")));
            this.labelControl3.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("labelControl3.Appearance.Image")));
            this.labelControl3.Appearance.Options.UseFont = true;
            this.labelControl3.Name = "labelControl3";
            // 
            // labelControl2
            // 
            resources.ApplyResources(this.labelControl2, "labelControl2");
            this.labelControl2.Name = "labelControl2";
            // 
            // labelControl1
            // 
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("labelControl1.Appearance.Font")));
            this.labelControl1.Appearance.FontSizeDelta = ((int)(resources.GetObject("labelControl1.Appearance.FontSizeDelta")));
            this.labelControl1.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("labelControl1.Appearance.FontStyleDelta")));
            this.labelControl1.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("labelControl1.Appearance.GradientMode")));
            this.labelControl1.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("labelControl1.Appearance.Image")));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Name = "labelControl1";
            // 
            // tableLayoutPanel14
            // 
            resources.ApplyResources(this.tableLayoutPanel14, "tableLayoutPanel14");
            this.tableLayoutPanel14.Controls.Add(this.treeListSlot, 0, 0);
            this.tableLayoutPanel14.Name = "tableLayoutPanel14";
            // 
            // treeListSlot
            // 
            resources.ApplyResources(this.treeListSlot, "treeListSlot");
            this.treeListSlot.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumnSlot});
            this.treeListSlot.Name = "treeListSlot";
            this.treeListSlot.OptionsBehavior.Editable = false;
            this.treeListSlot.OptionsCustomization.AllowFilter = false;
            this.treeListSlot.OptionsCustomization.AllowSort = false;
            this.treeListSlot.OptionsMenu.EnableColumnMenu = false;
            this.treeListSlot.OptionsMenu.ShowAutoFilterRowItem = false;
            this.treeListSlot.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.treeListSlot.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeListSlot_FocusedNodeChanged);
            this.treeListSlot.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.treeListSlot_CustomDrawNodeCell);
            this.treeListSlot.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeListSlot_KeyDown);
            this.treeListSlot.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeListSlot_MouseDoubleClick);
            // 
            // treeListColumnSlot
            // 
            resources.ApplyResources(this.treeListColumnSlot, "treeListColumnSlot");
            this.treeListColumnSlot.FieldName = "SlotList";
            this.treeListColumnSlot.ImageOptions.ImageIndex = ((int)(resources.GetObject("treeListColumnSlot.ImageOptions.ImageIndex")));
            this.treeListColumnSlot.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("treeListColumnSlot.ImageOptions.SvgImage")));
            this.treeListColumnSlot.Name = "treeListColumnSlot";
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            this.cultureManager1.UICultureChanged += new Infralution.Localization.CultureManager.CultureChangedHandler(this.cultureManager1_UICultureChanged);
            // 
            // splashScreenManager
            // 
            this.splashScreenManager.ClosingDelay = 500;
            // 
            // SlaveConfigForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SlaveConfigForm";
            this.Load += new System.EventHandler(tabControl_SelectedIndexChanged);
            this.tabControl.ResumeLayout(false);
            this.tabPage_General.ResumeLayout(false);
            this.tableLayoutPanel15.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_NodeId)).EndInit();
            this.panel9.ResumeLayout(false);
            this.panel9.PerformLayout();
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditRevisionNo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditProductID.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditVendorID.Properties)).EndInit();
            this.tabPage_PdoMapping.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cellMergeTreeList_Output)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cellMergeTreeList_Input)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit)).EndInit();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tabPage_IOMapping.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.IOMapping_TreeList)).EndInit();
            this.tabPage_InitCmd.ResumeLayout(false);
            this.tableLayoutPanel7.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.treeList_InitCmd)).EndInit();
            this.tableLayoutPanel9.ResumeLayout(false);
            this.tabPage_Para.ResumeLayout(false);
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel10.ResumeLayout(false);
            this.tableLayoutPanel10.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_Parameter)).EndInit();
            this.tableLayoutPanel12.ResumeLayout(false);
            this.tabPage_distributedClock.ResumeLayout(false);
            this.tableLayoutPanel6.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cB_OperationMode.Properties)).EndInit();
            this.tabPage_AdvOptions.ResumeLayout(false);
            this.tableLayoutPanel11.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cB_CheckRevNum.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_Cyclic)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeUpDown_SMWatchdog)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeUpDown_PDIWatchdog)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_Multiplier)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_InputSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_OutputSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_OpSafeOp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_BacktoPreOp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_PreOpSafeOp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDown_InitPreOp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UpDown_SDOAccess)).EndInit();
            this.tabPage_Modules.ResumeLayout(false);
            this.tableLayoutPanel13.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.tableLayoutPanel14.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.treeListSlot)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
