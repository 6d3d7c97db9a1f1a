/*
 * This meter value wrapper is created only through FromMeters. Equality, hashing and text all use
 * the stored double, and default(Length) is 0 m.
 */
using System;
using System.Globalization;

namespace Tools.Lighting.Quantities
{
    /// <summary>A length, stored in meters. Two lengths are equal if their meters are equal.</summary>
    public struct Length : IEquatable<Length>
    {
        private readonly double _meters;

        private Length(double meters)
        {
            _meters = meters;
        }

        public static Length FromMeters(double meters)
        {
            return new Length(meters);
        }

        public double Meters
        {
            get { return _meters; }
        }

        public bool Equals(Length other)
        {
            // This is an exact double comparison: FromMeters(0.1 + 0.2) does not equal
            // FromMeters(0.3), and a NaN length differs from itself.
            return _meters == other._meters;
        }

        public override bool Equals(object obj)
        {
            return obj is Length && Equals((Length)obj);
        }

        public override int GetHashCode()
        {
            return _meters.GetHashCode();
        }

        public override string ToString()
        {
            // Invariant culture keeps a decimal point whatever the current culture, giving text
            // such as 2.5 m.
            return _meters.ToString(CultureInfo.InvariantCulture) + " m";
        }
    }
}
