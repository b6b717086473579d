using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using EIPBuilder.Utility;
using Resource.Resx;

namespace EIPBuilder.EIP
{
    public class CommSetForm : XtraForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label_CommSetting;
        private DevExpress.XtraEditors.ComboBoxEdit comboBox_Driver;
        private DevExpress.XtraEditors.SimpleButton button_OK;
        private DevExpress.XtraEditors.SimpleButton button_Cancel;
        private Infralution.Localization.CultureManager cultureManager1;
        private DevExpress.XtraEditors.SimpleButton button_Add;
        private DevExpress.XtraEditors.SimpleButton button_Setting;
        private DevExpress.XtraEditors.SimpleButton button_Sync;
        private DevExpress.XtraEditors.ComboBoxEdit comboBox_IPAddr;
        private DevExpress.XtraEditors.ComboBoxEdit comboBox_StationNo;
        private System.Windows.Forms.Label label_IPAddr;
        private System.Windows.Forms.Label label_StationNo;

        public CommSetForm()
        {
            InitializeComponent();
        }

        private void CommSetForm_Load(object sender, EventArgs e)
        {
            // Selects the first station item as a default; the stored station number set below
            // replaces it.
            comboBox_StationNo.SelectedIndex = 0;
            List<string> driverNameList = new List<string>();
            CommSetInfo.GetDriverNameList(ref driverNameList);

            comboBox_Driver.Properties.Items.Clear();
            foreach (string driverName in driverNameList)
            {
                comboBox_Driver.Properties.Items.Add(driverName);
            }
            comboBox_Driver.Text = CommSetInfo.GetDriverName();
            comboBox_IPAddr.Text = CommSetInfo.GetIpAddress();
            comboBox_StationNo.Text = CommSetInfo.GetStationNo().ToString();
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            if (comboBox_Driver.Text == "")
            {
                XtraMessageBox.Show(MultiLanguage.GetString("Main", "CHOOSE_DRIVER")
                    , MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            int iDriverId = -1;
            // The chosen name is turned into an id, then into a driver type, and that type decides
            // whether the IP address is kept.
            CommSetInfo.GetDriverId(comboBox_Driver.Text, ref iDriverId);
            CommSetInfo.DriverType driverType;
            CommSetInfo.GetDriverType(iDriverId, out driverType);
            CommSetInfo.SetDriverType(driverType);

            CommSetInfo.SetDriverName(comboBox_Driver.Text);
            // The station box holds only resource-loaded items, so its text is expected to parse
            // as an integer.
            CommSetInfo.SetStationNo(int.Parse(comboBox_StationNo.Text));

            if (driverType == CommSetInfo.DriverType.ETHERNET_PORT)
            {
                CommSetInfo.SetIpAddress(comboBox_IPAddr.Text);
            }
            else
            {
                CommSetInfo.SetIpAddress("0.0.0.0");
            }
            this.Close();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void button_Setting_Click(object sender, EventArgs e)
        {
            try
            {
                if (comboBox_Driver.Text == "")
                {
                    XtraMessageBox.Show(MultiLanguage.GetString("Main", "CHOOSE_DRIVER")
                    , MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                int iDriverId = 0;
                CommSetInfo.GetDriverId(comboBox_Driver.Text, ref iDriverId);

                // Request layout: byte 0 is 3, byte 1 is 0, and bytes 2 and 3 hold the driver id
                // high byte first, so only ids 0 to 65535 fit. Id 300 gives 300/256 = 1 and
                // 300%256 = 44, which sends 3, 0, 1, 44.
                byte[] sendData = new byte[4];
                int index = 0;
                sendData[index++] = 3;
                sendData[index++] = 0;
                sendData[index++] = (byte)(iDriverId / 256);
                sendData[index++] = (byte)(iDriverId % 256);

                TcpClientConnctor client = new TcpClientConnctor();
                client.Open("127.0.0.1", CommSetInfo.GetCommgrPort());
                client.Send(sendData, index);
                // Waits for a reply before closing, though the reply is not used.
                client.Recv();
                client.Close();
            }
            catch
            {
                // Any failure to connect, send or receive ends here, and the user is told to start
                // the listening program.
                XtraMessageBox.Show(MultiLanguage.GetString("Main", "LAUNCH_COMMGR")
                    , MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        private void button_Add_Click(object sender, EventArgs e)
        {
            try
            {
                // Same request as the Setting button but with driver id 0.
                byte[] sendData = new byte[4];
                int index = 0;
                sendData[index++] = 3;
                sendData[index++] = 0;
                sendData[index++] = 0;
                sendData[index++] = 0;

                TcpClientConnctor client = new TcpClientConnctor();
                client.Open("127.0.0.1", CommSetInfo.GetCommgrPort());
                client.Send(sendData, index);
                client.Recv();
                client.Close();
            }
            catch
            {
                XtraMessageBox.Show(MultiLanguage.GetString("Main", "LAUNCH_COMMGR")
                    , MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void button_Sync_Click(object sender, EventArgs e)
        {
            // Kept because clearing the items may clear the shown text; it is put back after the
            // list is rebuilt.
            string driverName = comboBox_Driver.Text;
            List<string> driverNameList = new List<string>();
            CommSetInfo.GetDriverNameList(ref driverNameList);

            comboBox_Driver.Properties.Items.Clear();
            foreach (string name in driverNameList)
            {
                comboBox_Driver.Properties.Items.Add(name);
            }
            comboBox_Driver.Text = driverName;
        }

        private void comboBox_Driver_SelectedIndexChanged(object sender, EventArgs e)
        {
            int iDriverId = -1;
            CommSetInfo.GetDriverId(comboBox_Driver.Text, ref iDriverId);
            CommSetInfo.DriverType driverType;
            CommSetInfo.GetDriverType(iDriverId, out driverType);

            if (driverType == CommSetInfo.DriverType.ETHERNET_PORT)
            {
                comboBox_IPAddr.Enabled = true;
                List<string> ipList = new List<string>();
                CommSetInfo.GetIpList(iDriverId, ref ipList);

                comboBox_IPAddr.Properties.Items.Clear();
                foreach (string name in ipList)
                {
                    comboBox_IPAddr.Properties.Items.Add(name);
                }
                // The first address is picked only when the box is empty, so a stored address
                // shown on load is not overwritten.
                if (comboBox_IPAddr.Properties.Items.Count > 0 &&
                    comboBox_IPAddr.Text == "")
                {
                    comboBox_IPAddr.SelectedIndex = 0;
                }
            }
            else
            {
                // The IP text is left as it is; OK ignores it for non-Ethernet drivers.
                comboBox_IPAddr.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls from resources. The station box gets 256 items, read from the keys
        /// comboBox_StationNo.Properties.Items, then Items1 to Items255. AcceptButton and
        /// CancelButton make Enter and Esc trigger OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommSetForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBox_IPAddr = new DevExpress.XtraEditors.ComboBoxEdit();
            this.comboBox_StationNo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.label_IPAddr = new System.Windows.Forms.Label();
            this.label_StationNo = new System.Windows.Forms.Label();
            this.button_Sync = new DevExpress.XtraEditors.SimpleButton();
            this.label_CommSetting = new System.Windows.Forms.Label();
            this.comboBox_Driver = new DevExpress.XtraEditors.ComboBoxEdit();
            this.button_Add = new DevExpress.XtraEditors.SimpleButton();
            this.button_OK = new DevExpress.XtraEditors.SimpleButton();
            this.button_Cancel = new DevExpress.XtraEditors.SimpleButton();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.button_Setting = new DevExpress.XtraEditors.SimpleButton();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboBox_IPAddr.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBox_StationNo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBox_Driver.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBox_IPAddr);
            this.groupBox1.Controls.Add(this.comboBox_StationNo);
            this.groupBox1.Controls.Add(this.label_IPAddr);
            this.groupBox1.Controls.Add(this.label_StationNo);
            this.groupBox1.Controls.Add(this.button_Sync);
            this.groupBox1.Controls.Add(this.label_CommSetting);
            this.groupBox1.Controls.Add(this.comboBox_Driver);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // comboBox_IPAddr
            // 
            resources.ApplyResources(this.comboBox_IPAddr, "comboBox_IPAddr");
            this.comboBox_IPAddr.Name = "comboBox_IPAddr";
            this.comboBox_IPAddr.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboBox_IPAddr.Properties.Buttons"))))});
            this.comboBox_IPAddr.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // comboBox_StationNo
            // 
            resources.ApplyResources(this.comboBox_StationNo, "comboBox_StationNo");
            this.comboBox_StationNo.Name = "comboBox_StationNo";
            this.comboBox_StationNo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboBox_StationNo.Properties.Buttons"))))});
            object[] stationNoItems = new object[256];
            for (int i = 0; i < stationNoItems.Length; i++)
            {
                stationNoItems[i] = resources.GetString("comboBox_StationNo.Properties.Items" + (i == 0 ? "" : i.ToString()));
            }
            this.comboBox_StationNo.Properties.Items.AddRange(stationNoItems);
            this.comboBox_StationNo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // label_IPAddr
            // 
            resources.ApplyResources(this.label_IPAddr, "label_IPAddr");
            this.label_IPAddr.Name = "label_IPAddr";
            // 
            // label_StationNo
            // 
            resources.ApplyResources(this.label_StationNo, "label_StationNo");
            this.label_StationNo.Name = "label_StationNo";
            // 
            // button_Sync
            // 
            this.button_Sync.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("button_Sync.ImageOptions.Image")));
            resources.ApplyResources(this.button_Sync, "button_Sync");
            this.button_Sync.Name = "button_Sync";
            this.button_Sync.Click += new System.EventHandler(this.button_Sync_Click);
            // 
            // label_CommSetting
            // 
            resources.ApplyResources(this.label_CommSetting, "label_CommSetting");
            this.label_CommSetting.Name = "label_CommSetting";
            // 
            // comboBox_Driver
            // 
            resources.ApplyResources(this.comboBox_Driver, "comboBox_Driver");
            this.comboBox_Driver.Name = "comboBox_Driver";
            this.comboBox_Driver.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboBox_Driver.Properties.Buttons"))))});
            this.comboBox_Driver.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.comboBox_Driver.SelectedIndexChanged += new System.EventHandler(this.comboBox_Driver_SelectedIndexChanged);
            // 
            // button_Add
            // 
            this.button_Add.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("button_Add.ImageOptions.Image")));
            resources.ApplyResources(this.button_Add, "button_Add");
            this.button_Add.Name = "button_Add";
            this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
            // 
            // button_OK
            // 
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.Name = "button_OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            // 
            // button_Setting
            // 
            this.button_Setting.Cursor = System.Windows.Forms.Cursors.Default;
            this.button_Setting.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("button_Setting.ImageOptions.Image")));
            resources.ApplyResources(this.button_Setting, "button_Setting");
            this.button_Setting.Name = "button_Setting";
            this.button_Setting.Click += new System.EventHandler(this.button_Setting_Click);
            // 
            // CommSetForm
            // 
            this.AcceptButton = this.button_OK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.Controls.Add(this.button_Setting);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Add);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CommSetForm";
            this.Load += new System.EventHandler(this.CommSetForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboBox_IPAddr.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBox_StationNo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBox_Driver.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
