/*
 * Checks Scope, which rescales a measured ResultPoint or ResultPointReaim into its own unit,
 * distance and geometry. Translate returns a converted point, and UnitFactor exposes the
 * multiplier for a given measured distance, unit and angle pair. When nothing can be converted,
 * Translate hands back the very same instance, which the tests check by identity. The last tests
 * pin down the validity rules and which members take part in equality.
 */
using System;
using Xunit;
using Unit = TORDAVAN.General.Result.ResultUnit;

namespace TORDAVAN.General.Tests
{
    public class ScopeTests
    {
        static ResultPoint Point(Unit unit, float distance, float e, float x = 0, float y = 0)
        {
            return new ResultPoint(1, distance, unit, x, y, e);
        }

        [Fact]
        public void Translate_ConvertsBetweenLuxCandelaAndMillicandela()
        {
            var lux25 = new Scope(Unit.Lux, 25f);
            // Inverse square law from 10 m to 25 m: 100 · (10/25)² = 100 · 0.16 = 16.
            Assert.Equal(16f, lux25.Translate(Point(Unit.Lux, 10, 100)).E, 3);
            // Candela to lux at the scope distance: 1000 / 25² = 1.6.
            Assert.Equal(1.6f, lux25.Translate(Point(Unit.Candela, 10, 1000)).E, 4);
            Assert.Equal((float)(10 / Math.PI), lux25.Translate(Point(Unit.CdProQm, 10, 10)).E, 4);

            var cd25 = new Scope(Unit.Candela, 25f);
            // Lux to candela uses the measured distance: 16 · 25² = 10000, and the result takes
            // the scope's unit and distance.
            ResultPoint cd = cd25.Translate(Point(Unit.Lux, 25, 16));
            Assert.Equal(10000f, cd.E, 1);
            Assert.Equal(Unit.Candela, cd.Unit);
            Assert.Equal(25f, cd.Distance);
            Assert.Equal(1.5f, cd25.Translate(Point(Unit.Millicandela, 25, 1500)).E, 4);

            Assert.Equal(1500f, new Scope(Unit.Millicandela, 25f).Translate(Point(Unit.Candela, 25, 1.5f)).E, 2);
        }

        [Fact]
        public void Translate_ScreenAppliesCosineCubedOfBothAngles()
        {
            var screen = new Scope(Unit.Candela, 25f, Scope.GeometryType.Screen);
            ResultPoint r = screen.Translate(Point(Unit.Candela, 25, 1000, x: 30, y: 0));
            double c = Math.Cos(30 * Math.PI / 180);
            // cos 30° ≈ 0.866, cubed ≈ 0.6495, so E ≈ 649.5; the y angle of 0 adds a factor cos 0°
            // = 1.
            Assert.Equal((float)(1000 * c * c * c), r.E, 2);
        }

        [Fact]
        public void Translate_PassesThroughWhenNothingToConvert()
        {
            ResultPoint source = Point(Unit.Lux, 10, 100);
            Assert.Same(source, new Scope().Translate(source));
            ResultPoint tiny = Point(Unit.Lux, 0.0005f, 1);
            // A measured distance of 0.0005 is handed back unchanged, like an unconvertible unit.
            Assert.Same(tiny, new Scope(Unit.Lux, 25f).Translate(tiny));
            ResultPoint watts = Point(Unit.MilliWatt, 10, 5);
            Assert.Same(watts, new Scope(Unit.Candela, 25f).Translate(watts));
            Assert.Null(new Scope(Unit.Candela, 25f).Translate((ResultPoint)null));
        }

        [Fact]
        public void UnitFactor_UsesFixedPositionAndDistance()
        {
            var lux25 = new Scope(Unit.Lux, 25f);
            Assert.Equal(0.16f, lux25.UnitFactor(10, Unit.Lux, 0, 0), 5);
            Assert.Equal(1f / 625f, lux25.UnitFactor(10, Unit.Candela, 0, 0), 6);
            // The factor is the measured distance squared, 10² = 100, not the scope's 25².
            Assert.Equal(100f, new Scope(Unit.Candela, 25f).UnitFactor(10, Unit.Lux, 0, 0), 3);
            Assert.Equal(1f, lux25.UnitFactor(10, Unit.Hertz, 0, 0));
            Assert.Equal(1f, new Scope().UnitFactor(10, Unit.Lux, 0, 0));

            // The fixed position replaces the measured angles in the screen cosine factor.
            var fixedScreen = new Scope(Unit.Candela, 25f, 60, 0, Scope.GeometryType.Screen);
            // The fixed 60°, 0° replaces the measured 0°, 0°: cos³ 60° = 0.5³ = 0.125.
            Assert.Equal(0.125f, fixedScreen.UnitFactor(10, Unit.Candela, 0, 0), 5);
            // _SetScope without a position drops the fixed one, so the measured 0°, 0° give a
            // factor of 1.
            fixedScreen._SetScope(Unit.Candela, 25f, Scope.GeometryType.Screen);
            Assert.Equal(1f, fixedScreen.UnitFactor(10, Unit.Candela, 0, 0), 5);
        }

        [Fact]
        public void TranslateReaim_ConvertsValueMinimumAndMaximum()
        {
            var source = new ResultPointReaim(1, 10, Unit.Lux, 1, 2, 100, 0, 0, 50, 3, 3, 200);
            ResultPointReaim r = new Scope(Unit.Lux, 25f).Translate(source);
            // Value, minimum and maximum are all scaled by 0.16 (100→16, 50→8, 200→32), while
            // positions such as Xmax are kept.
            Assert.Equal(16f, r.E, 3);
            Assert.Equal(8f, r.Emin, 3);
            Assert.Equal(32f, r.Emax, 3);
            Assert.Equal(3f, r.Xmax);
            var unconvertible = new ResultPointReaim(1, 10, Unit.Hertz, 1, 2, 100, 0, 0, 50, 3, 3, 200);
            Assert.Same(unconvertible, new Scope(Unit.Lux, 25f).Translate(unconvertible));
        }

        [Fact]
        public void ValidScope_RejectsMissingOrUnusableScopes()
        {
            Assert.False(Scope.ValidScope(null));
            Assert.False(new Scope(Unit.Lux, 0f).IsValid());
            // A zero distance invalidates lux but not candela, matching that illuminance depends
            // on distance while luminous intensity does not.
            Assert.True(new Scope(Unit.Candela, 0f).IsValid());
            Assert.False(new Scope(Unit.None, 25f).IsValid());
            Assert.False(new Scope(Unit.Unknown, 25f).IsValid());
            Assert.False(new Scope(Unit.Hertz, 25f).IsValid());
            Assert.True(Scope.Candela25m.IsValid());
        }

        [Fact]
        public void Equals_ComparesDistanceUnitAndGeometryOnly()
        {
            // The fixed position (5, 5) is ignored, and a scope built without a geometry equals
            // one built with Sphere.
            Assert.True(new Scope(Unit.Lux, 25f) == new Scope(Unit.Lux, 25f, 5, 5, Scope.GeometryType.Sphere));
            Assert.True(new Scope(Unit.Lux, 25f) != new Scope(Unit.Lux, 25f, Scope.GeometryType.Screen));
            Assert.False(new Scope(Unit.Lux, 25f).Equals(new Scope(Unit.Candela, 25f)));
            // Comparing with null through == gives false rather than throwing.
            Assert.False(new Scope(Unit.Lux, 25f) == null);
        }
    }
}
