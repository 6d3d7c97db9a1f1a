/*
 * Runs one combination of measurements. It first checks that the input has a target repository, a
 * formula, a matching rule and enough measurements. Each input measurement then becomes a
 * CombinerResult in the target repository, holding copies of its supported, type-filtered and
 * finished measure commands, and the formula tree is evaluated over these results through one
 * shared CombinationContext. If a regulation source is given, its limits are moved onto the
 * evaluated result, and target commands the transferer reports as incomplete become warnings.
 * Finally the result's commands are parented to it, the name, comment and link to the stored
 * settings are applied, and the result is published in Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Evaluation;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Warnings;

namespace TORDAVAN.UserClient.MeasurementCombination
{
    /// <summary>
    /// Works out a new measurement from the input measurements and the formula: each measurement
    /// is converted to a <see cref="CombinerResult"/> in the target repository, the formula tree is
    /// evaluated on them, and the limits of the regulation source are transferred to the result.
    /// </summary>
    public class Combiner
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Combiner));

        private readonly CombinerInput _input;

        public Combiner(CombinerInput input)
        {
            _input = input ?? throw new ArgumentNullException(nameof(input));
        }

        /// <summary>
        /// The combined measurement; null before <see cref="Run"/>.
        /// </summary>
        public CombinerResult Result { get; private set; }

        /// <summary>
        /// Warnings of the last run (unmatched or unsupported commands, missing raw data, ...).
        /// </summary>
        public List<Warning> Warnings { get; private set; } = new List<Warning>();

        public void Run()
        {
            // Runs before anything is created in the target repository, so incomplete input throws
            // InputException before any object is made.
            ThrowIfInputIsIncomplete();

            var context = new CombinationContext(_input);
            // Bound to the context's list before conversion and evaluation, so after a throw (for
            // example UnfinishedCommandException) the caller still sees the warnings gathered up
            // to that point.
            Warnings = context.Warnings;

            foreach (Commands.Measurement measurement in _input.Measurements)
            {
                // Order is kept: index i in context.Measurements is variable i (A = 0), which
                // GetMaster and the evaluation rely on. Every measurement adds exactly one entry,
                // even an unsupported one.
                context.Measurements.Add(Convert(measurement, context));
            }

            // Formula and TargetRepository are known to be non-null here because of
            // ThrowIfInputIsIncomplete; evaluation adds its warnings to the same context.
            CombinerResult result = _input.Formula.ExpressionTree.EvaluateAsMeasurement(context);

            if (_input.RegulationSource != null)
            {
                var transferer = new RegulationTransferer(result);
                transferer.Run(_input.RegulationSource);
                // Each command the transferer reports as incomplete gets one
                // MissingRegulationSourceCommandWarning; the run still completes.
                foreach (MeasureCommand incompleteCommand in transferer.IncompleteTargetCommands)
                {
                    context.Warnings.Add(new MissingRegulationSourceCommandWarning(incompleteCommand));
                }
            }

            // The commands of the result belong to it (GetMeasurementName finds it as parent).
            foreach (MeasureCommand command in result.GetCommands(_input.TargetRepository))
                command.Parent = result.ObjectID;

            // A null or empty Name leaves the result's name as evaluation set it.
            if (!string.IsNullOrEmpty(_input.Name))
                result.Name = _input.Name;
            // Only null keeps the existing comment; an empty string overwrites it.
            if (_input.Comment != null)
                result.Metadata.Comment = _input.Comment;
            // The link is set in both directions: the result stores the ID of the stored settings,
            // and the stored settings store the result's ID.
            if (_input.Original != null)
            {
                result.CombinationMetadata = _input.Original.ObjectID;
                _input.Original.ResultMeasurement = result.ObjectID;
            }

            Log.InfoFormat("Combined {0} measurements with {1}: {2} commands, {3} warnings",
                _input.Measurements.Count, _input.Formula.Text, result.Commands.Count(), context.Warnings.Count);
            // Result is assigned last, so it stays at its previous value if any earlier step
            // throws.
            Result = result;
        }

        private void ThrowIfInputIsIncomplete()
        {
            if (_input.TargetRepository == null)
                throw new InputException(_input.Original, "No target repository");
            if (_input.Formula == null)
                throw new InputException(_input.Original, "No formula");
            if (_input.MatchingRule == null)
                throw new InputException(_input.Original, "No matching rule");

            // This repeats the check in the Formula constructor because that check used the count
            // given when the formula was built, not the measurements actually appended. Example:
            // formula "A-B" needs 2, so with 1 measurement the message is "The formula needs 2
            // measurements, but 1 are given".
            int required = _input.Formula.ExpressionTree.FindRequiredNumberOfMeasurements();
            if (_input.Measurements.Count < required)
                throw new InputException(_input.Original,
                    string.Format("The formula needs {0} measurements, but {1} are given", required, _input.Measurements.Count));
        }

        /// <summary>
        /// Converts the commands of a measurement's program to combined commands in a new
        /// CombinerResult of the target repository. Commands that cannot be combined, and commands
        /// left out by the type filter, give warnings; an unfinished command stops the run.
        /// </summary>
        private CombinerResult Convert(Commands.Measurement measurement, CombinationContext context)
        {
            var result = _input.TargetRepository.Create<CombinerResult>(CombinerResult._ClassID);
            result.Name = measurement.Name;
            // Metadata and grade factor are copied before the type check, so an unsupported
            // measurement's empty result still carries them.
            result.Metadata.CopyFrom(measurement);
            result.GradeFactor = measurement.GradeFactor;

            // Flicker and GOCL measurements give an empty result plus a warning instead of an
            // exception. The result still takes up a slot, so later variables keep their indexes.
            if (measurement is Commands.FlickerMeasurement || measurement is Commands.GOCLMeasurement)
            {
                context.Warnings.Add(new UnsupportedMeasurementTypeWarning(measurement));
                return result;
            }

            foreach (Commands.Command command in GetProgramCommands(measurement))
            {
                MeasureCommand converted = Convert(command, context);
                if (converted != null)
                    result.Commands.Append(converted.Class, converted.ObjectID);
            }

            return result;
        }

        private IEnumerable<Commands.Command> GetProgramCommands(Commands.Measurement measurement)
        {
            // The input's source repository takes precedence; the measurement's own repository is
            // used only when none is set.
            var repository = _input.SourceRepository ?? measurement._Repository;
            var program = repository.TryGet<Commands.Command>(measurement.Program);
            // A program that cannot be found yields no commands and no warning, so the result is
            // empty.
            if (program == null)
                return Enumerable.Empty<Commands.Command>();
            if (program is Commands.ListOfCommands listOfCommands)
                return listOfCommands.AllCommands();
            return new[] { program };
        }

        private MeasureCommand Convert(Commands.Command command, CombinationContext context)
        {
            // Commands that are not measure commands are skipped without a warning.
            if (!(command is Commands.MeasureCommand measureCommand))
                return null;

            // The checks run in this order: supported kind, then type filter, then state. An
            // unfinished command of an unsupported or filtered-out kind therefore gives only a
            // warning, not an exception.
            if (!IsSupported(measureCommand))
            {
                context.Warnings.Add(new UnsupportedCommandTypeWarning(command));
                return null;
            }

            // The interface test is needed because CommandTypeFilter.Includes returns false for
            // non-targets. Without it, supported commands that are not filter targets would be
            // excluded.
            if (command is ICommandTypeFilterTarget && !_input.TypeFilter.Includes(command))
            {
                context.Warnings.Add(new ExcludedByTypeFilterWarning(command));
                return null;
            }

            // One unfinished command aborts the whole run.
            if (!measureCommand.State.Equals(CommandState.csDone))
                throw new UnfinishedCommandException(command);

            // Reaim is only reported; the command is still converted as measured.
            if (measureCommand.EffectiveReaim)
                context.Warnings.Add(new ReaimIgnoredWarning(command));

            var target = _input.TargetRepository;
            switch (command)
            {
                case Commands.Zone zone:
                {
                    var combined = target.Create<Zone>(Zone._ClassID);
                    combined.CopyFrom(zone);
                    return combined;
                }
                case Commands.Area area:
                {
                    var combined = target.Create<Area>(Area._ClassID);
                    combined.CopyFrom(area);
                    return combined;
                }
                case Commands.Scan scan:
                {
                    var combined = target.Create<Scan>(Scan._ClassID);
                    combined.CopyFrom(scan);
                    return combined;
                }
                case Commands.Maximum maximum:
                {
                    // Maximum commands are still combined; the warning only flags them.
                    context.Warnings.Add(new MaximumCommandWarning(command));
                    var combined = target.Create<Maximum>(Maximum._ClassID);
                    combined.CopyFrom(maximum);
                    return combined;
                }
                case Commands.ManualPoint manualPoint:
                {
                    var combined = target.Create<ManualPoint>(ManualPoint._ClassID);
                    combined.CopyFrom(manualPoint);
                    return combined;
                }
                case Commands.Point point:
                {
                    var combined = target.Create<Point>(Point._ClassID);
                    combined.CopyFrom(point);
                    return combined;
                }
                case Commands.Group group:
                {
                    var combined = target.Create<Group>(Group._ClassID);
                    combined.CopyFrom(group);
                    combined.MaxGroupResult.Expression = group.maxGroupResult.Expression;
                    combined.MinGroupResult.Expression = group.minGroupResult.Expression;
                    return combined;
                }
            }
            return null;
        }

        /// <summary>
        /// The command kinds that have a combined form. Derived kinds (gradients, time or colour
        /// scans, camera grids, symmetric maxima, ...) measure other quantities and are not
        /// combined.
        /// </summary>
        private static bool IsSupported(Commands.MeasureCommand command)
        {
            // Exact type comparison rejects every subclass of these kinds, even one that a pattern
            // in Convert's switch would match.
            var type = command.GetType();
            return type == typeof(Commands.Point)
                || type == typeof(Commands.ManualPoint)
                || type == typeof(Commands.Scan)
                || type == typeof(Commands.Area)
                || type == typeof(Commands.Zone)
                || type == typeof(Commands.Maximum)
                || type == typeof(Commands.Group);
        }
    }
}
