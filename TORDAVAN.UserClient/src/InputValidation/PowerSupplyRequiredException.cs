/*
 * Input validation error for a missing power supply; it carries only the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class PowerSupplyRequiredException : InputValidationException
    {
        public PowerSupplyRequiredException(Command command) : base(command)
        {
        }
    }
}
