/*
 * Computes the min/max result intervals of combined commands with interval arithmetic on
 * FloatInterval, and Get maps a BinaryOperation to Add, Subtract or Divide. Each operation first
 * requires both operands to be bounded, and each returns an interval with inclusive bounds.
 */
using System;
using Tools.Math;

namespace TORDAVAN.UserClient.MeasurementCombination
{
    /// <summary>
    /// Interval arithmetic on result intervals [min, max]: the result holds every value the
    /// operation can give for values from both operands. Used for the min/max results of
    /// combined commands.
    /// </summary>
    public static class ResultIntervalOperations
    {
        public static FloatInterval Add(FloatInterval left, FloatInterval right)
        {
            ThrowIfNotBounded(left, right);
            // Bounds add pairwise, e.g. [1, 2] + [3, 5] gives [4, 7].
            return FloatInterval.FromBounds(left.LeftBound.Value + right.LeftBound.Value,
                left.RightBound.Value + right.RightBound.Value, boundsAreInclusive: true);
        }

        public static FloatInterval Subtract(FloatInterval left, FloatInterval right)
        {
            ThrowIfNotBounded(left, right);
            // The smallest difference takes the largest subtrahend, e.g. [1, 2] - [3, 5] gives [1
            // - 5, 2 - 3] = [-4, -1].
            return FloatInterval.FromBounds(left.LeftBound.Value - right.RightBound.Value,
                left.RightBound.Value - right.LeftBound.Value, boundsAreInclusive: true);
        }

        /// <summary>
        /// Throws <see cref="DivideByZeroException"/> when the divisor interval contains zero.
        /// </summary>
        public static FloatInterval Divide(FloatInterval left, FloatInterval right)
        {
            ThrowIfNotBounded(left, right);
            float divisorMin = right.LeftBound.Value;
            float divisorMax = right.RightBound.Value;
            // Zero as an endpoint counts too, so a divisor of [0, 2] is rejected.
            if (divisorMin <= 0 && divisorMax >= 0)
                throw new DivideByZeroException("The divisor interval contains zero.");

            // With zero excluded, the divisor has a single sign, so the extremes lie among the
            // four endpoint quotients. For example, [1, 2] / [-4, -2] gives -0.25, -0.5, -0.5 and
            // -1, so the result is [-1, -0.25].
            float a = left.LeftBound.Value / divisorMin;
            float b = left.LeftBound.Value / divisorMax;
            float c = left.RightBound.Value / divisorMin;
            float d = left.RightBound.Value / divisorMax;
            float min = System.Math.Min(System.Math.Min(a, b), System.Math.Min(c, d));
            float max = System.Math.Max(System.Math.Max(a, b), System.Math.Max(c, d));
            return FloatInterval.FromBounds(min, max, boundsAreInclusive: true);
        }

        public static Func<FloatInterval, FloatInterval, FloatInterval> Get(BinaryOperation operation)
        {
            switch (operation)
            {
                case BinaryOperation.Addition: return Add;
                case BinaryOperation.Subtraction: return Subtract;
                case BinaryOperation.Division: return Divide;
            }
            // Reached for any operation other than the three above.
            throw new ArgumentOutOfRangeException("operation");
        }

        private static void ThrowIfNotBounded(FloatInterval left, FloatInterval right)
        {
            // This check is needed because the operations read LeftBound.Value and
            // RightBound.Value.
            if (!left.IsBounded || !right.IsBounded)
                throw new ArgumentException("Result intervals must be bounded");
        }
    }
}
