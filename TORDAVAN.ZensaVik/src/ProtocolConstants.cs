namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Codes of the photometer heads' protocol: the measurement status a head's result carries
    /// (Ok is the driver status 1) and the handshake bytes of the text protocols.
    /// </summary>
    public static class ProtocolConstants
    {
        public enum Status
        {
            PHT_MEASUREMENT_OK = 1,
            PHT_SENSORERROR = 2,
            PHT_OVERLOAD = 3,
            PHT_SENSOR_BUSY = 4
        }

        public enum Command : byte
        {
            COM_Ack = 0x06,
            COM_Nack = 0x15
        }
    }
}
