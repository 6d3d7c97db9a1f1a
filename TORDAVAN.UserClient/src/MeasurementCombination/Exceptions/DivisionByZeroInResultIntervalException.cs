/*
 * Reports a division by zero hit while two result intervals are combined. It keeps the two
 * MeasureCommand operands and hands a fixed message and the underlying exception to
 * CombinationException.
 */
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class DivisionByZeroInResultIntervalException : CombinationException
    {
        internal DivisionByZeroInResultIntervalException(
            MeasureCommand dividend, MeasureCommand divisor, Exception innerException)
            : base("A division by 0 occured while trying to combine two result intervals.",
                  innerException)
        {
            Dividend = dividend;
            Divisor = divisor;
        }

        /// <summary>
        /// Set only by the constructor, together with Divisor, so a catcher can see which two
        /// commands were being divided.
        /// </summary>
        public MeasureCommand Dividend { get; private set; }
        public MeasureCommand Divisor { get; private set; }
    }
}
