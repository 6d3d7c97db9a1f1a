/*
 * Dispatch interface exposing a single read-only string, Name, of the CultureInfo class in the
 * SYREREX namespace.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of CultureInfo.
    /// </summary>
    [ComVisible(true)]
    [Guid("6430A0C0-D458-4706-98E3-E97AC0AB76E3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICultureInfo
    {
        string Name { get; }
    }
}
