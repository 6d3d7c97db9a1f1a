/*
 * Input validation error that holds the axis, the rejected coordinate value, and the minimum and
 * maximum it was compared with, alongside the command.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.InputValidation
{
    public class GoniometerCoordidateOutOfRangeException : InputValidationException
    {
        public GoniometerCoordidateOutOfRangeException(Command command, AxisHV axis, float value, float minimum, float maximum) : base(command)
        {
            Axis = axis;
            Value = value;
            Minimum = minimum;
            Maximum = maximum;
        }

        public AxisHV Axis { get; }

        public float Value { get; }

        public float Minimum { get; }

        public float Maximum { get; }
    }
}
