using System.Collections.Generic;
using System.Linq;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.MeasurementCombination.Evaluation
{
    /// <summary>
    /// Copies test limits from a user's command list onto the commands of a combined result by
    /// matching trimmed names, and records target commands with no match.
    /// </summary>
    public class RegulationTransferer
    {
        private readonly CombinerResult _target;
        private List<MeasureCommand> _incompleteTargetCommands;

        public RegulationTransferer(CombinerResult target)
        {
            _target = target;
        }

        /// <summary>
        /// Only valid after Run has been called; before that the list is null and reading this
        /// throws.
        /// </summary>
        public int MissingSourceCommands
        {
            get { return _incompleteTargetCommands.Count; }
        }

        public IEnumerable<MeasureCommand> IncompleteTargetCommands
        {
            get { return _incompleteTargetCommands.AsReadOnly(); }
        }

        public void Run(Commands.Measurement source)
        {
            // Searches recursively so that commands nested in containers of the measurement are
            // matched as well.
            var sourceCommands = source.GetContainedObjects(source._Repository, true).OfType<Commands.MeasureCommand>();
            Run(sourceCommands);
        }

        public void Run(Commands.ListOfCommands source)
        {
            var sourceCommands = source.AllCommands().OfType<Commands.MeasureCommand>();
            Run(sourceCommands);
        }

        public void Run(IEnumerable<Commands.MeasureCommand> source)
        {
            // Target commands missing from the repository are skipped by GetCommands and are
            // neither updated nor listed as incomplete.
            List<MeasureCommand> targetCommands = _target.GetCommands(_target._Repository).ToList();
            Dictionary<string, Commands.MeasureCommand> sourceCommands = GetSourceCommandsByName(source);

            // Since the order of the commands in the user commands file does not need to match the
            // automatic/combined commands (and will almost definitely differ), we need to search
            // for them in the source commands and cannot simply move through each list on it's own.
            _incompleteTargetCommands = new List<MeasureCommand>();
            foreach (MeasureCommand targetCommand in targetCommands)
            {
                // Trimmed like the source keys; for example " Lux 1 " on either side still matches
                // "Lux 1".
                string commandName = targetCommand.Name.Trim();
                if (sourceCommands.ContainsKey(commandName))
                {
                    Commands.MeasureCommand sourceCommand = sourceCommands[commandName];
                    targetCommand.LowerLimit = sourceCommand.lowerLimit;
                    targetCommand.UpperLimit = sourceCommand.upperLimit;
                    // Limits refer to the minimum only when just the minimum test is set; when
                    // both or neither are set, both flags end up false.
                    targetCommand.BothLimitsReferToMin = sourceCommand.miniTest && !sourceCommand.maxiTest;
                    targetCommand.BothLimitsReferToMax = sourceCommand.maxiTest && !sourceCommand.miniTest;
                }
                else
                {
                    // Unmatched commands get their limits cleared to zero so no limits from an
                    // earlier run remain on them.
                    _incompleteTargetCommands.Add(targetCommand);
                    targetCommand.LowerLimit = 0;
                    targetCommand.UpperLimit = 0;
                    targetCommand.BothLimitsReferToMin = false;
                    targetCommand.BothLimitsReferToMax = false;
                }
            }
        }

        /// <summary>
        /// Throws AmbiguousNameException on a duplicate name before any target command is changed,
        /// so a failed Run leaves all limits untouched.
        /// </summary>
        private Dictionary<string, Commands.MeasureCommand> GetSourceCommandsByName(IEnumerable<Commands.MeasureCommand> source)
        {
            // Create a dictionary of the source commands, which can then be searched by name.
            // Throw an exception if there is more than one command with the same name, since it
            // is not possible to determine which command is meant with certainty.

            var sourceCommands = new Dictionary<string, Commands.MeasureCommand>();
            foreach (Commands.MeasureCommand sourceCommand in source)
            {
                string commandName = sourceCommand.Name.Trim();

                // Reygulations without a name do not make sense at all -> 
                // they are discarded.
                if (string.IsNullOrWhiteSpace(commandName))
                {
                    continue;
                }

                if (sourceCommands.ContainsKey(commandName))
                {
                    throw new AmbiguousNameException(commandName);
                }
                sourceCommands[commandName] = sourceCommand;
            }
            return sourceCommands;
        }
    }
}
