using System;

namespace Tools.LucidInterop.LID
{
    /// <summary>A LID document could not be written.</summary>
    public class LidSaveException : Exception
    {
        public LidSaveException(string message)
            : base(message)
        {
        }
    }
}
