using System.Reflection;

using log4net;

using Tools.Math;

namespace TORDAVAN.UserClient.Converter
{
    using System.Drawing;
    using System.Windows.Forms.DataVisualization.Charting;


    public static class DpiCorrection
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const float DefaultDpi = 96f;    // Windows standard DPI setting

        /// <summary>
        /// Returns screen DPI as measured by a Chart's Graphics object (uses DpiX).
        /// Logs a warning if X and Y DPI differ substantially.
        /// If resolution is too low, 96 value is assumed.
        /// </summary>
        /// <param name="chart">Chart instance to check DPI from</param>
        /// <returns>DPI value</returns>
        public static float GetScreenDpi(Chart chart)
        {
            // The Graphics object from CreateGraphics is not disposed here.
            Graphics g = chart.CreateGraphics();
            float dpiX = g.DpiX;
            float dpiY = g.DpiY;

            // sanity check
            if (!FloatComparer.AreSimilar(dpiX, dpiY, 0.1f))
            {
                Log.Warn($"Unexpected difference between DPI X ({dpiX}) and Y ({dpiY}). Using only X value.");
            }

            // in case resolution is too low use default value
            float retval = dpiX;
            // Guards against a zero or degenerate DPI, which would otherwise make the later
            // division blow up.
            if (retval < 1.0f)
            {
                Log.Warn($"DPI too small ({retval}). Using default DPI ({DefaultDpi}) instead.");
                retval = DefaultDpi;
            }

            return retval;
        }

        /// <summary>
        /// Returns a factor for correcting the difference between screen DPI and
        /// the default screen resolution assumption of 96 dpi.
        /// 
        /// Correcting the font scale is required when saving charts an emf vector
        /// graphic (because system default resolution is used then).
        /// 
        /// The calculated factor uses the Chart instance's screen resolution.
        /// </summary>
        /// <param name="chart">Chart to get font correction factor for</param>
        /// <returns>Correction factor for emf image creation</returns>
        public static float GetFontScaleCorrection(Chart chart, bool saveAsEmf)
        {
            // correction is only required if chart is saved as emf
            if (!saveAsEmf)
            {
                return 1.0f;
            }

            float dpi = GetScreenDpi(chart);
            // The factor is the inverse of the DPI ratio. For example, at 144 DPI the factor is
            // 1.5, so the correction is 0.667. This scales fonts back to what a renderer at 96 DPI
            // would produce.
            float factor = dpi / DefaultDpi;

            // now correct the scale
            float retval = 1.0f / factor;

            // Should a NaN or infinite result ever arise, 1.0 is returned, which means fonts are
            // left unscaled.
            if (float.IsNaN(retval) || float.IsInfinity(retval))
            {
                Log.Warn($"Unexpected result for correction factor: {retval}");
                return 1.0f;
            }

            return retval;
        }
    }
}
