using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM event (source) interface of MCUControl.
    /// </summary>
    [ComVisible(true)]
    [Guid("D23987D9-EDA9-4351-9312-8458A3ABEAD1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMCUControlEvents
    {
        [DispId(1)]
        void CommandReceived(string Command, string KeyChar);
    }
}
