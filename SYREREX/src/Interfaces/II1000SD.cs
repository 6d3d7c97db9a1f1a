/*
 * Dispatch interface exposing two read-only doubles, LastA and LastB, and no member that sets or
 * refreshes them.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of I1000SD.
    /// </summary>
    [ComVisible(true)]
    [Guid("FDFEDD3B-B7D2-449C-8B3F-4812B47307A9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface II1000SD
    {
        double LastA { get; }
        double LastB { get; }
    }
}
