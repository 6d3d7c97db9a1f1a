/*
 * Progress message that is always temporal and carries a fraction done.
 */
namespace ELVIFEN.MVVM.Messaging
{
    /// <summary>
    /// A progress message with a fraction done in [0, 1].
    /// </summary>
    public class TemporalPercentageMessage : TemporalMessage
    {
        public TemporalPercentageMessage(string message, double percentage) : base(message, true)
        {
            Percentage = percentage;
        }

        /// <summary>
        /// Example: 3 of 4 gives 0.75; a total of 0 counts as complete (1.0) instead of dividing by
        /// zero.
        /// </summary>
        public TemporalPercentageMessage(string message, int current, int total) : this(message, total == 0 ? 1.0 : (double)current / total)
        {
        }

        public double Percentage { get; private set; }
    }
}
