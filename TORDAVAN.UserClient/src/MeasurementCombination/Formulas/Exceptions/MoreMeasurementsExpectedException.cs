/*
 * Measurement-count error for a formula given fewer measurements than it needs. It records the
 * minimum count expected next to the actual count.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class MoreMeasurementsExpectedException :
    NumberOfMeasurementsException
    {
        internal MoreMeasurementsExpectedException(
            string message, int numberOfMeasurements,
            int expectedMinNumberOfMeasurements)
            : base(message, numberOfMeasurements)
        {
            ExpectedMinNumberOfMeasurements = expectedMinNumberOfMeasurements;
        }

        public int ExpectedMinNumberOfMeasurements { get; private set; }
    }
}
