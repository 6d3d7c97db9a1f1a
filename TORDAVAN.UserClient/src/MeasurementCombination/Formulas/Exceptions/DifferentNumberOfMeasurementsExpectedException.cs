/*
 * Measurement-count error that also records the exact count the formula expected, next to the
 * actual count kept by NumberOfMeasurementsException.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class DifferentNumberOfMeasurementsExpectedException :
        NumberOfMeasurementsException
    {
        internal DifferentNumberOfMeasurementsExpectedException(
            string message, int numberOfMeasurements,
            int expectedNumberOfMeasurements)
            : base(message, numberOfMeasurements)
        {
            ExpectedNumberOfMeasurements = expectedNumberOfMeasurements;
        }

        /// <summary>
        /// Set only by the constructor; compare it with NumberOfMeasurements to see how far off the
        /// input was.
        /// </summary>
        public int ExpectedNumberOfMeasurements { get; private set; }
    }
}
