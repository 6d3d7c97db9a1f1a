using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Interface for commands handled by WaitCommandDialog
    /// </summary>
    public interface IWaitCommand
    {
        /// <summary>
        /// Each setting comes twice: as an IValueProperty wrapper and as a plain settable value of
        /// the same type.
        /// </summary>
        IValueProperty<TimeSpan> _prop_WaitTime { get; set; }
        TimeSpan WaitTime { get; set; }
        IValueProperty<bool> _prop_StopWaiting { get; set; }
        bool StopWaiting { get; set; }
        IValueProperty<String> _prop_Message { get; set; }
        String Message { get; set; }
    }
}
