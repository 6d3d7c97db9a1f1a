/*
 * Input validation error holding the bulb ID, the voltage and the bulb's maximum voltage, so a
 * message can show both values next to the command.
 */
using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
    public class MaxBulbVoltageExceededException : InputValidationException
    {
        public ObjectID Bulb { get; }

        public float Voltage { get; }

        public float MaxVoltage { get; }

        public MaxBulbVoltageExceededException(Command command, ObjectID bulb, float voltage, float maxVoltage) : base(command)
        {
            Bulb = bulb;
            Voltage = voltage;
            MaxVoltage = maxVoltage;
        }
    }
}
