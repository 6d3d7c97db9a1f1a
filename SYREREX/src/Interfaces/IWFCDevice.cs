/*
 * COM dispatch interface through which clients set up a Forms.WFCDevice: its title, the Device it
 * uses, the timer settings, and the data interval, width and string it shows.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of Forms.WFCDevice.
    /// </summary>
    [ComVisible(true)]
    [Guid("ACB36811-A0FE-4769-9E72-B3A7CD1985A0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWFCDevice
    {
        int DataInterval { get; set; }
        string DataString { get; set; }
        int DataWidth { get; set; }
        SYREREX.Device Device { get; set; }
        bool TimerEnabled { get; set; }
        int TimerInterval { get; set; }
        string Title { get; set; }
    }
}
