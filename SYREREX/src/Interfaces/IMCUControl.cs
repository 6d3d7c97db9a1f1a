/*
 * Dispatch interface with one call that sends a string; its event interface IMCUControlEvents
 * reports CommandReceived under DispId 1.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of MCUControl.
    /// </summary>
    [ComVisible(true)]
    [Guid("183E0FB7-E2D1-4F5A-8566-24B750DB8A0A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMCUControl
    {
        void SendTeleControlStr(string Data);
    }
}
