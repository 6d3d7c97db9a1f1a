/*
 * Base for warnings that refer to a single Commands.Command, which is fixed at construction and
 * read-only afterwards.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public abstract class CommandSpecificWarning : Warning
    {
        public CommandSpecificWarning(Commands.Command command)
        {
            Command = command;
        }

        public Commands.Command Command { get; private set; }
    }
}
