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
        /// horizontal and vertical angle in degrees. Null is a dark scene.
        /// </summary>
        public static Func<double, double, double> LightDistribution { get; set; }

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
