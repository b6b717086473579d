namespace EIPBuilder
{
  /// <summary>
  /// NWForm as an observer of the main form: it writes the open master and slave tabs back
  /// before the project is saved and has nothing to add to the other notifications.
  /// </summary>
  public partial class NWForm
  {
    public void BeforeLaunchUpDownForm(bool isupload)
    {
    }

    public void BeforeMonitor(out bool cancel)
    {
      cancel = false;
    }

    public void Monitor()
    {
    }

    public void UnMonitor()
    {
    }

    public void SaveToFile()
    {
      if (EcatMasterForm != null)
      {
        EcatMasterForm.Save();
      }
      if (EcatSlaveForm != null)
      {
        EcatSlaveForm.Save();
      }
    }

    public void MainFormClosing(out bool cancel)
    {
      cancel = false;
    }

    public void MainFormClosed()
    {
    }

    public bool Check()
    {
      return true;
    }

    public void Delete()
    {
    }

    public void Copy()
    {
    }

    public void Paste()
    {
    }

    public void Cut()
    {
    }
  }
}
