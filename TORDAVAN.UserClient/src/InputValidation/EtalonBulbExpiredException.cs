/*
 * Input validation error that pairs the command with the EtalonBulb object found to be expired, so
 * a handler can report which bulb.
 */
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;

namespace TORDAVAN.UserClient.InputValidation
{
    public class EtalonBulbExpiredException : InputValidationException
    {
        public EtalonBulb EtalonBulb { get; }

        public EtalonBulbExpiredException(Command command, EtalonBulb etalonBulb) : base(command)
        {
            EtalonBulb = etalonBulb;
        }
    }
}
