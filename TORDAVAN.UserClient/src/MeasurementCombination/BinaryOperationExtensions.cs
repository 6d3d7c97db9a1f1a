using System;

namespace TORDAVAN.UserClient.MeasurementCombination
{
    public static class BinaryOperationExtensions
    {
        /// <summary>
        /// The operation on single values that belongs to a binary operation, see
        /// <see cref="ValueOperations.Get"/>.
        /// </summary>
        public static Func<float, float, float> Get(this BinaryOperation operation)
            => ValueOperations.Get(operation);
    }
}
