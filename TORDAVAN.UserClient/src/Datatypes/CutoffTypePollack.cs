/*
 * Builds a Pollack-style cutoff gradient curve from a scan, with an F factor stored as a lazy
 * float property. Function converts values when the scan's scope differs from candela at 25 with
 * area geometry. For area geometry, each of the two values gets a factor for its own angular
 * position. It then yields the gradient for each sample. Gradient clamps FFactor into the range of
 * the table on every call and writes the clamped value back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using VELNENEX.Core;
using TORDAVAN.General;
using Tools.Lighting;
using System.Linq;

namespace TORDAVAN.UserClient.Datatypes
{
    public class CutoffTypePollack : CutoffType
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public const string _ClassIDString = "404635e8-db76-4b85-a59e-d22474ae004d";

        #region fields
        public static readonly ObjectID _ClassID = new ObjectID("404635e8-db76-4b85-a59e-d22474ae004d");
        #endregion

        /// <summary>
        /// Gradient reads only the first and last entries, 1 and 2.54, as clamp bounds. Values
        /// between them are kept as they are, not snapped to a table entry.
        /// </summary>
        private float[] FvaluesFromPublication = new float[] { 1, 1.16f, 1.27f, 1.54f, 2.07f, 2.16f, 2.54f };
        #region constructor
        public CutoffTypePollack(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// The second value is read TestWidth further along the scan. Each yielded point sits at x
        /// + offset, rounded to 2 decimals.
        /// </summary>
        public override IEnumerable<PointF> Function(UserClient.Data.Blocks.ScanData scan, float testWidth)
        {
            _InitMinValues(scan);

            // we need to convert to cd
            TORDAVAN.General.Scope scope = new Scope(scan.Unit, scan.Distance);
            TORDAVAN.General.Scope targetscope = new Scope((General.Result.ResultUnit)Radiometry.Candela, 25.0f, Scope.GeometryType.area);
            bool convertscope = false;
            float factor = 1;
            // Conversion happens only when the scan's scope differs from the target. Otherwise raw
            // values go straight into Gradient.
            if (scope != targetscope)
            {
                convertscope = true;
                factor = targetscope.UnitFactor(scan.Distance, scan.Unit, 0, 0);
            }

            // Decides which coordinate the scan position fills when area factors are looked up.
            bool vertical = false;
            if (scan.IsVertical)
                vertical = true;

            // Keeps the test width at least 0.1, so 0 or 0.05 become 0.1.
            TestWidth = Math.Max(testWidth, 0.1f);
            float offset = BaseOffset;
            float x = scan.From - offset;
            float angle = scan.From;
            for (int I = 0; I < scan.Length; I++)
            {
                // we need to convert to cd
                float f1 = scan.GetClosestValueAt(x);
                float f2 = scan.GetClosestValueAt(x + TestWidth);
                double p = Math.Round(x + offset, 2);
                if (convertscope)
                {
                    if (targetscope.TargetGeometry == Scope.GeometryType.area)
                    {
                        // On a vertical scan, At is the horizontal coordinate and the scan
                        // position is the vertical one; on a horizontal scan, the roles swap.
                        float xo1 = vertical ? scan.At : x;
                        float xo2 = vertical ? scan.At : x + TestWidth;
                        float yo1 = vertical ? x : scan.At;
                        float yo2 = vertical ? x + TestWidth : scan.At;
                        // Each value gets its own factor for its own position, unlike the single
                        // factor used in the other branch.
                        float f3 = targetscope.UnitFactor(scan.Distance, scan.Unit, xo1, yo1);
                        float f4 = targetscope.UnitFactor(scan.Distance, scan.Unit, xo2, yo2);
                        yield return new PointF((float)p, Gradient(f1 * f3, f2 * f4));
                    }
                    else
                    {
                        yield return new PointF((float)p, Gradient(f1 * factor, f2 * factor));
                    }
                }
                else
                {
                    yield return new PointF((float)p, Gradient(f1, f2));
                }
                x += scan.Step;
                angle += scan.Step;
            }


        }
        /// <summary>
        /// A zero or negative FFactor is replaced by 2.54. Anything else is clamped to 1..2.54. The
        /// change is stored in the property, so it persists. With e1 = 1000, e2 = 2000 and F =
        /// 2.54, the sum term 3000^0.63 is about 155.1, giving 4.91 · 1000 / (2.54 · 155.1), about
        /// 12.5.
        /// </summary>
        public override float Gradient(float e1, float e2)
        {
            if (this.FFactor <= 0)
            {
                this.FFactor = 2.54f;
            }
            else
            {

                if (FFactor < FvaluesFromPublication[0])
                {
                    this.FFactor = FvaluesFromPublication[0];
                }
                if (FFactor > FvaluesFromPublication.Last())
                {
                    this.FFactor = FvaluesFromPublication.Last();
                }
            }
            double gr = 4.91 *(Math.Abs(e1 - e2) / ( FFactor * Math.Pow(e1 + e2, 0.63)));

            return (float)gr;
        }
        #endregion
        #region fields
        /// <summary>
        /// Key used by _CreateProperty for the F factor property.
        /// </summary>
        public static readonly Guid _fieldID_FFactor = new Guid("edd8a27b-b237-4bb9-bf35-8ed21235913a");
        private IValueProperty<float> _m_prop_FFactor;
        #endregion

        #region methods for base access
        /// <summary>
        /// Created on the first get, keyed by _fieldID_FFactor. Setting null makes the next get
        /// create a fresh property.
        /// </summary>
        public virtual IValueProperty<float> _prop_FFactor
        {
            get
            {
                if (_m_prop_FFactor == null)
                    _CreateProperty(_fieldID_FFactor, ref _m_prop_FFactor);
                return _m_prop_FFactor;
            }
            set
            {
                _m_prop_FFactor = value;
            }
        }

        /// <summary>
        /// Reading or writing FFactor goes through _prop_FFactor, so the first access creates the
        /// property.
        /// </summary>
        public float FFactor
        {
            get
            {
                return _prop_FFactor.Value;
            }
            set
            {
                _prop_FFactor.Value = value;
            }
        }
        #endregion
    }
}
