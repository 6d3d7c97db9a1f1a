namespace TORDAVAN.ZensaVik
{
    public partial class ControlUnit
    {
        /// <summary>
        /// Driver status codes of the control units. Done is the status 1 (ok) that the
        /// goniometer worker expects, Aborted the -1 of an aborted command; manual switch and the
        /// end switches of the axes share the IOAdapter.Status codes of the G1 unit.
        /// </summary>
        public enum ControlCodes
        {
            Aborted = -1,
            Done = 1,
            SwitchManual = 10,
            YActivated = 11,
            XActivated = 12,
            SwitchStop = 13,
            XPowerOff = 20,
            YPowerOff = 21,
            XYPowerOff = 22,
            XEndReached = 23,
            YEndReached = 24,
            XOutOfRange = 25,
            MultiplexErr = 26,
            UnknownError = 999
        }
    }
}
