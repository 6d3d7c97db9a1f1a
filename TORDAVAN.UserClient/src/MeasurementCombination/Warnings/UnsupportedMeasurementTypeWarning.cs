/*
 * Warning that refers to one Commands.Measurement rather than a command; the measurement is set
 * once in the constructor.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class UnsupportedMeasurementTypeWarning : Warning
    {
        public UnsupportedMeasurementTypeWarning(Commands.Measurement measurement)
        {
            Measurement = measurement;
        }

        public Commands.Measurement Measurement
        {
            get; private set;
        }
    }
}
