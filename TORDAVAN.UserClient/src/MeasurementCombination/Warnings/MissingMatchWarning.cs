/*
 * Describes a command that found no partner, together with the measurement it belongs to and the
 * measurement that was searched. Its constructor is internal, so only this assembly creates it, as
 * Matcher does after matching.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class MissingMatchWarning : Warning
    {
        internal MissingMatchWarning(CombinedData.MeasureCommand command, CombinedData.CombinerResult measurementOfCommand, CombinedData.CombinerResult otherMeasurement)
        {
            Command = command;
            MeasurementOfCommand = measurementOfCommand;
            OtherMeasurement = otherMeasurement;
        }

        public CombinedData.MeasureCommand Command { get; private set; }

        /// <summary>
        /// The measurement the command is part of.
        /// </summary>
        public CombinedData.CombinerResult MeasurementOfCommand { get; private set; }

        public CombinedData.CombinerResult OtherMeasurement { get; private set; }
    }
}
