/*
 * Warning that holds one measure command, exposed as IncompleteTargetCommand and fixed at
 * construction.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class MissingRegulationSourceCommandWarning : Warning
    {
        public TORDAVAN.UserClient.MeasurementCombination.CombinedData.MeasureCommand IncompleteTargetCommand { get; private set; }

        public MissingRegulationSourceCommandWarning(TORDAVAN.UserClient.MeasurementCombination.CombinedData.MeasureCommand incompleteTargetCommand)
        {
            IncompleteTargetCommand = incompleteTargetCommand;
        }
    }
}
