/*
 * Decides from their runtime types whether two combined-data objects may be matched. It uses a
 * table that maps ordered type pairs to predicates built from a MatchingRule.
 */
using System;
using System.Collections.Generic;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;

namespace TORDAVAN.UserClient.MeasurementCombination.Matching
{
    class TypeMatchMatrix
    {
        private readonly Dictionary<Tuple<Type, Type>, Func<bool>> _matches;
        
        public TypeMatchMatrix(MatchingRule rule)
        {
            _matches = new Dictionary<Tuple<Type, Type>, Func<bool>>();

            var pointType = typeof (Point);
            var scanType = typeof (Scan);
            var areaType = typeof (Area);
            var zoneType = typeof (Zone);
            var maxType = typeof (Maximum);
            var singlePointTypes = new[] { pointType, scanType, areaType, zoneType, maxType};
            foreach (var mixType in singlePointTypes)
            {
                // Each of the five types matches itself unconditionally.
                _matches[Tuple.Create(mixType, mixType)] = () => true;
            }

            // The predicates read the rule when they are evaluated, so changing a rule flag also
            // changes the answers of an already built matrix.
            _matches[Tuple.Create(areaType, zoneType)] = () => rule.ZoneIsArea;
            _matches[Tuple.Create(areaType, maxType)] = () => rule.AreaIsMaximum;
            _matches[Tuple.Create(zoneType, maxType)] = () => rule.ZoneIsArea && rule.AreaIsMaximum;
        }

        /// <summary>
        /// Looks up both orderings and ANDs every predicate found, so (Zone, Area) uses the (Area,
        /// Zone) entry and yields rule.ZoneIsArea. A pair with no entry in either order yields
        /// true. Keys are exact types, so a subclass of Point does not use Point's entries.
        /// </summary>
        public bool Matches(Type left, Type right)
        {
            Tuple<Type, Type> tuple_1 = Tuple.Create(left, right);
            Tuple<Type, Type> tuple_2 = Tuple.Create(right, left);
            bool result = true;
            if (_matches.ContainsKey(tuple_1))
            {
                result &= _matches[tuple_1]();
            }
            if (_matches.ContainsKey(tuple_2))
            {
                result &= _matches[tuple_2]();
            }
            return result;
        }

        public bool Matches(object left, object right)
        {
            return Matches(left.GetType(), right.GetType());
        }

        public bool this[object left, object right]
        {
            get { return Matches(left, right); }
        }
    }
}
