using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of Reading (no members of its own: the values of the wrapped response are read with GetProperty).
    /// </summary>
    [ComVisible(true)]
    [Guid("DCA4AC8B-0F6B-4E9B-BDDB-F8284AFE25F8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IReading
    {
    }
}
