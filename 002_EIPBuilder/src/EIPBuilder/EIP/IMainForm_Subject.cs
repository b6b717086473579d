/*
 * Subject side of the main-form observer pattern: IMainForm_Observer instances register, and each
 * main-form step is broadcast to them. The out cancel parameters let observers report back whether
 * that step should stop.
 */
namespace EIPBuilder.EIP
{
    interface IMainForm_Subject
    {
        void RegisterObserver( IMainForm_Observer o );
        void RemoveObserver( IMainForm_Observer o );

        // Process of Upload/MIG/Download/Delete/Record log
        void NotifyObservers_BeforeLaunchUpDownForm(bool isupload);

        void NotifyObservers_BeforeMonitor(out bool cancel);
        void NotifyObservers_Monitor();
        void NotifyObservers_UnMonitor();

        void NotifyObservers_SaveToFile();

        void NotifyObservers_MainFormClosing( out bool cancel );
        void NotifyObservers_MainFormClosed();
        /// <summary>
        /// Unlike the observer's Check, this returns no result.
        /// </summary>
        void NotifyObservers_Check();
        void NotifyObservers_Delete();
        void NotifyObservers_Copy();
        void NotifyObservers_Paste();
        void NotifyObservers_Cut();
  
    }
}
