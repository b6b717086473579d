/*
 * Lists the slave's ESI modules that a slot accepts and swaps the chosen one into the slot when OK
 * is pressed or the list is double-clicked. The click handler takes an undo snapshot before and
 * after its work. In between, it strips any module already in the slot from the ini and plugs the
 * new one. The new module's PDOs and init commands are written only when PlugModule succeeds.
 * DialogResult becomes OK only in that case, so a failed plug leaves the dialog open, yet it still
 * closes the undo step and sets IsOperated.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Delta.ESIPaser;
using Delta.IO;
using DevExpress.XtraEditors;

namespace ECATBuilder.ECAT
{
    /// <summary>
    /// Chooses the module to plug into an MDP slot: the modules of the slave's ESI that the slot
    /// accepts (by module ident or module class). OK plugs the chosen one into the slave.
    /// </summary>
    public class AddSlotForm : XtraForm
    {
        private readonly ModuleECAT moduleEcat;
        private readonly SlotInfo slotInfo;
        private readonly Ini deviceIni;
        private System.ComponentModel.IContainer components = null;
        private ListBox listBox_Module;
        private SimpleButton btnOk;
        private SimpleButton btnCancel;
        private Infralution.Localization.CultureManager cultureManager1;

        public AddSlotForm(ModuleECAT moduleEcat, SlotInfo slotInfo, Ini deviceIni)
        {
            InitializeComponent();
            this.moduleEcat = moduleEcat;
            this.slotInfo = slotInfo;
            this.deviceIni = deviceIni;
            Slot spec = slotInfo.SlotSpec;
            foreach (ModuleType module in moduleEcat.Esi.Modules)
            {
                // A null SlotSpec lets every module of the ESI through; otherwise a module passes
                // when its ident or its class appears in the slot's lists.
                if (spec == null
                    || spec.ModuleIdentList.Any(x => x.Ident == module.ModuleIdent)
                    || spec.ModuleClassList.Any(x => x.Class == module.ModuleClass))
                    listBox_Module.Items.Add(module);
            }
            listBox_Module.DisplayMember = "Name";
            // Selecting the first entry lets Enter (AcceptButton) plug it without a click; with an
            // empty list nothing is selected and OK does nothing.
            if (listBox_Module.Items.Count > 0)
                listBox_Module.SelectedIndex = 0;
        }

        /// <summary>
        /// Plugs the chosen module, as one undo step: a module already in the slot goes out with its
        /// PDOs first; the new one's PDOs and init commands go into the slave's ini (and its I/O mapping).
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // The list's DoubleClick also lands here, so a double click with nothing selected just
            // returns before any undo step is pushed.
            if (!(listBox_Module.SelectedItem is ModuleType module))
                return;
            PushUndo(true);
            if (!slotInfo.Empty)
            {
                ModuleType plugged = moduleEcat.GetModuleType(slotInfo);
                // RemovePdoToIni finds the slot's sections by their Slot key, so old PDOs do not
                // linger next to the new module's.
                EcatUtility.RemovePdoToIni(moduleEcat, slotInfo, plugged, PdoType.RxPdo, deviceIni.IniPath);
                EcatUtility.RemovePdoToIni(moduleEcat, slotInfo, plugged, PdoType.TxPdo, deviceIni.IniPath);
                moduleEcat.UnplugModule(slotInfo.SlotIndex);
            }
            if (moduleEcat.PlugModule(slotInfo.SlotIndex, module.ModuleIdent))
            {
                EcatUtility.WritePdoToIni(moduleEcat, slotInfo, module, PdoType.RxPdo, deviceIni.IniPath);
                EcatUtility.WritePdoToIni(moduleEcat, slotInfo, module, PdoType.TxPdo, deviceIni.IniPath);
                EcatUtility.WriteInitCmdToIniByOriginal(slotInfo, moduleEcat, module, deviceIni.IniPath);
                DialogResult = DialogResult.OK;
            }
            // Pushed whether or not PlugModule succeeded, so every before-snapshot gets its
            // matching after-snapshot.
            PushUndo(false);
            EIPBuilder.Utility.ProjectInfo.IsOperated = true;
        }

        /// <summary>One half of an undo step: the network and the slave's ini before (true) or after (false) the change.</summary>
        private void PushUndo(bool isBefore)
        {
            int nodeId, moduleId;
            EcatUtility.GetNodeIdModuleIdFromModuleECAT(moduleEcat, out nodeId, out moduleId);
            // The ini is read from disk here, so the before-snapshot must come ahead of the first
            // Remove or Write call that saves the file.
            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(deviceIni.IniPath);
            EcatUtility.SlaveSettingTabState.DeviceIniPath = deviceIni.IniPath;
            EcatUtility.UndoRedoMemonto.Push(EIPBuilder.Utility.ProjectInfo.GetOperator().GetNetwork(), nodeId, moduleId, true, isBefore);
        }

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddSlotForm));
            this.listBox_Module = new System.Windows.Forms.ListBox();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.SuspendLayout();
            this.listBox_Module.Location = new System.Drawing.Point(12, 12);
            this.listBox_Module.Name = "listBox_Module";
            this.listBox_Module.Size = new System.Drawing.Size(316, 200);
            this.listBox_Module.DoubleClick += new System.EventHandler(this.btnOk_Click);
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Location = new System.Drawing.Point(162, 222);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(80, 28);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(248, 222);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 28);
            this.cultureManager1.ManagedControl = this;
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(340, 262);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.listBox_Module);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddSlotForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
