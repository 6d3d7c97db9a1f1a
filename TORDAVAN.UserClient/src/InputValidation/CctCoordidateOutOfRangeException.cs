/*
 * An input-validation exception for a command that records which moving-table position and axis a
 * value belongs to, together with the value and the minimum and maximum it was checked against.
 */
namespace TORDAVAN.UserClient.InputValidation
{
    using TORDAVAN.UserClient.Commands;
    using TORDAVAN.UserClient.Data;

    public class CctCoordidateOutOfRangeException
        : InputValidationException
    {
        /// <summary>
        /// The constructor stores all five values as given and makes no comparison of its own.
        /// </summary>
        public CctCoordidateOutOfRangeException(
            Command command,
            MovingTable position,
            AxisXYZ axis,
            float value,
            float minimum,
            float maximum) : base(command)
        {
            Position = position;
            Axis = axis;
            Value = value;
            Minimum = minimum;
            Maximum = maximum;
        }

        public MovingTable Position { get; }

        public AxisXYZ Axis { get; }

        public float Value { get; }

        public float Minimum { get; }

        public float Maximum { get; }
    }
}
