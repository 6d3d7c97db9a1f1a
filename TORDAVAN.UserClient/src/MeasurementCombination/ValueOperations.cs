/*
 * Supplies the binary float operations used when combining values, chosen by BinaryOperation
 * through Get.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination
{
    public static class ValueOperations
    {
        public static float Add(float left, float right)
        {
            return left + right;
        }

        public static float Subtract(float left, float right)
        {
            return left - right;
        }

        /// <summary>
        /// Protected division with division by zero.
        /// </summary>
        public static float Divide(float left, float right)
        {
            // Any NaN or infinite quotient becomes 0. For example, 1/0 gives infinity and 0/0
            // gives NaN, so both return 0, and so does a finite division that overflows, such as
            // 3e38 / 1e-5.
            float result = left / right;
            if (float.IsNaN(result) || float.IsInfinity(result))
            {
                return 0.0f;
            }
            return result;
        }

        public static Func<float, float, float> Get(BinaryOperation operation)
        {
            switch (operation)
            {
                case BinaryOperation.Addition: return Add;
                case BinaryOperation.Subtraction: return Subtract;
                case BinaryOperation.Division: return Divide;
            }

            // BinaryOperation values without a case end here.
            throw new ArgumentOutOfRangeException("operation");
        }
    }
}
