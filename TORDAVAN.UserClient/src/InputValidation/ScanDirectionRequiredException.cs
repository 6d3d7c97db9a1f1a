/*
 * Input validation error for a missing scan direction; its constructor accepts only Scan commands.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class ScanDirectionRequiredException : InputValidationException
    {
        public ScanDirectionRequiredException(Scan command) : base(command)
        {
        }
    }
}
