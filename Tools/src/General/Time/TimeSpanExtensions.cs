using System;

namespace Tools.General.Time
{
    /// <summary>Conversion between TimeSpan and milliseconds as double.</summary>
    public static class TimeSpanExtensions
    {
        /// <summary>The duration in (fractional) milliseconds.</summary>
        public static double TotalMilliSeconds(this TimeSpan span)
        {
            return span.TotalMilliseconds;
        }

        /// <summary>The duration of the given milliseconds (to the tick, not rounded to whole milliseconds).</summary>
        public static TimeSpan FromMilliSeconds(this double milliseconds)
        {
            return TimeSpan.FromTicks((long)System.Math.Round(milliseconds * TimeSpan.TicksPerMillisecond));
        }
    }
}
