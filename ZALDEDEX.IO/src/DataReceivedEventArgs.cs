/*
 * Event arguments that signal received data without carrying any.
 */
using System;

namespace ZALDEDEX.IO {
    public class DataReceivedEventArgs : EventArgs {
        public DataReceivedEventArgs() { }
    }
}
