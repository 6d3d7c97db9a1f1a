using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of L1009 (no members of its own).
    /// </summary>
    [ComVisible(true)]
    [Guid("1A78FC33-A7A1-4A38-AC8F-920E4436DEC9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IL1009
    {
    }
}
