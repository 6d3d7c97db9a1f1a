/*
 * Command-specific warning that carries only its command and is distinguished by its type.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class UnsupportedCommandTypeWarning : CommandSpecificWarning
    {
        public UnsupportedCommandTypeWarning(Commands.Command command)
            : base(command)
        {
        }
    }
}
