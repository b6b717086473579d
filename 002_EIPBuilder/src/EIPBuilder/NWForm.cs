/*
 * Hosts an EtherCAT network editor: a network diagram fills the top panel of a vertically stacked
 * split container, and a tab control below shows either a master or a slave configuration form.
 * The tab shown depends on the node or module picked in ShowBottomTab_Ecat. For a slave module it
 * first makes sure a working "~<createTime>.ini" copy exists in the project folder, and the slave
 * form edits that copy. GenerateEni saves both configuration forms, reads every module's working
 * ini into a configuration object with each slave linked to its parent, writes config.xml and then
 * builds the ENI file from it. Only the constructor that takes a calling form builds the diagram,
 * through InitForm.
 */
namespace EIPBuilder
{
  using DevExpress.XtraSplashScreen;
  using DevExpress.XtraTab;
  using ECATBuilder;
  using EIPBuilder.EIP;
  using EIPBuilder.MessageWindow;
  using EIPBuilder.NetworkNode;
  using EIPBuilder.Utility;
  using System;
  using System.Drawing;
  using System.Linq;
  using System.Windows.Forms;
  using System.Collections.Generic;

  /// <summary>
  /// NWForm class.
  /// </summary>
  public partial class NWForm : DevExpress.XtraEditors.XtraForm, EIPBuilder.MessageWindow.ICheckingMsg_Observer, EIPBuilder.EIP.IMainForm_Observer
  {
    /// <summary>
    /// MainForm.
    /// </summary>
    public EIPBuilder.EIP.MainForm mainForm;

    /// <summary>
    /// NetworkDiagram.
    /// </summary>
    private EIPBuilder.EIP.NetworkDiagram netForm;

    /// <summary>
    /// The slave form is created once in the constructor and reused for every slave selection. The
    /// master form is created the first time a master node is shown. GenerateEni saves both of them
    /// if they exist.
    /// </summary>
    public ECATBuilder.SlaveConfigForm EcatSlaveForm;
    public ECATBuilder.MasterConfigForm EcatMasterForm;

    /// <summary>
    /// Re-read from ProjectInfo at the start of ShowBottomTab_Ecat and GenerateEni, so those
    /// methods use the project's current operator rather than the one captured at construction.
    /// </summary>
    private BaseOperator Operator;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="NWForm"/> class.
    /// </summary>
    public NWForm()
    {
      // The designer's splash manager is bound to this form; the next line replaces it with one
      // created with a null parent form.
      this.InitializeComponent();
      this.splashScreenManager = new SplashScreenManager((Form)null, typeof(MyWaitForm), true, true);

      // Created here because ShowBottomTab_Ecat calls UpdateFocus on it without a null check.
      EcatSlaveForm = new ECATBuilder.SlaveConfigForm();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NWForm"/> class.
    /// </summary>
    /// <param name="callingForm">calling form</param>
    public NWForm(Form callingForm)
      : this()
    {
      // Only a MainForm caller is kept; any other caller leaves mainForm null, and the diagram is
      // still built.
      if (callingForm is EIP.MainForm)
      {
        this.mainForm = callingForm as EIP.MainForm;
      }
      Operator = ProjectInfo.GetOperator();
      // Creates the network diagram; with only the parameterless constructor, netForm stays null.
      this.InitForm();
    }
    #endregion

    #region Form cultrue change event

    /// <summary>
    /// cultureManager1_UICultureChanged event.
    /// </summary>
    /// <param name="newCulture">new CultureInfo</param>
    private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
    {
      System.Globalization.CultureInfo c = Infralution.Localization.CultureManager.ApplicationUICulture;
    }
    #endregion

    /// <summary>
    /// NWForm Shown
    /// </summary> 
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void NWForm_Shown(object sender, EventArgs e)
    {
      // Horizontal is false, so the panels are stacked and SplitterPosition is the height of the
      // diagram panel. For example, a split height of 900 gives the diagram 300 and the tabs the
      // rest.
      this.splitContainerControl.SplitterPosition = this.splitContainerControl.Height / 3;
    }

    /// <summary>
    /// NWForm Close process
    /// </summary> 
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void NWForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // The diagram is a child form embedded in Panel1, so it is closed explicitly along with this
      // form.
      this.netForm.Close();
    }

