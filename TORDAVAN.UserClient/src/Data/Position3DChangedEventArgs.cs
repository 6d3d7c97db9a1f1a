/*
 * Event data type that adds nothing beyond EventArgs itself.
 */
using System;
using Tools.Math;

namespace TORDAVAN.UserClient.Data
{
    public class Position3DChangedEventArgs : EventArgs
    {
        public Position3DChangedEventArgs() : base()
        {
        }
    }
}
