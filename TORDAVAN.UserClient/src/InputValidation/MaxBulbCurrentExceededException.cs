/*
 * Input validation error holding the bulb ID, the current and the bulb's maximum current, so a
 * message can show both values next to the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class MaxBulbCurrentExceededException : InputValidationException
    {
        public ObjectID Bulb { get; }

        public float Current { get; }

        public float MaxCurrent { get; }

        public MaxBulbCurrentExceededException(Command command, ObjectID bulb, float current, float maxCurrent) : base(command)
        {
            Bulb = bulb;
            Current = current;
            MaxCurrent = maxCurrent;
        }
    }
}
