/*
 * Command-specific warning that adds no data beyond its command; only its type tells it apart.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class ExcludedByTypeFilterWarning : CommandSpecificWarning
    {
        public ExcludedByTypeFilterWarning(Commands.Command command)
            :base(command)
        {
        }
    }
}
