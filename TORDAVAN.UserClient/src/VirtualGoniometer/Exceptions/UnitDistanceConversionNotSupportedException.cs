using System;

namespace TORDAVAN.UserClient.VirtualGoniometer.Exceptions
{
    /// <summary>
    /// Thrown when a value cannot be converted from one unit and distance to another.
    /// </summary>
    public class UnitDistanceConversionNotSupportedException : Exception
    {
        public UnitDistanceConversionNotSupportedException(string message) : base(message)
        {
        }
    }
}
