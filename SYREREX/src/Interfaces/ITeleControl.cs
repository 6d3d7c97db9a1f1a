using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of TeleControl (no members of its own).
    /// </summary>
    [ComVisible(true)]
    [Guid("0EAA982F-3487-4648-81DB-00B05D312674")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITeleControl
    {
    }
}
