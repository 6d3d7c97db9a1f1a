/*
 * Warning that carries a single combined-data Point, which is set once in the constructor.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class IncompatiblePointPositionsWarning : Warning
    {
        public CombinedData.Point Point { get; }

        public IncompatiblePointPositionsWarning(CombinedData.Point point)
        {
            Point = point;
        }
    }
}
