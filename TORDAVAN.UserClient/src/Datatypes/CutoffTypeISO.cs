/*
 * Builds an ISO cutoff curve from a scan and locates where that curve crosses 500. Function turns
 * values into candela when the scan is in another unit. It pairs each sample with the value one
 * unit away and yields the gradient e1 - 0.15·e2 at each position. Maximum consumes that sequence.
 * It finds the first pair of neighbouring points on opposite sides of 500, interpolates the
 * crossing position, and reports it as x or y depending on scan orientation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VELNENEX.Core;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.Datatypes
{
    public class CutoffTypeISO : CutoffType
    {
        #region fields
        public static readonly ObjectID _ClassID = new ObjectID("367ca9c7-2e5d-48ac-8f74-2cbace2f27b3");
        #endregion

        #region constructor
        public CutoffTypeISO(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns 1 with the interpolated crossing position if a crossing exists. Otherwise it
        /// returns 0 with position 0. scan.At supplies the other coordinate.
        /// </summary>
        public override float Maximum(UserClient.Data.Blocks.ScanData scan, float testWidth, out float xp, out float yp)
        {
            _InitMinValues(scan);
            List<PointF> points = Function(scan, testWidth).ToList(); // convert to pointslist

            float f = 0f;
            float p = 0f;
            List<int> linestart = new List<int>();
            List<PointF[]> pl = new List<PointF[]>();

            // Function yields one point per sample, so i + 1 stays within the list. A point
            // exactly at 500 counts as neither above nor below, so it starts no crossing.
            for (int i = 0; i < scan.Length - 1; i++)
            {
                if (points[i].Y > 500 && points[i + 1].Y < 500)
                {
                    linestart.Add(i);
                    pl.Add(new[] { points[i], points[i + 1] });
                }

                if (points[i].Y < 500 && points[i + 1].Y > 500)
                {
                    linestart.Add(i);
                    pl.Add(new[] { points[i], points[i + 1] });
                }
            }

            if (pl.Count > 0)
            {
                // Only the first crossing found is used, interpolated linearly from that pair's Y
                // and X values at the level 500.
                p = (float)Tools.Math.Interpolation.Linear(500, pl.First()[0].Y, pl.First()[1].Y, pl.First()[0].X, pl.First()[1].X);
                f = 1;
            }

            if (scan.IsVertical)
            {
                xp = scan.At;
                yp = p;
            }
            else
            {
                xp = p;
                yp = scan.At;
            }

            return f;
        }
        /// <summary>
        /// The test width is fixed at 1 here, whatever testWidth is passed in. The second value is
        /// read at x + 1, or at x - 1 when From &lt; To.
        /// </summary>
        public override IEnumerable<PointF> Function(UserClient.Data.Blocks.ScanData scan, float testWidth)
        {
            _InitMinValues(scan);
            
            // we need to convert to cd
            TORDAVAN.General.Scope scope = new Scope(scan.Unit, scan.Distance);
            // Candela at 25 with point geometry. A scan already in candela keeps a factor of 1.
            TORDAVAN.General.Scope targetscope = new Scope(General.Result.ResultUnit.Candela, 25.0f, Scope.GeometryType.point);
            bool convertocd = false;
            if (scan.Unit != General.Result.ResultUnit.Candela)
                convertocd = true;

            float factor = 1;
            if (convertocd)
                factor = targetscope.UnitFactor(scan.Distance, scan.Unit, 0, 0);
            TestWidth = 1.0f;
            float offset = BaseOffset;
            // Starting at From minus the offset and yielding x + offset puts the first point at
            // From, rounded to 2 decimals.
            float x = scan.From - offset;
            bool downtoup = false;
            if (scan.From < scan.To)
                downtoup = true;

            for (int I = 0; I < scan.Length; I++)
            {
                float f1 = scan.GetClosestValueAt(x);
                float f2 = scan.GetClosestValueAt(x + TestWidth);
                if (downtoup)
                {
                    f2 = scan.GetClosestValueAt(x - TestWidth);
                }
                double p = Math.Round(x + offset, 2);
                if (convertocd)
                {
                    yield return new PointF((float)p, Gradient(f1 * factor, f2 * factor));
                }
                else
                {
                    yield return new PointF((float)p, Gradient(f1, f2));
                }
                x += scan.Step;
            }
        }
        public override void _Initialize()
        {
            base._Initialize();
        }
        /// <summary>
        /// No clamping, so the result can be negative: e1 = 1000 and e2 = 2000 give 1000 - 300 =
        /// 700.
        /// </summary>
        public override float Gradient(float e1, float e2) => e1 - .15f * e2;
        #endregion
    }
}
