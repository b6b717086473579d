using EIPBuilder.Utility;

namespace ECATBuilder
{
    /// <summary>
    /// The part of EcatUtility that works on the main form.
    /// </summary>
    public static partial class EcatUtility
    {
        /// <summary>
        /// Rebuilds the project tree and shows the changed module in the tree and the bottom tabs.
        /// </summary>
        public static void RefreshUiAfterModifyNode(EIPBuilder.EIP.MainForm mainForm, int nodeId, bool isRight, int moduleId, string deviceName)
        {
            if (mainForm == null)
            {
                return;
            }
            ProjectInfo.IsOperated = true;
            if (mainForm.GetProjTreeForm() != null)
            {
                mainForm.GetProjTreeForm().InitForm();
                mainForm.GetProjTreeForm().ClickedSelectedNode(nodeId, moduleId);
            }
            if (mainForm.GetNWForm() != null)
            {
                mainForm.GetNWForm().GetNetworkDiagram().Repaint_View();
                mainForm.GetNWForm().ShowBottomTab_Ecat(nodeId, isRight, moduleId);
            }
            if (mainForm.GetCurrentTabCoupler() != null)
            {
                mainForm.GetCurrentTabCoupler().ShowBottomTab_Ecat(nodeId, isRight, moduleId);
            }
        }
    }
}
