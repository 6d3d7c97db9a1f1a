/*
 * Checks that AggregateWarning.GroupByType puts a list of warnings into one group per concrete
 * warning type and counts each group's members. It also checks that a null list gives an empty
 * dictionary and not an exception.
 */
using System.Collections.Generic;
using TORDAVAN.UserClient.MeasurementCombination.Warnings;
using Xunit;

namespace TORDAVAN.UserClient.Tests.Combination
{
    public class WarningTests
    {
        [Fact]
        public void Warnings_are_grouped_by_their_exact_type()
        {
            // There are two MissingRawDataWarning instances and one of another type, so one group
            // must hold two entries; the constructor arguments are null because only the types
            // matter here.
            var warnings = new List<Warning>
            {
                new MissingRawDataWarning(null, null, null),
                new IncompatiblePointPositionsWarning(null),
                new MissingRawDataWarning(null, null, null),
            };

            Dictionary<System.Type, AggregateWarning> groups = AggregateWarning.GroupByType(warnings);

            Assert.Equal(2, groups.Count);
            Assert.Equal(2, groups[typeof(MissingRawDataWarning)].Count);
            Assert.Equal(1, groups[typeof(IncompatiblePointPositionsWarning)].Count);
            Assert.Empty(AggregateWarning.GroupByType(null));
        }
    }
}
