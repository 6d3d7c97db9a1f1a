/*
 * Bundles warnings into groups, one per exact runtime warning type, so each kind of warning can be
 * handled together.
 */
using System.Collections.Generic;
using System.Linq;

namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class AggregateWarning
    {
        public AggregateWarning()
        {
        }

        public AggregateWarning(List<Warning> warnings)
        {
            Warnings = warnings;
        }

        public List<Warning> Warnings { get; set; }

        /// <summary>
        /// Zero when no list is set, as after the parameterless constructor.
        /// </summary>
        public int Count => (Warnings == null) ? 0 : Warnings.Count;

        public static Dictionary<System.Type, AggregateWarning> GroupByType(IEnumerable<Warning> warnings)
        {
            // A null sequence yields an empty dictionary instead of an exception. Subclasses of a
            // warning type get their own keys, since grouping uses GetType.
            if (warnings == null)
            {
                warnings = new List<Warning>();
            }

            var result = warnings
                .GroupBy(warning => warning.GetType())
                .ToDictionary(
                    group => group.Key,
                    group => new AggregateWarning(group.ToList())
                    );

            return result;
        }
    }
}
