/*
 * Input validation error that carries the voltage value requiring voltage control, alongside the
 * command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class VoltageControlRequiredException : InputValidationException
    {
        public float Voltage { get; }

        public VoltageControlRequiredException(Command command, float voltage) : base(command)
        {
            Voltage = voltage;
        }
    }
}
