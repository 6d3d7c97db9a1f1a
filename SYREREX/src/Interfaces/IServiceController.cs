/*
 * Read-only dispatch interface of a service: its names, status, executable path, and its version
 * as an array of ints.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of ServiceController.
    /// </summary>
    [ComVisible(true)]
    [Guid("C7F07F02-09CB-47BF-AA4E-625BA28DF3F6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IServiceController
    {
        string ServiceName { get; }
        string DisplayName { get; }
        /// <summary>
        /// COM clients receive this enum as its integer value.
        /// </summary>
        System.ServiceProcess.ServiceControllerStatus Status { get; }
        String ExecutablePath { get; }
        Int32[] Version { get; }
    }
}
