namespace EIPBuilder.EIP
{
    public interface IMainForm_Observer
    {
        //Process of Upload/MIG/Download/Delete/Record log
        void BeforeLaunchUpDownForm(bool isupload);

        //Process of Monitoring
        void BeforeMonitor(out bool cancel);
        /// <summary>
        /// Monitor is expected to run only after BeforeMonitor left cancel false.
        /// </summary>
        void Monitor();
        void UnMonitor();

        // Process of Save to File
        void SaveToFile();

        //Process of Main Form Closing
        void MainFormClosing(out bool cancel);
        /// <summary>
        /// Follows MainFormClosing only when no observer set cancel to true.
        /// </summary>
        void MainFormClosed();

        //Process of Check
        bool Check();

        // Process of Delete
        void Delete();

        //Copy/Paste/Cut
        void Copy();
        void Paste();
        void Cut();
        
    }
}
