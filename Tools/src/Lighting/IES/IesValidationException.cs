using System;

namespace Tools.Lighting.IES
{
    /// <summary>An IES document cannot be written because its content is inconsistent.</summary>
    public class IesValidationException : Exception
    {
        public IesValidationException(string message)
            : base(message)
        {
        }
    }
}
