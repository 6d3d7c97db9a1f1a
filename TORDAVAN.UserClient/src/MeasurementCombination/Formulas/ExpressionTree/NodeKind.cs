using System;
using System.Linq;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree
{
    /// <summary>
    /// Type of a child expression. Applies to leaves, but also to internal expressions.
    /// </summary>
    public enum NodeKind
    {
        /// <summary>
        /// Default value, so an unset kind reads as not supported rather than as Scalar or
        /// Measurement.
        /// </summary>
        NotSupported,
        /// <summary>
        /// A constant scalar number
        /// </summary>
        Scalar,
        /// <summary>
        /// A sensor value which we have previously taken measurement on so we do not need to compute it - maybe
        /// it has a known default or we know it from the cache.
        /// </summary>
        Measurement,  //measured value known in advance, nothing needs to be computed at all.
    }
}
