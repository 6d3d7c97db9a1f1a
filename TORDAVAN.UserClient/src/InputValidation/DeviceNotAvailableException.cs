/*
 * Input validation error that records the command together with the logical device and the
 * laboratory it was checked against.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class DeviceNotAvailableException : InputValidationException
    {
        public ObjectID LogicalDevice { get; }

        public ObjectID Laboratory { get; }

        public DeviceNotAvailableException(Command command, ObjectID logicalDevice, ObjectID laboratory) : base(command)
        {
            LogicalDevice = logicalDevice;
            Laboratory = laboratory;
        }
    }
}
