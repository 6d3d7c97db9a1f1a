/*
 * Input validation error holding the flicker modulation ID and the frequency that were found not
 * to fit together, alongside the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class IncompatibleFlickerModulationAndFrequencyException : InputValidationException
    {
        public ObjectID Modulation { get; }
        public float Frequency { get; }

        public IncompatibleFlickerModulationAndFrequencyException(Command command, ObjectID modulation, float frequency) : base(command)
        {
            Modulation = modulation;
            Frequency = frequency;
        }
    }
}
