/*
 * Dispatch interface of an adapter that is opened, checked with IsOpen and closed again; its Guid
 * identifies it to COM clients.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of Adapter.
    /// </summary>
    [ComVisible(true)]
    [Guid("DE44D338-A47A-4CA3-809A-7BFE1FFBC437")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAdapter
    {
        bool IsOpen { get; }
        void Open();
        void Close();
    }
}
