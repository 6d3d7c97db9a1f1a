// Stand-in for the TechnoTeam LabSoft server connection of the LabSoft wrapper (the LabSoft
// program that drives the LMK cameras). There is no LabSoft and no camera here: "starting"
// LabSoft makes the server available, and the scene in front of the cameras is the light
// distribution given in LightDistribution.
using System;

namespace ELVIFEN.TechnoTeam.LabSoftWrapper
{
    public static class LabSoftServer
    {
        private static bool s_Connected;

        /// <summary>
        /// What the cameras see: luminance in cd/m² (for the LID: luminous intensity in cd) at a
        /// horizontal and vertical angle in degrees. Null is a dark scene. A program of its own
        /// (the DataProcessor) gets its scene from LABSOFT_SCENE = "peak;h;v;width": a round spot
        /// of peak cd at h/v degrees, falling off as a Gaussian of that width (degrees).
        /// </summary>
        public static Func<double, double, double> LightDistribution { get; set; } = SceneFromEnvironment();

        private static Func<double, double, double> SceneFromEnvironment()
        {
            string[] parts = (Environment.GetEnvironmentVariable("LABSOFT_SCENE") ?? string.Empty).Split(';');
            double[] p = new double[4];
            if (parts.Length != 4)
                return null;
            for (int i = 0; i < 4; i++)
                if (!double.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out p[i]))
                    return null;
            return (h, v) => p[0] * Math.Exp(-((h - p[1]) * (h - p[1]) + (v - p[2]) * (v - p[2])) / (2 * p[3] * p[3]));
        }

        public static bool IsConnected()
        {
            return s_Connected;
        }

        public static void InitLabSoft()
        {
            s_Connected = true;
        }

        public static void Close()
        {
            s_Connected = false;
        }

        internal static double Luminance(double h, double v)
        {
            Func<double, double, double> scene = LightDistribution;
            return scene == null ? 0.0 : Math.Max(0.0, scene(h, v));
        }
    }
}
