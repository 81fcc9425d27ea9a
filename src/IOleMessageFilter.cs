/*
 * Declares the COM message-filter interface that Program implements and registers so that COM
 * calls the IDE rejects can be retried.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace VSToolBox
{
  [ComImport()]
  [Guid("00000016-0000-0000-C000-000000000046")]
  [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
  interface IOleMessageFilter
  {
    /// <summary>
    /// PreserveSig passes each int result back unchanged instead of turning it into an exception.
    /// </summary>
    [PreserveSig]
    int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount,
                           IntPtr lpInterfaceInfo);

    [PreserveSig]
    int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

    [PreserveSig]
    int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
  }
}
