/*
 * Event arguments carrying the Reading given at construction.
 */
using System;

namespace ZALDEDEX.IO {
    public class ReadingEventArgs : EventArgs {
        public readonly Reading Reading;
        public ReadingEventArgs(Reading reading) => this.Reading = reading;
    }
}
