using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of The members every automation object has (AOBase, AOControl).
    /// </summary>
    [ComVisible(true)]
    [Guid("CFD06240-B5A4-4A06-9456-E6122B44D2BA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAOBase
    {
        ErrCode LastError { get; }
        void ThrowException(string Message, ErrCode ErrNo);
        string[] Properties { get; }
        object GetProperty(string propertyName);
        void SetProperty(string propertyName, object propertyValue);
    }
}
