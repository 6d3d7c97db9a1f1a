using System;

namespace Tools.LucidInterop.LID
{
    /// <summary>The content of a LID document is inconsistent.</summary>
    public class InvalidLidException : Exception
    {
        public InvalidLidException(string message)
            : base(message)
        {
        }
    }
}
