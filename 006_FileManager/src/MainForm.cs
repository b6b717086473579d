/*
 * Runs a multi-page wizard for three actions, namely import, delete and image change, over a file
 * operator built by Factory from the first entry of Utility.DescrFilePath. The constructor hands
 * the form's progress bars, trees and cell editors to the operator through delegate properties,
 * then fills the radio groups from the operator's option lists. Next and Back clicks only choose
 * the target page. SelectedPageChanged does the work for the page it lands on and often sets
 * SelectedPage again, which re-enters the handler for the next page. Action and ImportOption hold
 * the radio choices, and every handler reads them together with FileOperator.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using FolderSelect;
using System.Linq;
using Resource.Resx;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace FileManager
{
    public partial class MainForm : DevExpress.XtraEditors.XtraForm
    {
        #region private parameter

        /// <summary>
        /// Created once in the constructor. Handlers cast it to IInstall, IUninstall or IImgChange,
        /// so each action's pages expect the operator to implement that interface, and a failed
        /// cast throws InvalidCastException.
        /// </summary>
        private Base FileOperator; // file parser handle
        /// <summary>
        /// Action is compared against these values 0, 1 and 2, and Action holds the index of the
        /// chosen item from GetActionOption. The operator's option order must therefore match this
        /// enum order.
        /// </summary>
        private enum ActionCode { ACTION_IMPORT, ACTION_DELETE, ACTION_IMAGE }
        /// <summary>
        /// Matches the index of the item picked in radioGroup_PreImport, whose items come from
        /// GetInstallOption in order: 0 means pick files, 1 means scan a directory.
        /// </summary>
        private enum ImportCode { IMPORT_FILES, IMPORT_FROM_DIR }
        #endregion


        #region property
        /// <summary>
        /// Starts at 0 (ACTION_IMPORT) and changes only when the radio selection changes, so
        /// pressing Next without touching the radio group takes the import path.
        /// </summary>
        private int Action { get; set; }
        /// <summary>
        /// Starts at 0 (IMPORT_FILES) until the user picks another install option.
        /// </summary>
        private int ImportOption { get; set; }
        #endregion
        #region Main
        /// <summary>
        /// The order matters. The command line is read first, the UI culture is set before
        /// InitializeComponent applies the localized resources, and the operator delegates are
        /// assigned before the operator's other methods run.
        /// </summary>
        public MainForm()
        {
            // When ReadCommands returns false, the form closes as soon as it loads.
            Boolean bServeStart = Utility.ReadCommands();
            if (!bServeStart)
            {
                // Close is requested once the form loads, so the form is not disposed while it is
                // still being built.
                Load += (s, ev) => Close();
            }
            // Must come before InitializeComponent so the ApplyResources calls there pick up the
            // chosen culture.
            InitUICulture();

            InitializeComponent();

            DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName = "Office 2010 Blue";
            DevExpress.Utils.AppearanceObject.DefaultFont = new Font("Tahoma", 9f);

            // Replaces the prompt text loaded by the designer resources with the shared
            // MultiLanguage string.
            searchControl1.Properties.NullValuePrompt = MultiLanguage.GetString("FileManager", "SEARCH_TEXT");
            searchControl2.Properties.NullValuePrompt = MultiLanguage.GetString("FileManager", "SEARCH_TEXT");
            searchControl3.Properties.NullValuePrompt = MultiLanguage.GetString("FileManager", "SEARCH_TEXT");
            // On an empty dictionary FirstOrDefault returns a default pair, so dirPath is null and
            // Factory receives null.
            KeyValuePair<string, string> firstKeyValuePair = Utility.DescrFilePath.FirstOrDefault();
            string dirPath = firstKeyValuePair.Key;
            Factory temp = new Factory(dirPath);
            FileOperator = temp.CreateFileOperator();


            // seting function in baseclass.
            FileOperator.GetInstallingProgressBar = GetInstallingProgressBar;
            // These callbacks give the operator the form's controls without a reference to the
            // form itself.
            FileOperator.GetInstallPredecessingProgressBar = GetInstallPredecessingProgressBar;
            FileOperator.GetUninstallingProgressBar = GetUninstallingProgressBar;
            FileOperator.GetInstallReviewTree = GetInstallReviewTree;
            FileOperator.GetUninstallReviewTree = GetUninstallReviewTree;
            FileOperator.GetPictureColumnEdit = GetPictureColumnEdit;
            FileOperator.GetPictureBtnColumnEdit = GetPictureBtnColumnEdit;
            FileOperator.GetDisablePictureBtnColumnEdit = GetDisablePictureBtnColumnEdit;
            FileOperator.GetUninstallCheckColumnEdit = GetUninstallCheckColumnEdit;
            FileOperator.GetImgChangeTree = GetImgChangeTree;
            FileOperator.GetLoadImgColumnEdit = GetLoadImgColumnEdit;
            FileOperator.GetHandle = GetHandle;


            // Each option becomes an item whose value is its index as a short. For example, the
            // first option gets value 0, which equals ACTION_IMPORT.
            int index = 0;
            foreach (string options in FileOperator.GetActionOption())
            {
                DevExpress.XtraEditors.Controls.RadioGroupItem rgi = new DevExpress.XtraEditors.Controls.RadioGroupItem((short)index, options);
                radioGroup_Action.Properties.Items.Add(rgi);
                index++;
            }

            // Each capability is optional. Labels and install options are set only when the
            // operator implements IInstall.
            IInstall iif = FileOperator as IInstall;
            if (iif != null)
            {
                label_PreImport.Text = iif.GetLabelPreImportText();
                label_Import.Text = iif.GetLabelImportText();
                label_PreimportNotice.Text = iif.GetLabelPreimportNoticeText();
                iif.InitialFolder();
                index = 0;
                // Clears the items the designer added so only the operator's install options
                // remain.
                radioGroup_PreImport.Properties.Items.Clear();
                foreach (string InstOptns in iif.GetInstallOption())
                {
                    DevExpress.XtraEditors.Controls.RadioGroupItem rgi = new DevExpress.XtraEditors.Controls.RadioGroupItem((short)index, InstOptns);
                    radioGroup_PreImport.Properties.Items.Add(rgi);
                    index++;
                }
            }

            // The uninstall label keeps its designer text unless the operator implements
            // IUninstall.
            IUninstall iun = FileOperator as IUninstall;
            if (iun != null)
            {
                label_Uninstall.Text = iun.GetLabelUninstallText();
            }

            // An operator with image-change support gets its own InitialFolder call, separate from
            // the IInstall one above.
            IImgChange iic = FileOperator as IImgChange;
            if (iic != null)
            {
                iic.InitialFolder();
            }
        }
        #endregion
        #region Controls action      


        /// <summary>
        /// EditValue holds a boxed short, so it must be unboxed as short before it widens to int.
        /// Casting straight to int would throw.
        /// </summary>
        private void radioGroup_Action_SelectedIndexChanged(object sender, EventArgs e)
        {
            Action = (short)radioGroup_Action.EditValue;
        }

        /// <summary>
        /// Switching mode clears any collected paths so files picked in one mode do not carry over.
        /// It then enables only the controls for the new mode.
        /// </summary>
        private void radioGroup_Import_SelectedIndexChanged(object sender, EventArgs e)
        {
            ImportOption = (short)radioGroup_PreImport.EditValue;
            ((IInstall)FileOperator).CleanFilePaths();
            if (ImportOption == (int)ImportCode.IMPORT_FILES)
            {
                button_BrowseFiles.Enabled = true;
                textBox_directory.Enabled = false;
                button_BrowseFromDir.Enabled = false;
            }
            else if (ImportOption == (int)ImportCode.IMPORT_FROM_DIR)
            {
                button_BrowseFiles.Enabled = false;
                textBox_directory.Enabled = true;
                button_BrowseFromDir.Enabled = true;
            }
        }

        /// <summary>
        /// Both browse buttons share this handler. ImportOption decides what it does, not the
        /// sender. In directory mode only the text box is filled, and files are collected when Next
        /// is pressed.
        /// </summary>
        private void button_Broswe_Click(object sender, EventArgs e)
        {
            ((IInstall)FileOperator).CleanFilePaths();
            if (ImportOption == (int)ImportCode.IMPORT_FILES)
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                ((IInstall)FileOperator).BrowseBtnClick(fileDialog); // move action to base class.
            }
            else if (ImportOption == (int)ImportCode.IMPORT_FROM_DIR)
            {
                FolderSelectDialog fsd = new FolderSelectDialog();
                if (fsd.ShowDialog())
                {
                    textBox_directory.Text = fsd.FileName;
                }
            }

        }
        #endregion
        #region BackgroundWorker Thread

        /// <summary>
        /// Runs on the worker's thread, and all the work is done by the operator.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            FileOperator.backgroundWorker_DoWork(sender, e);// move action to base class.
        }


        #endregion

        #region wizard button action
        /// <summary>
        /// This is async void, so the handler returns at the await. Setting SelectedPage inside a
        /// branch raises this event again for the target page, which chains the work pages straight
        /// to their result pages. The menu button stays enabled except on the welcome page and the
        /// pages that do work.
        /// </summary>
        private async void wizardControl_SelectedPageChanged(object sender, DevExpress.XtraWizard.WizardPageChangedEventArgs e)
        {

            simpleButton_Menu.Enabled = true;
            // Jump from Welcom Page:
            if (e.Page == welcomeWizardPage)
            {
                simpleButton_Menu.Enabled = false;
            }
            // Jump from WizardPage_Broswe:
            else if (e.Page == wizardPage_Reading)
            {
                // Predecessor and CreatReviewTreeList run synchronously on the UI thread before
                // the wizard moves on to the review tree.
                simpleButton_Menu.Enabled = false;
                progressBarControl_PreImport.EditValue = 0;
                progressBarControl_PreImport.Show();
                ((IInstall)FileOperator).Predecessor();
                ((IInstall)FileOperator).CreatReviewTreeList();
                wizardControl.SelectedPage = wizardPage_ImportView;
            }
            // initial wizardPage_Browse:
            else if (e.Page == wizardPage_Broswe)
            {
                ((IInstall)FileOperator).OnWizardPageBrosweShow();
            }
            // Jump to wizardPage_Installing
            else if (e.Page == wizardPage_Installing)
            {
                simpleButton_Menu.Enabled = false;
                progressBarControl_Import.EditValue = 0;
                progressBarControl_Import.Show();
                progressBarControl_Import.Update();
                // Awaiting keeps the UI thread free while installing. The review tree is cleared
                // and completion is shown only after the install task finishes.
                await ((IInstall)FileOperator).InstallAsync();
                treeList_ImportView.Nodes.Clear();
                wizardControl.SelectedPage = completionWizardPage;
            }

            // Jump to wizardPage_UninstallList
            else if (e.Page == wizardPage_UninstallList)
            {
                // The select-all box is shown only while the uninstall list is on screen.
                cB_SeletAll.Visible = true;
                ((IUninstall)FileOperator).LoadFileList();
                ((IUninstall)FileOperator).CreatUninstallTreeList();
            }
            // Jump to wizardPage_Uninstalling
            else if (e.Page == wizardPage_Uninstalling)
            {
                cB_SeletAll.Visible = false;
                simpleButton_Menu.Enabled = false;
                ((IUninstall)FileOperator).Uninstall();
                wizardControl.SelectedPage = completionWizardPage;
            }
            //imgchang Jump
            else if (e.Page == wizardPage_Changeimg)
            {
                treeList_ImportView.Nodes.Clear();
                ((IImgChange)FileOperator).LoadFileList();
                ((IImgChange)FileOperator).CreatImgChangeTreeList();
            }


        }


        /// <summary>
        /// Setting Handled stops the wizard's default next-page step, so navigation follows only
        /// the branches below.
        /// </summary>
        private void wizardControl_NextClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            e.Handled = true;
            // Jump from Welcom Page:
            if (e.Page == welcomeWizardPage)
            {
                // With no matching Action the wizard stays on the welcome page.
                if (Action == (int)ActionCode.ACTION_IMPORT)
                {
                    wizardControl.SelectedPage = wizardPage_Broswe;
                }
                else if (Action == (int)ActionCode.ACTION_DELETE)
                {
                    wizardControl.SelectedPage = wizardPage_UninstallList;
                }
                else if (Action == (int)ActionCode.ACTION_IMAGE)
                {
                    wizardControl.SelectedPage = wizardPage_Changeimg;
                }

            }
            // jump from wizardPage_Browse
            else if (e.Page == wizardPage_Broswe)
            {
                // Stays empty when the directory does not exist, so SetFilePaths receives no files
                // and the count check below fails.
                string[] filepaths = new string[] { };
                if (ImportOption == (int)ImportCode.IMPORT_FROM_DIR)
                {
                    if (textBox_directory.Text != "")
                    {
                        if (Directory.Exists(textBox_directory.Text))
                        {
                            // The search is recursive through all subfolders. For example, if
                            // GetExtensionName returns "abc", the pattern is "*.abc".
                            filepaths = Directory.GetFiles(textBox_directory.Text, "*." + ((IInstall)FileOperator).GetExtensionName(), SearchOption.AllDirectories);
                        }
                        ((IInstall)FileOperator).SetFilePaths(filepaths);
                    }
                }
                // With no paths, from either picking files or the directory scan, an error is
                // shown and the wizard stays on the browse page.
                if (((IInstall)FileOperator).GetFilePathsCount() == 0)
                {
                    MessageBox.Show(MultiLanguage.GetString("FileManager", "Choise") + ".",
                        MultiLanguage.GetString("FileManager", "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    wizardControl.SelectedPage = wizardPage_Reading;
                }
            }
            // jump from wizardPage_ImportView
            else if (e.Page == wizardPage_ImportView)
            {
                // Only changes the page; the install itself starts in SelectedPageChanged.
                wizardControl.SelectedPage = wizardPage_Installing;
            }
            // jump from wizardPage_UninstallList
            else if (e.Page == wizardPage_UninstallList)
            {
                // The uninstall work starts when SelectedPageChanged sees the new page.
                wizardControl.SelectedPage = wizardPage_Uninstalling;
            }
            // jump from wizardPage_Uninstalling
            else if (e.Page == wizardPage_Uninstalling)
            {
                // Reached only if Next is pressed on the uninstalling page, although the designer
                // sets AllowNext false there.
                wizardControl.SelectedPage = completionWizardPage;
            }
            //jump from changeimg page
            else if (e.Page == wizardPage_Changeimg)
            {
                ((IImgChange)FileOperator).ChangeImage();
                // ChangeImage runs first, then the tree is cleared before the completion page is
                // shown.
                treeList_ChangeImg.Nodes.Clear();
                wizardControl.SelectedPage = completionWizardPage;
            }

        }

        /// <summary>
        /// Handled is set, so Back moves only from the four pages listed. The work pages and the
        /// completion page have AllowBack set to false in the designer.
        /// </summary>
        private void wizardControl_PrevClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            e.Handled = true;
            if (e.Page == wizardPage_Broswe)
            {
                wizardControl.SelectedPage = welcomeWizardPage;
            }
            else if (e.Page == wizardPage_ImportView)
            {
                wizardControl.SelectedPage = wizardPage_Broswe;
            }
            else if (e.Page == wizardPage_UninstallList)
            {
                wizardControl.SelectedPage = welcomeWizardPage;
            }
            else if (e.Page == wizardPage_Changeimg)
            {
                wizardControl.SelectedPage = welcomeWizardPage;
            }

        }


        /// <summary>
        /// The operator decides which repository editor each review cell uses.
        /// </summary>
        private void treeList_ImportView_CustomNodeCellEdit(object sender, DevExpress.XtraTreeList.GetCustomNodeCellEditEventArgs e)
        {
            ((IInstall)FileOperator).treeList_ImportView_CustomNodeCellEdit(sender, e); // move action to base class.
        }



        /// <summary>
        /// The operator's completion hook runs before Close, and Close then raises FormClosing,
        /// which calls OnFormClosing as well.
        /// </summary>
        private void wizardControl_FinishClick(object sender, CancelEventArgs e)
        {
            FileOperator.OnWizardComplete();
            Close();
        }

        private void wizardControl_CancelClick(object sender, CancelEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shared by both trees, since GetPictureBtnColumnEdit and GetLoadImgColumnEdit return the
        /// same button editor. The import review tree is used when it has a focused node; otherwise
        /// the image-change tree is used. Any exception, such as an unreadable image, is swallowed
        /// and the node stays unchanged.
        /// </summary>
        private void repositoryItemButtonEdit_LoadImage_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            try
            {
                TreeList treelist = treeList_ImportView;
                TreeListNode focusnode = treeList_ImportView.FocusedNode;
                if (focusnode == null)
                {
                    treelist = treeList_ChangeImg;
                    focusnode = treeList_ChangeImg.FocusedNode;
                }
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Image Files (*.png *.bmp) |*.png; *.bmp";
                openFileDialog.Multiselect = false;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    Image img;
                    // The file is copied into a MemoryStream, and Image.FromStream reads from that
                    // copy. The file can then be closed while the image keeps its own stream open.
                    using (FileStream file = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                    {
                        MemoryStream ms = new MemoryStream();
                        file.CopyTo(ms);
                        ms.Position = 0;
                        img = Image.FromStream(ms);
                    }
                    if (treelist == treeList_ImportView)
                    {
                        ((IInstall)FileOperator).SetImage(focusnode, img);
                    }
                    else if (treelist == treeList_ChangeImg)
                    {
                        ((IImgChange)FileOperator).SetImage(focusnode, img); // move action to base class.
                    }
                }
            }
            catch
            {
            }
        }




        #endregion

        // Color the cell of the treelist if error message catched
        private void treeList_ImportView_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            // The column is found by field name. A node with non-empty text in "Error Message"
            // gets a grey background under its normal drawing.
            TreeListColumn errMsgColumn = ((DevExpress.XtraTreeList.TreeList)sender).Columns.ColumnByFieldName("Error Message");
            if (e.Node.GetDisplayText(errMsgColumn) != "")
            {
                Brush b = Brushes.Gainsboro;
                e.Graphics.FillRectangle(b, e.Bounds);
            }
            ((DevExpress.XtraTreeList.TreeList)sender).Painter.DefaultPaintHelper.DrawNodeCell(e);
            // Set after the default drawing so the tree does not paint the cell a second time over
            // the fill.
            e.Handled = true;

        }

        /// <summary>
        /// Returns to the welcome page, and Action keeps its last value.
        /// </summary>
        private void simpleButton_Menu_Click(object sender, EventArgs e)
        {
            wizardControl.SelectedPage = welcomeWizardPage;
        }

        /// <summary>
        /// Also runs when the form closes on load because ReadCommands returned false.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            FileOperator.OnFormClosing();
        }
        #region private function
        /// <summary>
        /// An invalid culture name in Utility.Culture makes CultureInfo throw, and the catch falls
        /// back to en-US.
        /// </summary>
        private void InitUICulture()
        {
            try
            {
                Infralution.Localization.CultureManager.ApplicationUICulture = new System.Globalization.CultureInfo(Utility.Culture);
            }
            catch
            {
                Infralution.Localization.CultureManager.ApplicationUICulture = new System.Globalization.CultureInfo("en-US"); ;
            }
        }
        /// <summary>
        /// Only nodes that are visible, such as those left after the search filter, are changed.
        /// Column 0 holds the checked flag, and a node is written only when it differs from the
        /// box. For example, checking the box sets every visible unchecked node to true.
        /// </summary>
        private void cB_SeletAll_CheckedChanged(object sender, EventArgs e)
        {
            foreach (TreeListNode item in treeList_Uninstall.Nodes)
            {
                if (item.Visible == true)
                {
                    if ((bool)item.GetValue(0) == !cB_SeletAll.Checked)
                    {
                        item.SetValue(0, cB_SeletAll.Checked);
                    }
                }
            }
        }
        /// <summary>
        /// These getters back the delegates assigned in the constructor, so the operator always
        /// reaches these specific controls.
        /// </summary>
        private DevExpress.XtraEditors.ProgressBarControl GetInstallingProgressBar()
        {
            return progressBarControl_Import;
        }
        private DevExpress.XtraEditors.ProgressBarControl GetInstallPredecessingProgressBar()
        {
            return progressBarControl_PreImport;
        }
        private DevExpress.XtraEditors.ProgressBarControl GetUninstallingProgressBar()
        {
            return progressBarControl_Uninstall;
        }
        private DevExpress.XtraTreeList.TreeList GetInstallReviewTree()
        {
            return treeList_ImportView;
        }
        private DevExpress.XtraEditors.Repository.RepositoryItem GetPictureColumnEdit()
        {
            return repositoryItemPictureEdit;
        }
        private DevExpress.XtraEditors.Repository.RepositoryItem GetPictureBtnColumnEdit()
        {
            return repositoryItemButtonEdit_LoadImage;
        }
        private DevExpress.XtraEditors.Repository.RepositoryItem GetDisablePictureBtnColumnEdit()
        {
            return repositoryItemButtonEdit_LoadImageDisable;
        }
        private DevExpress.XtraTreeList.TreeList GetUninstallReviewTree()
        {
            return treeList_Uninstall;
        }
        private DevExpress.XtraEditors.Repository.RepositoryItem GetUninstallCheckColumnEdit()
        {
            return repositoryItemCheckEdit_Uninstall;
        }
        private DevExpress.XtraTreeList.TreeList GetImgChangeTree()
        {
            return treeList_ChangeImg;
        }

        /// <summary>
        /// Returns the same button editor as GetPictureBtnColumnEdit, so clicks in either tree go
        /// to repositoryItemButtonEdit_LoadImage_ButtonClick.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItem GetLoadImgColumnEdit()
        {
            return repositoryItemButtonEdit_LoadImage;
        }
        /// <summary>
        /// Reading Handle creates the window handle if the form does not yet have one.
        /// </summary>
        private IntPtr GetHandle()
        {
            return Handle;
        }

        #endregion Private function

    }
}
