/*
 * Maps device names to integer type codes. Each named type gets its own bit, with Unknown as 0.
 * GetType returns one of these codes and never combines them.
 */
using System;

namespace TORDAVAN.General
{
    public abstract class Devices
    {
        public enum Types
        {
            Unknown = 0,
            Headlamp = 1,
            Signallamp = 2,
            Cutoff = 4,
            Color = 8,
            Reflex = 16,
            PWM = 32,
            Infrared = 64,
            Luminance = 128
        }

        public const float MinDistanceHeadlamp = 15;
        public const float MaxDistanceSignallamp = 6;

        /// <summary>
        /// The name is lower-cased before matching, so "HeadLamp" gives 1 and "PWM" gives 32. A
        /// null name throws at ToLower.
        /// </summary>
        public static int GetType(string devname)
        {
            switch (devname.ToLower())
            {
                case "headlamp": return (int)Types.Headlamp;
                case "signallamp": return (int)Types.Signallamp;
                case "cutoff": return (int)Types.Cutoff;
                case "color": return (int)Types.Color;
                case "reflex": return (int)Types.Reflex;
                case "pwm": return (int)Types.PWM;
                case "infrared": return (int)Types.Infrared;
                case "luminance": return (int)Types.Luminance;
            }
            // Any name that matches no case falls through to here and yields 0.
            return (int)Types.Unknown;
        }
    }
}
