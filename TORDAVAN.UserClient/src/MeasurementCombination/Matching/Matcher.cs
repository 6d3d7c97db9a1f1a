/*
 * Pairs the measure commands of two combined measurements one to one under the context's
 * MatchingRule. Run must be called before GetPairs, ContainsPair or PairCount, because it creates
 * the two-way map they read. It loads the commands of both measurements from the target repository
 * and tests every command of the first against every command of the second. It then records a
 * MissingMatchWarning in the context for each command left without a partner. A command that
 * matches twice aborts the run with AmbiguousMatchException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Warnings;
using VELNENEX.Core;
using Tools.General;
using Tools.General.DataStructures;

namespace TORDAVAN.UserClient.MeasurementCombination.Matching
{
    class Matcher
    {
        private readonly CombinerResult _measurement1;
        private List<MeasureCommand> _commandsOfMeasurement1;
        private readonly CombinerResult _measurement2;
        private List<MeasureCommand> _commandsOfMeasurement2;
        private readonly CombinationContext _context;
        private readonly MatchingRule _rule;
        private readonly IObjectAccess _targetRepository;
        
        private TwoWayDictionary<MeasureCommand, MeasureCommand> _map;

        /// <summary>
        /// Rejects a missing measurement or context with ArgumentNullException, and a context
        /// without MatchingRule or TargetRepository with ArgumentException, so later steps use
        /// these fields unchecked.
        /// </summary>
        public Matcher(CombinerResult measurement1, CombinerResult measurement2, CombinationContext context)
        {
            if (measurement1 == null)
            {
                throw new ArgumentNullException("measurement1");
            }
            _measurement1 = measurement1;

            if (measurement2 == null)
            {
                throw new ArgumentNullException("measurement2");
            }
            _measurement2 = measurement2;

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;

            if (context.Input == null || context.Input.MatchingRule == null)
            {
                throw new ArgumentException("The context does not have a MatchingRule");
            }
            _rule = context.Input.MatchingRule;

            if (context.Input.TargetRepository == null)
            {
                throw new ArgumentException("The context does not have a TargetRepository");
            }
            _targetRepository = context.Input.TargetRepository;
        }

        public void Run()
        {
            // A new map is built on each run, so calling Run again discards earlier pairs; both
            // directions of the map use the same comparer instance.
            var equalityComparer = new IdentityEqualityComparer<MeasureCommand>();
            _map = new TwoWayDictionary<MeasureCommand, MeasureCommand>(equalityComparer, equalityComparer);
            GetCommands();
            FindMatches();
            AddWarningsForMissingMatches();
        }

        private void GetCommands()
        {
            _commandsOfMeasurement1 = _measurement1.GetCommands(_targetRepository).ToList();
            _commandsOfMeasurement2 = _measurement2.GetCommands(_targetRepository).ToList();
        }

        private void FindMatches()
        {
            foreach (var command1 in _commandsOfMeasurement1)
            {
                foreach (var command2 in _commandsOfMeasurement2)
                {
                    // Every pair is tested, so the work grows with the product of the two command
                    // counts, and testing does not stop once a command has found a partner.
                    if (command1.Matches(command2, _rule))
                    {
                        AddMatch(command1, command2);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the map one to one. The exception receives the command that would get a second
        /// partner, the new candidate and the existing partner: if A from the first measurement
        /// already pairs with B and now also matches C, it gets (A, C, B). Once this throws, no
        /// warnings are added.
        /// </summary>
        private void AddMatch(MeasureCommand command1, MeasureCommand command2)
        {
            if (_map.ContainsKey(command1))
            {
                var command1Partner = _map[command1];
                throw new AmbiguousMatchException(command1, command2, command1Partner);
            }
            if (_map.ContainsValue(command2))
            {
                var command2Partner = _map.Inverse[command2];
                throw new AmbiguousMatchException(command2, command1, command2Partner);
            }
            _map.Add(command1, command2);
        }

        private void AddWarningsForMissingMatches()
        {
            // Commands of the first measurement are checked against the map's keys and those of
            // the second against its values; each warning names the command's own measurement
            // first and the other one second.
            foreach (var command1 in _commandsOfMeasurement1)
            {
                if (!_map.ContainsKey(command1))
                {
                    var warning = new MissingMatchWarning(command1, _measurement1, _measurement2);
                    _context.Warnings.Add(warning);
                }
            }
            foreach (var command2 in _commandsOfMeasurement2)
            {
                if (!_map.ContainsValue(command2))
                {
                    var warning = new MissingMatchWarning(command2, _measurement2, _measurement1);
                    _context.Warnings.Add(warning);
                }
            }
        }

        public IEnumerable<Tuple<MeasureCommand, MeasureCommand>> GetPairs()
        {
            return _map.GetTuples();
        }

        public bool ContainsPair(MeasureCommand item1, MeasureCommand item2)
        {
            return _map.ContainsKeyValuePair(item1, item2);
        }

        public int PairCount => _map.Count;
    }
}
