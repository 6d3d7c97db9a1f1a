using System;

namespace Tools.Lighting.IES
{
    /// <summary>Reading or writing the stream of an IES document failed.</summary>
    public class IesIoException : Exception
    {
        public IesIoException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
