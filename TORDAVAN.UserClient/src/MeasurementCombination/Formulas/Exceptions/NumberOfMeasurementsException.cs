/*
 * Base for errors about how many measurements a formula receives, storing the actual count. The
 * protected constructor means only subclasses can create it.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    public class NumberOfMeasurementsException :
    FormulaException
    {
        protected NumberOfMeasurementsException(
            string message, int numberOfMeasurements)
            : base(message)
        {
            NumberOfMeasurements = numberOfMeasurements;
        }

        public int NumberOfMeasurements { get; private set; }
    }
}
