using System;

namespace Tools.Math.Ranges
{
    /// <summary>Thrown when a combination of ranges leaves no value.</summary>
    public class EmptyRangeException : Exception
    {
        public EmptyRangeException(string message)
            : base(message)
        {
        }
    }
}
