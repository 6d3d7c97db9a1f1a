/*
 * Tests whether grid points in millimetres fall inside a polygonal region, optionally only inside
 * a border band. The constructor stores the centre and the raw polygon. CloseRegion must run
 * first, because it builds OuterPolygon as an equidistant copy offset by eps; MakeBorder then
 * derives InnerPolygon from it. m_Inside tests OuterPolygon when it exists and otherwise uses the
 * raw polygon.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TORDAVAN.UserClient.Datatypes;

using Tools.General.Geometry;

using System.Drawing;

using log4net;

using System.Reflection;

namespace TORDAVAN.UserClient.ICAO {
    #region ==========  IT_GV - GridtablePolygon  ==========

    /// <summary>
    /// partial implementation of GridTableRegion creating a polygonal Measurement area.
    /// </summary>
    public class GridTablePoylgon : GridTableRegion {

        #region ==========  Log  ==========

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        Polygon Polygon;
        Polygon InnerPolygon;
        Polygon OuterPolygon;

        /// <summary>
        /// The sign of this value records which offset direction passed the Inside check in
        /// CloseRegion.
        /// </summary>
        float RegionEps = 0f;


        //in mm
        public GridTablePoylgon(float centerX, float centerY, List<PointF> points)
            : base(0f, 0f, 0f, 0f) {
            RegionCenterX = centerX;
            RegionCenterY = centerY;

            // With null points, Polygon stays null, so m_Inside returns true for every point.
            if (points == null) { return; }
            this.Polygon = new Polygon("GridTable", points);

        }

        public override void CloseRegion(float eps) {
            RegionEps = Math.Abs(eps);
            // For offsets of 0.01 mm or less, OuterPolygon is never built. An eps of 0.05 passes
            // this test and gives a 0.05 mm offset.
            if (RegionEps > 0.00999999 && Polygon != null && 2 < Polygon.Count) {//eps krankhaft sehr klein, deshalb ungleichung verwendet .01 in mm
                if (!Polygon.Closed) {
                    Polygon.CloseContour(1e+10f);
                }

                OuterPolygon = Polygon.AequiDist(RegionEps);
                // If the offset copy fails the Inside check against the original, the sign is
                // flipped and the offset is redone once, with no second check.
                if (!OuterPolygon.Inside(Polygon)) {
                    RegionEps = -RegionEps;
                    OuterPolygon = null;
                    OuterPolygon = Polygon.AequiDist(RegionEps);
                }
            }
        }

        public override void MakeBorder() {
            if (OuterPolygon != null && 2 < OuterPolygon.Count) {
                if (!OuterPolygon.Closed) {
                    OuterPolygon.CloseContour(1e+10f);
                }

                // Widens the inherited regionOffset by twice the eps, so 0.05 adds 0.1. The offset
                // then takes the sign of RegionEps.
                regionOffset += (2f * Math.Abs(RegionEps));
                if (RegionEps < 0) { regionOffset = -regionOffset; }
                if (InnerPolygon != null) { InnerPolygon = null; }
                InnerPolygon = Polygon.AequiDist(regionOffset);

                // If the result passes the Inside check against OuterPolygon, it is rebuilt from
                // OuterPolygon with the opposite offset.
                if (InnerPolygon.Inside(OuterPolygon)) {
                    InnerPolygon = null;
                    InnerPolygon = OuterPolygon.AequiDist(-regionOffset);

                }

            }
        }

        protected override bool m_Inside(float x, float y) {
            bool isInside = true;

            if (OuterPolygon != null) {
                if (2 < OuterPolygon.Count) {
                    if (!OuterPolygon.Closed) {
                        OuterPolygon.CloseContour(1e-10f);
                    }

                    isInside = OuterPolygon.Inside(x, y);

                    // For the border part, points that are also inside InnerPolygon are rejected,
                    // which leaves only the band between the two polygons.
                    if (RegionPart == FocusedPart.Part.Border && InnerPolygon != null && isInside) {
                        bool isCenter = false;
                        isCenter = InnerPolygon.Inside(x, y);

                        if (isCenter) {
                            isInside = false;
                        }
                    }
                }
            } else if (Polygon != null && 2 < Polygon.Count) {


                if (!Polygon.Closed) {
                    Polygon.CloseContour(1e-10f);
                }

                isInside = Polygon.Inside(x, y);
            }

            return isInside;
        }

    }
    #endregion
}
