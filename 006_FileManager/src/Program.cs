using System;
using System.Windows.Forms;

namespace FileManager
{
    static class Program
    {
        /// <summary>
        /// Starts the wizard. The builder passes one argument, "&lt;LCID&gt;,&lt;key&gt;,'&lt;folder&gt;',"; without it
        /// there is no operator to run, so nothing starts.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (!Utility.ReadCommands())
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
