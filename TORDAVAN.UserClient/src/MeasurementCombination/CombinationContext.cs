using System;
using System.Collections.Generic;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Warnings;

namespace TORDAVAN.UserClient.MeasurementCombination
{
    /// <summary>
    /// State of one combination run: the input, the input measurements converted to combined
    /// form (index = variable index) and the warnings collected while evaluating.
    /// </summary>
    public class CombinationContext
    {
        public CombinationContext(CombinerInput input)
        {
            Input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public CombinerInput Input { get; private set; }

        public List<CombinerResult> Measurements { get; } = new List<CombinerResult>();

        public List<Warning> Warnings { get; } = new List<Warning>();

        /// <summary>
        /// The measurement whose metadata the results take: the one of the lowest variable in the
        /// formula (the first measurement when the formula has no variable).
        /// </summary>
        public CombinerResult GetMaster()
        {
            int index = Input.Formula?.ExpressionTree.FindLowestVariableIndex() ?? 0;
            if (index < 0)
                index = 0;
            if (index >= Measurements.Count)
                throw new InvalidOperationException("No measurement to take the metadata from.");
            return Measurements[index];
        }
    }
}
