/*
 * Dispatch interface of a control holding a readable and settable Device, with the same Connect
 * and Disconnect signatures as IDevice.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of DeviceControl.
    /// </summary>
    [ComVisible(true)]
    [Guid("2FB782C7-4CE9-4117-BB59-D7E34690372D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDeviceControl
    {
        Device Device { get; set; }
        void Connect(string uriString);
        void Disconnect();
    }
}
