/*
 * Gives MainForm a static constructor and a private delegate shaped like the Win32
 * window-enumeration callback.
 */
using System;
using System.Dynamic;
using System.Windows.Forms;

namespace EIPBuilder.EIP
{
    public partial class MainForm : DevExpress.XtraEditors.XtraForm, IMainForm_Subject
    {
        static MainForm()
        {
        }


        /// <summary>
        /// It receives a window handle and caller data, and returns false to stop enumeration.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
    }
}
