/*
 * Late-bound COM dispatch interface of ThorLabsFW that exposes three readable and writable
 * integers: the baud rate, the stepper count and the stepper position.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of ThorLabsFW.
    /// </summary>
    [ComVisible(true)]
    [Guid("36B085E7-F9C2-4143-84C8-AD0AB5C230F8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IThorLabsFW
    {
        int BaudRate { get; set; }
        int StepperCount { get; set; }
        int StepperPosition { get; set; }
    }
}
