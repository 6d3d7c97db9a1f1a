namespace ELVIFEN.MVVM.Messaging
{
    /// <summary>
    /// A status text sent through the MvvmLight messenger; temporal messages are shown for a
    /// short time only.
    /// </summary>
    public class TemporalMessage
    {
        public TemporalMessage(string message) : this(message, true) { }

        public TemporalMessage(string message, bool temporal)
        {
            Message = message;
            Temporal = temporal;
        }

        public string Message { get; private set; }

        public bool Temporal { get; private set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
