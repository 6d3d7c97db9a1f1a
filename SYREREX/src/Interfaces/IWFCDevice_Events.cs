using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM event (source) interface of Forms.WFCDevice.
    /// </summary>
    [ComVisible(true)]
    [Guid("6115E70C-E2B1-4808-8917-E72CFA686083")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWFCDevice_Events
    {
        [DispId(1)]
        void DataAvailable(Reading reading);
    }
}
