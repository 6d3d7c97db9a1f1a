/*
 * Command-specific warning whose type is its only difference from the other command warnings.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class MaximumCommandWarning : CommandSpecificWarning
    {
        public MaximumCommandWarning(Commands.Command command)
            : base(command)
        {
        }
    }
}
