/*
 * Dispatch interface of a device that is connected through a URI string and later disconnected.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of Device.
    /// </summary>
    [ComVisible(true)]
    [Guid("EA323127-EE5C-4C76-9A19-23FD0FB82D3C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDevice
    {
        void Connect(string uriString);
        void Disconnect();
    }
}
