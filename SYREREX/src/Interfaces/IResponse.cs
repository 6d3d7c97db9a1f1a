using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of Response (no members of its own).
    /// </summary>
    [ComVisible(true)]
    [Guid("CC360BCA-E4A3-46F7-9ABA-9762CDB69488")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IResponse
    {
    }
}
