using System;

using TORDAVAN.UserClient.Datatypes;

using log4net;

using System.Reflection;

namespace TORDAVAN.UserClient.ICAO {
    /// <summary>
    /// partial implementation of GridTableRegion creating an elliptic Measurement area.
    /// </summary>
    public class GridTableEllipse : GridTableRegion {

        #region ==========  Log  ==========

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// x-semi-axis
        /// </summary>
        public float EllipseA;
        /// <summary>
        /// y-semi-axis
        /// </summary>
        public float EllipseB;

        public float EllipseStretchX;
        public float EllipseStretchY;

        public GridTableEllipse(float ellipseX = 0f, float ellipseY = 0f, float ellipseA = 0f, float ellipseB = 0f, float ellipstrX = 0f, float ellipstrY = 0f)
            : base(0f, 0f, 0f, 0f) {
            RegionCenterX = ellipseX;
            RegionCenterY = ellipseY;
            EllipseA = ellipseA;
            EllipseB = ellipseB;
            // Stretch is stored halved because it is applied on each side of the centre. Example:
            // a stretch of 20 mm leaves a flat band 10 mm either side.
            EllipseStretchX = ellipstrX / 2f;
            EllipseStretchY = ellipstrY / 2f;
        }

        /// <summary>
        /// Checks if a point (x,y) lies inside an ellipse
        /// </summary>
        /// <param name="x">in millimeters</param>
        /// <param name="y">in millimeters</param>
        /// <returns>true if point lies within Ellipse; false if not.</returns>
        protected override bool m_Inside(float x, float y) {

            // The stretch values widen the ellipse into a stadium-like shape: within half the
            // stretch of the centre on an axis, the distance on that axis counts as zero.
            bool isInside = true;
            //check if inside the Ellipse - The Ellipse with Mitte at [Xcenter|Ycenter] and axes A and B is defined as 
            // ((Xpoint-Xcenter)^2/A^2)+((Ypoint-Ycenter)^2/B^2) = 1

            double diffX = Math.Abs(x - RegionCenterX) - EllipseStretchX;
            if (diffX < 0) { diffX = 0; }
            double px = diffX * diffX;

            double diffY = Math.Abs(y - RegionCenterY) - EllipseStretchY;
            if (diffY < 0) { diffY = 0; }
            double py = diffY * diffY;

            double pA = this.EllipseA * this.EllipseA;
            double pB = this.EllipseB * this.EllipseB;

            // With a zero semi-axis this division gives infinity or NaN; NaN compares false, so
            // such points are outside.
            double check = (px / pA) + (py / pB);
            isInside = (check) <= 1;
            // For the border part, a point counts only if it lies in exactly one of the outer
            // ellipse and the ellipse shrunk by the region offset, i.e. in the ring between them.
            if (RegionPart == FocusedPart.Part.Border) {
                bool isCenter = false;

                pA = this.EllipseA - (RegionOffsetX);
                pA *= pA;
                pB = this.EllipseB - (RegionOffsetY);
                pB *= pB;

                // If the shrunk axis is zero the inner ellipse is treated as empty, so the whole
                // ellipse becomes border.
                if (0 < pA && 0 < pB) {
                    double check2 = (px / pA) + (py / pB);
                    isCenter = (check2) <= 1;
                }
                if (isInside != isCenter) {
                    isInside = true;
                } else {
                    isInside = false;
                }
            }
            return isInside;

        }


    }
}
