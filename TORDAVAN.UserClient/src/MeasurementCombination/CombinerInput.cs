using System;
using System.Collections.Generic;
using TORDAVAN.UserClient.MeasurementCombination.Formulas;
using TORDAVAN.UserClient.MeasurementCombination.Matching;
using Tools.Math.Ranges;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.MeasurementCombination
{
    /// <summary>
    /// Everything the <see cref="Combiner"/> runs on: the measurements (read from the source
    /// repository), the formula, the matching and bounds rules and the optional program whose
    /// limits are transferred. Results are created in the target repository.
    /// The stored form is <see cref="Input.CombinerInput"/>.
    /// </summary>
    public class CombinerInput
    {
        private readonly List<Commands.Measurement> _measurements = new List<Commands.Measurement>();

        public IObjectAccess SourceRepository { get; set; }

        public IObjectAccess TargetRepository { get; set; }

        /// <summary>
        /// The measurements in the order of the formula variables (A is the first).
        /// </summary>
        public IReadOnlyList<Commands.Measurement> Measurements => _measurements;

        public Formula Formula { get; set; }

        public MatchingRule MatchingRule { get; set; }

        public BoundsCombinationRule BoundsCombinationRule { get; set; }

        /// <summary>
        /// Kinds of commands taken into the combination; all by default.
        /// </summary>
        public CommandTypeFilter TypeFilter { get; set; } = new CommandTypeFilter();

        public string Comment { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Program whose limits are copied by name onto the combined commands; null for none.
        /// </summary>
        public Commands.Program RegulationSource { get; set; }

        /// <summary>
        /// The stored settings this input was made from, or null.
        /// </summary>
        public Input.CombinerInput Original { get; set; }

        /// <summary>
        /// Adds the measurement with the given ID from the source repository as the next variable.
        /// Throws ArgumentException when there is no such measurement.
        /// </summary>
        public void AppendMeasurement(ObjectID measurementID)
        {
            if (SourceRepository == null)
                throw new InvalidOperationException("The source repository must be set before measurements are added.");

            var measurement = SourceRepository.TryGet<Commands.Measurement>(measurementID);
            if (measurement == null)
                throw new ArgumentException("No measurement with ID " + measurementID, nameof(measurementID));

            _measurements.Add(measurement);
        }
    }
}
