namespace EIPBuilder.ECAT
{
    partial class SlaveOnlineModeForm
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage_Gerneral;
        private System.Windows.Forms.TabPage tabPage_IOMapping;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lb_StateMachine;
        private System.Windows.Forms.Label lb_RequestState;
        private System.Windows.Forms.Label lb_CurrentState;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Label lb_ErrorState;
        private System.Windows.Forms.Label lb_ChangeStateOp;
        private System.Windows.Forms.Label lb_ChangeStateSafeOp;
        private System.Windows.Forms.Label lb_ChangeStatePreOP;
        private System.Windows.Forms.Label lb_RequestStateBootStrap;
        private System.Windows.Forms.Label lb_RequestStateInit;
        private System.Windows.Forms.Label lb_ChangeState;
        private System.Windows.Forms.Label lb_RequestStateOp;
        private System.Windows.Forms.Label lb_CurrentStateOP;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private DevExpress.XtraTreeList.TreeList treeList_SlaveIOMapping;
        private System.Windows.Forms.Label lb_Variable;
        private Infralution.Localization.CultureManager cultureManager1;

        #region Windows Form Designer generated code

        /// <summary>
        /// 設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SlaveOnlineModeForm));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage_Gerneral = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.lb_ErrorState = new System.Windows.Forms.Label();
            this.lb_ChangeStateOp = new System.Windows.Forms.Label();
            this.lb_ChangeStateSafeOp = new System.Windows.Forms.Label();
            this.lb_ChangeStatePreOP = new System.Windows.Forms.Label();
            this.lb_RequestStateBootStrap = new System.Windows.Forms.Label();
            this.lb_RequestStateInit = new System.Windows.Forms.Label();
            this.lb_ChangeState = new System.Windows.Forms.Label();
            this.lb_RequestStateOp = new System.Windows.Forms.Label();
            this.lb_CurrentStateOP = new System.Windows.Forms.Label();
            this.lb_RequestState = new System.Windows.Forms.Label();
            this.lb_CurrentState = new System.Windows.Forms.Label();
            this.lb_StateMachine = new System.Windows.Forms.Label();
            this.tabPage_IOMapping = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.treeList_SlaveIOMapping = new DevExpress.XtraTreeList.TreeList();
            this.lb_Variable = new System.Windows.Forms.Label();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.tabControl.SuspendLayout();
            this.tabPage_Gerneral.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPage_IOMapping.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_SlaveIOMapping)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage_Gerneral);
            this.tabControl.Controls.Add(this.tabPage_IOMapping);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            // 
            // tabPage_Gerneral
            // 
            this.tabPage_Gerneral.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.tabPage_Gerneral, "tabPage_Gerneral");
            this.tabPage_Gerneral.Name = "tabPage_Gerneral";
            this.tabPage_Gerneral.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.treeView1);
            this.panel1.Controls.Add(this.lb_ErrorState);
            this.panel1.Controls.Add(this.lb_ChangeStateOp);
            this.panel1.Controls.Add(this.lb_ChangeStateSafeOp);
            this.panel1.Controls.Add(this.lb_ChangeStatePreOP);
            this.panel1.Controls.Add(this.lb_RequestStateBootStrap);
            this.panel1.Controls.Add(this.lb_RequestStateInit);
            this.panel1.Controls.Add(this.lb_ChangeState);
            this.panel1.Controls.Add(this.lb_RequestStateOp);
            this.panel1.Controls.Add(this.lb_CurrentStateOP);
            this.panel1.Controls.Add(this.lb_RequestState);
            this.panel1.Controls.Add(this.lb_CurrentState);
            this.panel1.Controls.Add(this.lb_StateMachine);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // treeView1
            // 
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.Name = "treeView1";
            // 
            // lb_ErrorState
            // 
            resources.ApplyResources(this.lb_ErrorState, "lb_ErrorState");
            this.lb_ErrorState.Name = "lb_ErrorState";
            // 
            // lb_ChangeStateOp
            // 
            resources.ApplyResources(this.lb_ChangeStateOp, "lb_ChangeStateOp");
            this.lb_ChangeStateOp.Name = "lb_ChangeStateOp";
            // 
            // lb_ChangeStateSafeOp
            // 
            resources.ApplyResources(this.lb_ChangeStateSafeOp, "lb_ChangeStateSafeOp");
            this.lb_ChangeStateSafeOp.Name = "lb_ChangeStateSafeOp";
            // 
            // lb_ChangeStatePreOP
            // 
            resources.ApplyResources(this.lb_ChangeStatePreOP, "lb_ChangeStatePreOP");
            this.lb_ChangeStatePreOP.Name = "lb_ChangeStatePreOP";
            // 
            // lb_RequestStateBootStrap
            // 
            resources.ApplyResources(this.lb_RequestStateBootStrap, "lb_RequestStateBootStrap");
            this.lb_RequestStateBootStrap.Name = "lb_RequestStateBootStrap";
            // 
            // lb_RequestStateInit
            // 
            resources.ApplyResources(this.lb_RequestStateInit, "lb_RequestStateInit");
            this.lb_RequestStateInit.Name = "lb_RequestStateInit";
            // 
            // lb_ChangeState
            // 
            resources.ApplyResources(this.lb_ChangeState, "lb_ChangeState");
            this.lb_ChangeState.Name = "lb_ChangeState";
            // 
            // lb_RequestStateOp
            // 
            resources.ApplyResources(this.lb_RequestStateOp, "lb_RequestStateOp");
            this.lb_RequestStateOp.Name = "lb_RequestStateOp";
            // 
            // lb_CurrentStateOP
            // 
            resources.ApplyResources(this.lb_CurrentStateOP, "lb_CurrentStateOP");
            this.lb_CurrentStateOP.Name = "lb_CurrentStateOP";
            // 
            // lb_RequestState
            // 
            resources.ApplyResources(this.lb_RequestState, "lb_RequestState");
            this.lb_RequestState.Name = "lb_RequestState";
            // 
            // lb_CurrentState
            // 
            resources.ApplyResources(this.lb_CurrentState, "lb_CurrentState");
            this.lb_CurrentState.Name = "lb_CurrentState";
            // 
            // lb_StateMachine
            // 
            resources.ApplyResources(this.lb_StateMachine, "lb_StateMachine");
            this.lb_StateMachine.Name = "lb_StateMachine";
            // 
            // tabPage_IOMapping
            // 
            this.tabPage_IOMapping.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.tabPage_IOMapping, "tabPage_IOMapping");
            this.tabPage_IOMapping.Name = "tabPage_IOMapping";
            this.tabPage_IOMapping.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.treeList_SlaveIOMapping, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.lb_Variable, 1, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // treeList_SlaveIOMapping
            // 
            resources.ApplyResources(this.treeList_SlaveIOMapping, "treeList_SlaveIOMapping");
            this.treeList_SlaveIOMapping.Name = "treeList_SlaveIOMapping";
            // 
            // lb_Variable
            // 
            resources.ApplyResources(this.lb_Variable, "lb_Variable");
            this.lb_Variable.Name = "lb_Variable";
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            this.cultureManager1.UICultureChanged += new Infralution.Localization.CultureManager.CultureChangedHandler( this.cultureManager1_UICultureChanged );
            // 
            // SlaveOnlineModeForm
            // 
            this.Appearance.Options.UseFont = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SlaveOnlineModeForm";
            this.tabControl.ResumeLayout(false);
            this.tabPage_Gerneral.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabPage_IOMapping.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_SlaveIOMapping)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
