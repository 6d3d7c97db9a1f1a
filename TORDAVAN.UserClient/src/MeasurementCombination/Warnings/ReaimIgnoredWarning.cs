/*
 * Command-specific warning that adds nothing beyond the command it refers to.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class ReaimIgnoredWarning : CommandSpecificWarning
    {
        public ReaimIgnoredWarning(Commands.Command command)
            : base(command)
        {
        }
    }
}
