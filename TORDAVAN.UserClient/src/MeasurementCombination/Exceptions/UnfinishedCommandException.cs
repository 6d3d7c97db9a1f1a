/*
 * Signals a command without a valid result; its message includes the command's name, so a null
 * command throws NullReferenceException while that message is built.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class UnfinishedCommandException : CombinationException
    {
        internal UnfinishedCommandException(Command unfinishedCommand)
            : base(string.Format("The command {0} is unfinished (measurement not done, no valid result)",
                                 unfinishedCommand.Name), null)
        {
            UnfinishedCommand = unfinishedCommand;
        }

        public Command UnfinishedCommand { get; private set; }
    }
}