    /// <summary>
    /// Records whether the last node passed to ShowBottomTab_Ecat was a master. It is set before
    /// the try block, so it changes even when later steps return early or throw.
    /// </summary>
    bool IsShowMasterTab;
    public bool GetIsShowMasterTab()
    {
      return IsShowMasterTab;
    }
    /// <summary>
    /// nodeId, isRight and moduleId locate the module; a moduleId equal to CPU_MOUDLE_ID selects
    /// the node's CPU module instead of asking the operator. The master and slave tabs are shown
    /// one at a time: whichever one is needed becomes visible and the other is hidden, not removed.
    /// </summary>
    public void ShowBottomTab_Ecat(int nodeId, bool isRight, int moduleId)
    {
      // A global pause flag lets callers suppress tab refreshes, for example while many selections
      // change at once.
      if (EcatUtility.IsTempPauseRefreshBottomTab)
      {
        return;
      }
      Operator = ProjectInfo.GetOperator();
      NodeInfo nodeInfo = Operator.GetNode(nodeId);
      if (nodeInfo == null) return;

      IsShowMasterTab = nodeInfo.IsMaster;
      try
      {
        if (nodeInfo.IsMaster)
        {
          NodeECAT nodeEcat = nodeInfo.NodeBase as NodeECAT;
          if (nodeEcat == null) return;
          // Tabs are found by their Text, which must match the names passed to AddNewTab; renaming
          // one place breaks the lookup in the other.
          XtraTabPage slaveTabPage = NWtabCtrl.TabPages.FirstOrDefault(x => x.Text == "ECAT_Slave");
          if (slaveTabPage != null)
          {
            slaveTabPage.PageVisible = false;
          }
          XtraTabPage masterTabPage = NWtabCtrl.TabPages.FirstOrDefault(x => x.Text == "ECAT_Master");
          // The first master selection creates the form and its tab. Later selections reuse the
          // form, refocus it on the new node and reload it.
          if (masterTabPage == null)
          {
            EcatMasterForm = new MasterConfigForm();
            EcatMasterForm.UpdateFocus(this, nodeEcat);
            AddNewTab("ECAT_Master", EcatMasterForm);
          }
          else
          {
            masterTabPage.PageVisible = true;
            EcatMasterForm.UpdateFocus(this, nodeEcat);
            EcatMasterForm.Reload();
          }
        }
        else
        {
          ModuleInfo moduleInfo = null;
          if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
          {
            moduleInfo = nodeInfo.CpuModule;
          }
          else
          {
            moduleInfo = Operator.GetModuleInfo(nodeId, moduleId, isRight);
          }
          if (moduleInfo == null) return;


          ModuleECAT moduleEcat = moduleInfo.ModuleBase as ModuleECAT;
          if (moduleEcat == null) return;

          string createTime = moduleInfo.CreateTime;
          // The slave form edits a working copy named "~<createTime>.ini". If that copy is
          // missing, it is seeded from the saved "<createTime>.ini" when that exists, otherwise
          // from the module's description file. An existing working copy is never overwritten
          // here.
          string iniFilePath = ProjectInfo.ProjectPath + "\\~" + createTime + ".ini";
          string tclPath = ProjectInfo.ProjectPath + "\\" + createTime + ".ini";
          if (!System.IO.File.Exists(iniFilePath))
          {
            if (!System.IO.File.Exists(tclPath))
            {
              System.IO.File.Copy(moduleInfo.DescFilePath, iniFilePath);
            }
            else
            {
              System.IO.File.Copy(tclPath, iniFilePath);
            }
          }

          // The slave form is refocused before its tab is shown, so the tab opens on this module's
          // working ini.
          this.EcatSlaveForm.UpdateFocus(this, nodeId, isRight, moduleId, moduleEcat, iniFilePath);

          XtraTabPage masterTabPage = NWtabCtrl.TabPages.FirstOrDefault(x => x.Text == "ECAT_Master");
          if (masterTabPage != null)
          {
            masterTabPage.PageVisible = false;
          }
          XtraTabPage slaveTabPage = NWtabCtrl.TabPages.FirstOrDefault(x => x.Text == "ECAT_Slave");
          if (slaveTabPage == null)
          {
            AddNewTab("ECAT_Slave", EcatSlaveForm);
          }
          else
          {
            slaveTabPage.PageVisible = true;
          }
        }
      }

      catch (Exception ex)
      {
        // Any failure is shown as the full exception text in a warning box instead of propagating
        // to the caller.
        string err = ex.ToString();
        string warning = Resource.Resx.MultiLanguage.GetString("Common", "WARNING");
        DevExpress.XtraEditors.XtraMessageBox.Show(err, warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    public void ClearTabPages()
    {
      // Tab lookups go by Text, so after clearing, the next ShowBottomTab_Ecat call adds the tabs
      // again: the master form is rebuilt, while the slave form instance is reused.
      this.NWtabCtrl.TabPages.Clear();
    }
    #region Public


    /// <summary>
    /// NetworkDiagram init
    /// </summary>
    public void InitForm()
    {
      // When the network configuration form is refreshed,
      // remove the previous instance first.
      if (this.netForm != null && this.splitContainerControl.Panel1.Controls.Contains(this.netForm))
      {
        // Removes the previous diagram so that Panel1 holds a single diagram after each refresh.
        this.splitContainerControl.Panel1.Controls.Remove(this.netForm);
      }
      EIP.NetworkDiagram fm = new EIP.NetworkDiagram(this);
      // A Form can only be added as a child control when TopLevel is false.
      fm.TopLevel = false;
      this.splitContainerControl.Panel1.Controls.Add(fm);
      fm.Dock = DockStyle.Fill;
      fm.Show();
      this.netForm = fm;
      this.splitContainerControl.Panel1.AutoScroll = true;
    }

    /// <summary>
    /// Set ScrollBar
    /// </summary>
    /// <param name="point">Point</param>
    public void SetScrollbar(Point point)
    {
      // Sets horizontal offset 50 on the split container, Panel1 and the diagram, and scrolls
      // Panel1 to its vertical maximum. Controls[0] is the diagram form that InitForm adds to
      // Panel1.
      this.splitContainerControl.AutoScrollPosition = new Point(50, 0);
      this.splitContainerControl.Panel1.AutoScrollPosition = new Point(50, 0);
      this.splitContainerControl.Panel1.Controls[0].AutoScrollOffset = new Point(50, 0);
      this.splitContainerControl.Panel1.VerticalScroll.Value = this.splitContainerControl.Panel1.VerticalScroll.Maximum;
      this.splitContainerControl.Panel1.VerticalScroll.Value = this.splitContainerControl.Panel1.VerticalScroll.Maximum;
      // Refresh, Invalidate and Update force Panel1 to repaint at the new scroll position straight
      // away.
      this.splitContainerControl.Panel1.Refresh();
      this.splitContainerControl.Panel1.Invalidate();
      this.splitContainerControl.Panel1.Update();
      this.netForm.AutoScrollPosition = new Point(50, 0);
    }

    /// <summary>
    /// Add new Tab to NWtabCtrl
    /// </summary>
    /// <param name="name">Form's Name</param>
    /// <param name="form">Form's obj</param>
    private void AddNewTab(string name, Form form)
    {
      // BeginUpdate and EndUpdate batch the page creation into a single relayout. The form is
      // turned into a docked, visible child before it is placed on the page.
      NWtabCtrl.BeginUpdate();
      XtraTabPage page = new XtraTabPage();
      form.Dock = DockStyle.Fill;
      form.TopLevel = false;
      form.Visible = true;
      page.Controls.Add(form);
      page.Text = name;
      page.PageVisible = true;
      NWtabCtrl.TabPages.Add(page);
      NWtabCtrl.EndUpdate();
    }

    /// <summary>
    /// Get Netwoek Diagram
    /// </summary>
    /// <returns>Netwoek Diagram</returns>
    public EIP.NetworkDiagram GetNetworkDiagram()
    {
      return this.netForm;
    }

    /// <summary>
    /// Returns false without a message when there is no master node or a parent module can't be
    /// resolved. Returns false with an error box when an ini file is missing, a cast fails,
    /// PreviousInfo is absent, or the XML or ENI step fails. Both configuration forms are saved
    /// first, before any ini file is read.
    /// </summary>
    public bool GenerateEni(string eniFilePath)
    {

      Operator = ProjectInfo.GetOperator();
      if (EcatMasterForm != null)
      {
        EcatMasterForm.Save();
      }
      if (EcatSlaveForm != null)
      {
        EcatSlaveForm.Save();
      }
      //Step 0.-------------------
      ECATBuilder.ConfigGenerator.Configuration config = new ECATBuilder.ConfigGenerator.Configuration();
      config.Info.EsiPath = "EtherCAT";
      config.Info.EniFileName = eniFilePath;
      // Defaults are 2000 µs with DC mode "BusShift". The cycle time is then replaced by that of
      // the first master in the list, if that master's NodeBase is a NodeECAT; any further masters
      // are not consulted.
      config.Master.CycleTimeUs = 2000;
      config.Master.Dc = new ECATBuilder.ConfigGenerator.Master.MasterDc();
      config.Master.Dc.DcMode = "BusShift";
      List<NodeInfo> masterList = EcatUtility.GetMasterNodeInfoList();
      if (masterList.Count < 1)
      {
        return false;
      }

      NodeECAT nodeEcat = masterList[0].NodeBase as ECATBuilder.NodeECAT;
      if (nodeEcat != null)
      {
        config.Master.CycleTimeUs = nodeEcat.CycleTimeUs;
      }
      //-------------------------


      bool hasAddMaster = false;
      // Depends on the sort order: the first module returned is added as the slave attached
      // directly to the master, and every later one is attached to the parent named in its
      // PreviousInfo.
      foreach (ModuleInfo moduleInfo in EcatUtility.GetAllSortModuleList(false))
      {
        //Step 1.-------------------
        string createTime = moduleInfo.CreateTime;
        string iniFilePath = ProjectInfo.ProjectPath + "\\~" + createTime + ".ini";
        string tclPath = ProjectInfo.ProjectPath + "\\" + createTime + ".ini";
        // Unlike ShowBottomTab_Ecat, there is no fallback to the description file here: if both
        // the working and saved ini are missing, generation stops.
        if (!System.IO.File.Exists(iniFilePath))
        {
          if (!System.IO.File.Exists(tclPath))
          {
            DevExpress.XtraEditors.XtraMessageBox.Show("Can't found ini file!!", "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
          }
          else
          {
            System.IO.File.Copy(tclPath, iniFilePath);
          }
        }
        //---------------------------

        ModuleECAT moduleEcat = moduleInfo.ModuleBase as ModuleECAT;
        if (moduleEcat == null)
        {
          DevExpress.XtraEditors.XtraMessageBox.Show("Cast to ModuleECAT failure!!", "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        }

        // Narrowed to the 16-bit station address used by the configuration slave.
        ushort stationAddress = (ushort)moduleEcat.StationAddress.Value;

        //--------Step 2.Set parent info---------
        if (moduleEcat.PreviousInfo == null)
        {
          DevExpress.XtraEditors.XtraMessageBox.Show("PreviousInfo not found!!", "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        }
        EcatPreviousNodeInfo previosInfo = moduleEcat.PreviousInfo;
        //-----------------------------------------

        //Step 3.-------------------
        Delta.IO.Ini iniFile = new Delta.IO.Ini(iniFilePath, null, true);
        // Identity comes from [Vendor] Id and from [Device] ProductCode and RevisionNo, each
        // defaulting to 0. Then Tx and Rx PDOs, init commands, operation mode, module slots and
        // startup settings are applied, in that order.
        ECATBuilder.ConfigGenerator.Slave configSlave = new ECATBuilder.ConfigGenerator.Slave(stationAddress);
        configSlave.Description.VendorId = (uint)iniFile.ReadInteger("Vendor", "Id", 0);
        configSlave.Description.ProductCode = (uint)iniFile.ReadInteger("Device", "ProductCode", 0);
        configSlave.Description.RevisionNo = (uint)iniFile.ReadInteger("Device", "RevisionNo", 0);
        SetPdoConfig(iniFile, configSlave, Delta.ESIPaser.PdoType.TxPdo);
        SetPdoConfig(iniFile, configSlave, Delta.ESIPaser.PdoType.RxPdo);
        SetInitCmdsConfig(iniFile, configSlave);
        SetOpMode(iniFile, configSlave);
        SetMdp(configSlave, moduleEcat);
        SetEoE(configSlave, moduleEcat);

        // The first module in the loop is linked to the master with parent address 0 and no port.
        // All later modules are linked under their parent's station address and the port name.
        if (hasAddMaster == false)
        {
          hasAddMaster = true;
          config.AddSlave(true, configSlave, 0, null);
        }
        else
        {
          ModuleInfo parentModuleInfo = Operator.GetModuleInfo(previosInfo.NodeId, previosInfo.ModuleId, previosInfo.IsRightModule);
          if (parentModuleInfo == null) return false;

          ModuleECAT parentModuleEcat = parentModuleInfo.ModuleBase as ModuleECAT;
          if (parentModuleEcat == null) return false;
          uint parentAddress = parentModuleEcat.StationAddress.Value;
          // The port enum value goes into the configuration as its name string.
          string port = previosInfo.Port.ToString();
          config.AddSlave(false, configSlave, parentAddress, port);
        }
      }

      // config.xml is written under ECATTEMP in the EtherCAT project path. The ESI cache is
      // refreshed before CreateEni reads that file.
      string configPath = ProjectInfo.EcatProjectPath + "\\ECATTEMP\\config.xml";
      if (!config.CreateXml(configPath))
      {
        DevExpress.XtraEditors.XtraMessageBox.Show("Create config file failure", "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      ECATBuilder.ENI.UpdateESICache();
      if (!ECATBuilder.ENI.CreateEni(configPath))
      {
        DevExpress.XtraEditors.XtraMessageBox.Show("Create ENI file failure", "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      return true;
    }

    /// <summary>
    /// DescList and NameList are parallel comma-separated lists; the position of SelectDesc in
    /// DescList picks the operation-mode name. With the lists in the comments, "Free run" is index
    /// 0 and gives "FreeRun". A blank SelectDesc leaves configSlave.Dc unset. Matching is exact, so
    /// spaces around commas count.
    /// </summary>
    private void SetOpMode(Delta.IO.Ini esiIni, ECATBuilder.ConfigGenerator.Slave configSlave)
    {
      string desc = esiIni.ReadString("OpMode", "DescList", ""); //Free run,SM-Synchron,DC-Synchron
      string names = esiIni.ReadString("OpMode", "NameList", ""); ;//FreeRun,SM-Synchron,DC-Synchron
      string selectDesc = esiIni.ReadString("OpMode", "SelectDesc", "");
      if (string.IsNullOrWhiteSpace(selectDesc))
      {
        return;
      }

      configSlave.Dc = new ECATBuilder.ConfigGenerator.Slave.SlaveDc();
      string[] descArray = desc.Split(',');
      int indexOf = Array.FindIndex(descArray, x => x.Equals(selectDesc));
      string[] nameArray = names.Split(',');
      string operationMode = nameArray[indexOf];
      configSlave.Dc.OperationMode = operationMode;
    }

    /// <summary>
    /// For each slot: an empty slot that has a default module drops the default MDP, and an empty
    /// slot without one is left alone. A filled slot is renamed "Module &lt;index&gt; (&lt;type
    /// name&gt;)". It keeps its MDP when it holds the default ident; otherwise any default is
    /// removed and the chosen ident is added. For example, slot 3 holding a non-default type X
    /// becomes "Module 3 (X)", loses the default and gets X's ident.
    /// </summary>
    private void SetMdp(ECATBuilder.ConfigGenerator.Slave configSlave, ECATBuilder.ModuleECAT moduleECAT)
    {
      foreach (SlotInfo slotInfo in moduleECAT.Slots.SlotList)
      {
        Delta.ESIPaser.ModuleIdent identOfDefault =
 slotInfo.SlotSpec.ModuleIdentList.FirstOrDefault(x => x.Default);
        bool defaultExist = identOfDefault != null;
        bool empty = slotInfo.Empty;
        if (empty && defaultExist)
        {
          //Remove
          configSlave.RemoveMdp((ushort)slotInfo.SlotIndex);
        }
        else if (!empty)
        {
          Delta.ESIPaser.ModuleType data = moduleECAT.GetModuleType(slotInfo);
          configSlave.EditMdpName((ushort)slotInfo.SlotIndex, string.Format("Module {0} ({1})",
   (ushort)slotInfo.SlotIndex, data.Name));

          if (defaultExist)
          {
            if (data.ModuleIdent == identOfDefault.Ident)
            {
              continue;
            }

            configSlave.RemoveMdp((ushort)slotInfo.SlotIndex);
          }
          configSlave.AddMdp((ushort)slotInfo.SlotIndex,
 data.ModuleIdent);
        }
      }
    }

    /// <summary>
    /// Passes the module's StartupChecking settings through to the configuration slave.
    /// </summary>
    private void SetEoE(ECATBuilder.ConfigGenerator.Slave configSlave, ECATBuilder.ModuleECAT moduleECAT)
    {
      configSlave.WriteSettings(moduleECAT.StartupChecking);
    }

    private void SetPdoConfig(Delta.IO.Ini esiIni, ECATBuilder.ConfigGenerator.Slave configSlave, Delta.ESIPaser.PdoType pdoType)
    {
      // The [Device] key lists this direction's PDO section names, separated by commas and read up
      // to 1024 characters. Each section's Symbol is matched with Contains, so "Remove" takes
      // precedence: a removed PDO skips the edit, exclusion and entry steps.
      string pdoSectionsKey = (pdoType == Delta.ESIPaser.PdoType.TxPdo) ? "TxPdoSections" : "RxPdoSections";
      string pdoSections = esiIni.ReadString("Device", pdoSectionsKey, "", 1024);
      if (string.IsNullOrWhiteSpace(pdoSections))
      {
        return;
      }
      string[] pdoSectionsArray = pdoSections.Split(',');
      foreach (string pdoSection in pdoSectionsArray)
      {
        ushort pdoIndex = (ushort)esiIni.ReadInteger(pdoSection, "Index", 0);
        string pdoStatus = esiIni.ReadString(pdoSection, "Symbol", "");
        if (pdoStatus.Contains("Remove"))
        {
          configSlave.RemovePdo(pdoIndex);
        }
        else
        {
          if (pdoStatus.Contains("Edit"))
          {
            // An edited PDO is renamed and tagged "Tx" or "Rx" to match the direction being
            // processed.
            string pdoType_Str = (pdoType == Delta.ESIPaser.PdoType.TxPdo) ? "Tx" : "Rx";
            string pdoName = esiIni.ReadString(pdoSection, "Name", "");
            configSlave.EditPdo(pdoIndex, pdoType_Str, pdoName);
          }

          string sm = esiIni.ReadString(pdoSection, "Sm", "-1");
          int mandatory = esiIni.ReadInteger(pdoSection, "Mandatory", 0);
          // Only non-mandatory PDOs are toggled. Assigned to the input or output sync manager,
          // they are included; any other Sm value excludes them. Mandatory PDOs are left as they
          // are.
          if (mandatory == 0)
          {
            if (sm == SlaveConfigForm.SM_INPUT || sm == SlaveConfigForm.SM_OUTPUT)
            {
              configSlave.RemoveExcludePdo(pdoIndex);
            }
            else
            {
              configSlave.AddExcludePdo(pdoIndex);
            }
          }

          SetEntryConfig(esiIni, configSlave, pdoIndex, pdoSection);
        }
      }
    }

    /// <summary>
    /// EntrySections lists entry section names, each keyed by Index and SubIndex within the given
    /// PDO. As with PDOs, Remove takes precedence over Edit, and Edit over Add; an entry with none
    /// of these flags is left unchanged. Add also reads DataType, BitLen and Name.
    /// </summary>
    private void SetEntryConfig(Delta.IO.Ini esiIni, ECATBuilder.ConfigGenerator.Slave configSlave, ushort pdoIndex, string pdoSection)
    {
      string entrySection = esiIni.ReadString(pdoSection, "EntrySections", "", 1024);
      if (string.IsNullOrWhiteSpace(entrySection))
      {
        return;
      }
      string[] entrySectionArray = entrySection.Split(',');
      foreach (string entrySetion in entrySectionArray)
      {
        ushort entryIndex = (ushort)esiIni.ReadInteger(entrySetion, "Index", 0);
        ushort selectIndex = (ushort)esiIni.ReadInteger(entrySetion, "SubIndex", 0);
        string entryStatus = esiIni.ReadString(entrySetion, "Symbol", "");
        if (entryStatus.Contains("Remove"))
        {
          configSlave.RemovePdoEntry(pdoIndex, entryIndex, selectIndex);
        }
        else if (entryStatus.Contains("Edit"))
        {
          string entryName = esiIni.ReadString(entrySetion, "Name", "");
          configSlave.EditPdoEntry(pdoIndex, entryIndex, selectIndex, entryName);
        }
        else if (entryStatus.Contains("Add"))
        {
          string entryType = esiIni.ReadString(entrySetion, "DataType", "");
          ushort bitLen = (ushort)esiIni.ReadInteger(entrySetion, "BitLen", 0);
          string entryName = esiIni.ReadString(entrySetion, "Name", "");
          configSlave.AddPdoEntry(pdoIndex, entryIndex, selectIndex, entryType, bitLen, entryName);
        }
      }
    }

    /// <summary>
    /// InitCmdSections lists init-command sections keyed by Index, SubIndex and Ccs, with Ccs
    /// defaulting to 1. The Remove, Edit and Add precedence matches that used for PDO entries. When
    /// Ccs is 2, the data is passed as null for both edit and add.
    /// </summary>
    private void SetInitCmdsConfig(Delta.IO.Ini esiIni, ECATBuilder.ConfigGenerator.Slave configSlave)
    {
      string initCmdSections = esiIni.ReadString("Device", "InitCmdSections", "", 1024);
      if (string.IsNullOrWhiteSpace(initCmdSections))
      {
        return;
      }
      string[] initCmdSectionArray = initCmdSections.Split(',');
      foreach (string initCmdSection in initCmdSectionArray)
      {
        ushort index = (ushort)esiIni.ReadInteger(initCmdSection, "Index", 0);
        ushort subIndex = (ushort)esiIni.ReadInteger(initCmdSection, "SubIndex", 0);
        ushort ccs = (ushort)esiIni.ReadInteger(initCmdSection, "Ccs", 1);
        string entryStatus = esiIni.ReadString(initCmdSection, "Symbol", "");
        if (entryStatus.Contains("Remove"))
        {
          configSlave.RemoveInitCmd(index, subIndex, ccs);
        }
        else if (entryStatus.Contains("Edit"))
        {
          string data = esiIni.ReadString(initCmdSection, "Data", "");
          if (ccs == 2)
          {
            data = null;
          }
          configSlave.EditInitCmd(index, subIndex, ccs, data);
        }
        else if (entryStatus.Contains("Add"))
        {
          string transition = esiIni.ReadString(initCmdSection, "Transition", "", 1024);
          // The transition list is stored comma-separated but passed on with semicolons, so
          // "PS,SO" becomes "PS;SO".
          transition = transition.Replace(',', ';');
          string data = esiIni.ReadString(initCmdSection, "Data", "");
          string comment = esiIni.ReadString(initCmdSection, "Comment", "");

          string completeAccess = esiIni.ReadString(initCmdSection, "CompleteAccess", "");
          if (ccs == 2)
          {
            data = null;
          }
          configSlave.AddInitCmd(index, subIndex, ccs, transition, data, comment, completeAccess);
        }
      }
    }

    public void ResetLayout()
    {
      // Restores the same one-third split used when the form is shown, then resets the diagram's
      // own layout.
      this.splitContainerControl.SplitterPosition = this.splitContainerControl.Height / 3;
      this.GetNetworkDiagram().ResetLayout();
    }

    #endregion

    #region Observer

    /// <summary>
    /// Message Double Click
    /// </summary>
    /// <param name="message">Message</param>
    public void CheckingMessageDoubleClick(CheckingMessage message)
    {
    }

    #endregion
  }
}
