/*
 * Input validation error holding the ratio base ID that was rejected, alongside the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class RatioBaseNotSupportedException : InputValidationException
    {
        public RatioBaseNotSupportedException(Command command, ObjectID ratioBase) : base(command)
        {
            RatioBase = ratioBase;
        }

        public ObjectID RatioBase { get; }
    }
}
