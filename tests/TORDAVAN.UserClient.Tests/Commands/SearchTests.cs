/*
 * Runs a Maximum search against a laboratory whose values come from a synthetic paraboloid. It
 * checks that both search types given as theory data end on the paraboloid's peak.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> Maximum search over a peaked distribution </summary>
    public class SearchTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// A paraboloid with its top value 1000 at H = 3, V = -2, falling by 10 per squared unit of
        /// distance. For example, at H = 4, V = -2 it gives 1000 - 10 = 990.
        /// </summary>
        private static float Peak(float h, float v) => 1000f - 10f * (h - 3f) * (h - 3f) - 10f * (v + 2f) * (v + 2f);

        [Theory]
        [InlineData("ae2178b5-b7a1-4629-8eea-0a80555ed58d")]   // MaximumSearch.Slow
        [InlineData("9e93bbb5-ec63-4fe2-b678-4bbe03c0a619")]   // MaximumSearch.Fast
        public void Maximum_finds_the_peak_of_the_distribution(string searchType)
        {
            // NewLab builds a separate laboratory whose readings come from Peak, instead of the
            // fixture's own lab.
            var lab = LabFixture.NewLab(Peak);
            var max = _f.Create<Maximum>(Maximum._ClassID);
            max.FromH = -10f; max.ToH = 10f;
            max.FromV = -10f; max.ToV = 10f;
            max.Resolution = 0.1f;
            max.SearchType = new VELNENEX.Core.ObjectID(searchType);

            Assert.Equal(CommandState.csDone, max.Execute(lab));
            // Precision 0 compares values rounded to whole numbers, so a position within half a
            // unit of the peak passes.
            Assert.Equal(3f, max.maxHPosition, 0);
            Assert.Equal(-2f, max.maxVPosition, 0);
            // A position off by 0.5 in one axis still reads 1000 - 10 * 0.25 = 997.5, inside the
            // range. The upper bound allows float rounding at the top.
            Assert.InRange(max.maxValue, 995f, 1000.01f);
        }
    }
}
