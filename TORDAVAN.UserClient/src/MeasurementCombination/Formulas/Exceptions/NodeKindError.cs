using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions
{
    /// <summary>
    /// Exception about some kind of imbalance in the arguments of some operator.
    /// </summary>
    public enum NodeKindError
    {
        /// <summary>
        /// Adding (or subtracting) a scalar and a measurement.
        /// </summary>
        AdditionOfMixedKinds,
        /// <summary>
        /// Same imbalance as addition: a scalar and a measurement cannot be subtracted from each
        /// other.
        /// </summary>
        SubtractionOfMixedKinds,

        /// <summary>
        /// Multiplying two (or more than two) measurements will never give the desired output in the horizontal and vertical matching across all measurements.
        /// </summary>
        MultiplicationOfTwoMeasurements,

        /// <summary>
        /// Dividing (or multiplying ) a scalar with a measurement will never give in the horizontal and vertical matching across all measurements.
        /// </summary>
        ScalarDividedByMeasurement
    }
}
