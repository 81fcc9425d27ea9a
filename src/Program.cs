/*
 * Installs or uninstalls a control on a Visual Studio toolbox tab for each requested version that
 * is registered on the machine. Main parses five arguments into fields and registers this object
 * as the thread's COM message filter. It then runs DoAction and revokes the filter. DoAction pairs
 * each version flag with a DTE ProgID check and passes a disposable installer to DoInstall.
 * DoInstall initializes the installer and then branches on the action.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using EnvDTE;
using EnvDTE80;
using Process = System.Diagnostics.Process;

namespace VSToolBox
{
  /// <summary>
  /// Each member has its own bit, so versions combine, e.g. VS71|VS80 = 2|4 = 6.
  /// </summary>
  [Flags]
  enum VSVersion
  {
    None = 0,
    VS70 = 1 << 0,
    VS71 = 1 << 1,
    VS80 = 1 << 2,
    VS90 = 1 << 3,
    VS10 = 1 << 4,
    VS15 = 1 << 5,
    VS17 = 1 << 6,
    VS19 = 1 << 7
  }

  class Program : IOleMessageFilter
  {
    [DllImport("ole32.dll")]
    private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter,
                                                      out IOleMessageFilter oldFilter);

    /// <summary>
    /// A COM message filter can only be registered on a single-threaded apartment thread.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
      // With no arguments, built-in defaults are used, and they target only VS19.
      if (args.Length == 0)
      {
        args = new string[]
               {
                 "install", @"c:\Barcode.dll", "Barcode", "BarcodeControl",
                 "vs19"
               };
      }
      var p = new Program();
      // Bad input returns -1 before any filter is registered. Main returns 0 even if DoAction
      // throws, because the exception is only printed.
      if (p.ReadInput(args) == false) return -1;
      p.Register();
      try
      {
        p.DoAction();
      }
      catch(Exception exc)
      {
        Console.WriteLine(exc.ToString());
      }
      // The filter has to stay registered until every installer's COM calls are finished.
      Revoke();
      // Collecting and waiting on finalizers lets released COM wrappers finalize before the
      // process exits.
      GC.Collect();
      GC.WaitForPendingFinalizers();
      return 0;
    }

    private string _action;
    private string _controlPath;
    private string _tabName;
    private string _controlName;
    private VSVersion _version;

    /// <summary>
    /// Read the input parameters and validate
    /// </summary>
    /// <param name="args"> Command line arguments </param>
    /// <returns> True on valid input, otherwise false </returns>
    private bool ReadInput(string[] args)
    {
      if (args.Length != 5)
      {
        WriteUsage();
        return false;
      }

      try
      {
        _action = args[0];
        _controlPath = args[1];
        _tabName = args[2];
        _controlName = args[3];
        // Names are parsed case-insensitively and OR-ed together, e.g. "vs71|vs80" gives 6. An
        // unknown name makes Enum.Parse throw, and the method returns false without printing
        // usage.
        var versions = args[4].Split('|');
        for (var i = 0; i < versions.Length; i++)
          _version |=
              (VSVersion)Enum.Parse(typeof(VSVersion), versions[i], true);
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Prints how to use the tool if the number of arguments is wrong
    /// </summary>
    private static void WriteUsage()
    {
      Console.WriteLine();
      Console.WriteLine(
          "VSToolBox.exe action pathToDll tabName controlName vsVersion");
      Console.WriteLine();
      Console.WriteLine("\taction: install|uninstall");
      Console.WriteLine("\ttabName: existing or new tab name");
      Console.WriteLine(
          "\tvsVersion: vs70|vs71|vs80|vs90|vs10; e.g: vs71|vs80");
    }

    /// <summary>
    /// Any action other than exactly "install" (case-sensitive) uninstalls. Only the exception
    /// message is printed, so a failure in one version doesn't stop the next.
    /// </summary>
    private void DoInstall(ToolboxInstaller_2002 t)
    {
      try
      {
        t.Initialize();

        if (_action == "install")
          t.InstallControl();
        else
          t.UninstallControl();
      }
      catch (Exception exc)
      {
        Console.WriteLine(exc.Message);
      }
    }

    private void DoAction()
    {
      // The blocks are independent and run in this order, and each installer is disposed before
      // the next starts. VS15, VS17 and VS19 check DTE ProgIDs 14.0, 15.0 and 16.0.
      if ((_version & VSVersion.VS70) != 0 &&
          Type.GetTypeFromProgID("VisualStudio.DTE.7") != null)
        using (var t = new ToolboxInstaller_2002(_controlPath, _tabName, _controlName))
          DoInstall(t);
      if ((_version & VSVersion.VS71) != 0 &&
          Type.GetTypeFromProgID("VisualStudio.DTE.7.1") != null)
        using (var t = new ToolboxInstaller_2003(_controlPath, _tabName, _controlName))
          DoInstall(t);
      if ((_version & VSVersion.VS80) != 0 &&
          Type.GetTypeFromProgID("VisualStudio.DTE.8.0") != null)
        using (var t = new ToolboxInstaller_2005(_controlPath, _tabName, _controlName))
          DoInstall(t);
      if ((_version & VSVersion.VS90) != 0 &&
          Type.GetTypeFromProgID("VisualStudio.DTE.9.0") != null)
        using (var t = new ToolboxInstaller_2008(_controlPath, _tabName, _controlName))
          DoInstall(t);
      if ((_version & VSVersion.VS10) != 0 &&
          Type.GetTypeFromProgID("VisualStudio.DTE.10.0") != null)
        using (var t = new ToolboxInstaller_2010(_controlPath, _tabName, _controlName))
          DoInstall(t);
      if ((_version & VSVersion.VS15) != 0 &&
          Type.GetTypeFromProgID("VisualStudio.DTE.14.0") != null)
        using (var t = new ToolboxInstaller_2015(_controlPath, _tabName, _controlName))
          DoInstall(t);
      if ((_version & VSVersion.VS17) != 0 &&
          Type.GetTypeFromProgID("VisualStudio.DTE.15.0") != null)
        using (var t = new ToolboxInstaller_2017(_controlPath, _tabName, _controlName))
          DoInstall(t);
      if ((_version & VSVersion.VS19) != 0 &&
          Type.GetTypeFromProgID("VisualStudio.DTE.16.0") != null)
        using (var t = new ToolboxInstaller_2019(_controlPath, _tabName, _controlName))
          DoInstall(t);
    }

    #region Implement IOleMessageFilter to avoid RCW problems

    private void Register()
    {
      IOleMessageFilter oldFilter;
      // From here on, COM consults this instance's methods for calls made on the current thread.
      CoRegisterMessageFilter(this, out oldFilter);
    }

    private static void Revoke()
    {
      IOleMessageFilter oldFilter;
      // Passing null removes the current filter.
      CoRegisterMessageFilter(null, out oldFilter);
    }

    /// <summary>
    /// Called when a remote method is called.
    /// </summary>
    public int HandleInComingCall(
        int dwCallType, IntPtr hTaskCaller,
        int dwTickCount, IntPtr lpInterfaceInfo)
    {
      // SERVERCALL_ISHANDLED
      return 0;
    }

    /// <summary>
    /// Called when a call is rejected
    /// </summary>
    public int RetryRejectedCall(
        IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
    {
      // SERVERCALL_RETRYLATER
      if (dwRejectType == 2)
      {
        // 200 asks COM to retry the rejected call after 200 milliseconds.
        return 200;
      }

      // -1 cancels the call for every other rejection type, so the caller gets an error.
      return -1;
    }

    public int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
    {
      // PENDINGMSG_WAITDEFPROCESS
      return 2;
    }

    #endregion
  }
}
