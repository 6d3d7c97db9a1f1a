using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of StringTransformer (no members of its own).
    /// </summary>
    [ComVisible(true)]
    [Guid("7CB80B21-429A-4C82-B4F2-289B2B8C09E4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IStringTransformer
    {
    }
}
