/*
 * Tests extension helpers over MathNet vectors, spatial types and histograms. NumVec and SpaVec
 * are aliases that tell apart the two VectorExtensions classes of the numerics and spatial
 * namespaces. Numeric vectors are built from X, Y, Z components, angles are in degrees unless a
 * name ends in Rad, and results are compared by Near to nine decimal places. Spatial tests cover
 * vectors, points, rays, coordinate systems and histograms, with worked values.
 */
using System;
using System.Collections.Generic;
using ELVIFEN.Mathnet.Numerics;
using ELVIFEN.Mathnet.Spatial;
using MathNet.Numerics.Statistics;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Xunit;
using NumVec = ELVIFEN.Mathnet.Numerics.VectorExtensions;
using SpaVec = ELVIFEN.Mathnet.Spatial.VectorExtensions;

namespace ELVIFEN.Mathnet.Tests
{
    public class MathnetExtensionTests
    {
        static void Near(double expected, double actual) { Assert.Equal(expected, actual, 9); }

        [Fact]
        public void NumericVectors_CrossDotAnglesAndComponents()
        {
            var x = NumVec.FromXYZ(1, 0, 0);
            var y = NumVec.FromXYZ(new double[] { 0, 1, 0 });
            Assert.Equal(new double[] { 0, 0, 1 }, NumVec.CrossProduct(x, y).GetArray());
            // 1·4 + 2·5 + 3·6 = 32.
            Near(32, NumVec.DotProduct(NumVec.FromXYZ(1, 2, 3), NumVec.FromXYZ(4, 5, 6)));
            Near(90, NumVec.IntersectionAngleDeg(x, y));
            Near(Math.PI / 4, NumVec.IntersectionAngleRad(x, NumVec.FromXYZ(1, 1, 0)));
            // Against a zero vector, IntersectionAngleRad gives 0 while AngleTo gives NaN.
            Near(0, NumVec.IntersectionAngleRad(x, NumVec.FromXYZ(0, 0, 0)));
            // cos = 1 / |(1, √3, 0)| = 1 / 2, hence 60 degrees.
            Near(60, NumVec.AngleTo(x, NumVec.FromXYZ(1, Math.Sqrt(3), 0)));
            Assert.True(double.IsNaN(NumVec.AngleTo(x, NumVec.FromXYZ(0, 0, 0))));

            // A two-element array gives X and Y, and GetZ then reads 0.
            var flat = NumVec.FromXYZ(new double[] { 7, 8 });
            Near(8, flat.GetY());
            Near(0, flat.GetZ());
        }

        [Fact]
        public void NumericVectors_RotateAboutAxes()
        {
            // Rotations are counterclockwise in degrees: x turns into y about Z, y into z about X,
            // and z into x about Y.
            var r = NumVec.FromXYZ(1, 0, 0).RotateZ(90);
            Near(0, r.GetX()); Near(1, r.GetY());
            r = NumVec.FromXYZ(0, 1, 0).RotateX(90);
            Near(0, r.GetY()); Near(1, r.GetZ());
            r = NumVec.FromXYZ(0, 0, 1).RotateY(90);
            Near(1, r.GetX()); Near(0, r.GetZ());
            // An Axis value cast from 7 leaves the vector unchanged here.
            r = NumVec.FromXYZ(1, 0, 0).Rotate((Axis)7, 90);
            Near(1, r.GetX());
            // Free axis (not unit length) along z turns x into y like RotateZ.
            r = NumVec.FromXYZ(1, 0, 0).Rotate(NumVec.FromXYZ(0, 0, 2), 90);
            Near(0, r.GetX()); Near(1, r.GetY());
            // 120 degrees about the diagonal maps x -> y -> z.
            r = NumVec.FromXYZ(1, 0, 0).Rotate(NumVec.FromXYZ(1, 1, 1), 120);
            Near(0, r.GetX()); Near(1, r.GetY()); Near(0, r.GetZ());
            // A 2-D vector is rotated as if z were 0 and comes back with three components.
            Assert.Equal(3, NumVec.FromXYZ(new double[] { 1, 0 }).RotateZ(90).Count);
        }

        [Fact]
        public void SpatialVectors()
        {
            var v = new Vector3D(2, 1, 1);
            Assert.Equal(new double[] { 2, 1, 1 }, v.GetVector().FromVector().ToArray());
            Near(4, v.Sum());
            // Relative coordinates divide by the component sum: 2 / 4 = 0.5, and 1 / 4 = 0.25 for
            // Y.
            Near(0.5, v.ComputeRelativeCoordinate().X);
            Near(0.25, new double[] { 2, 1, 1 }.ComputeRelativeCoordinate().Y);
            // √(4 + 1 + 1).
            Near(Math.Sqrt(6), v.GetLength());
            Near(5, new Vector2D(3, 4).GetLength());
            Near(90, new Vector2D(0, 2).GetAngle());
            var rotated = new Vector2D(1, 0).Rotate(90);
            Near(0, rotated.X); Near(1, rotated.Y);
            Near(90, SpaVec.GetAngleBetweenVectors(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0)));
            Near(0, SpaVec.GetAngleBetweenVectors(new Vector3D(1, 0, 0), new Vector3D(2, 0, 0)));
            // A zero-length vector gives an angle of 0 rather than NaN.
            Near(0, SpaVec.GetAngleBetweenVectors(new Vector3D(1, 0, 0), new Vector3D(0, 0, 0)));
            Near(3, SpaVec.From3DDoubleArray(new double[] { 1, 2, 3 }).Z);
            Near(2, SpaVec.From2DDoubleArray(new double[] { 1, 2 }).ToArray()[1]);
        }

        [Fact]
        public void SpatialPoints()
        {
            // Below the x axis the angle is negative, -90 rather than 270.
            Near(-90, new Point2D(0, -1).GetAngle());
            Near(5, new Point2D(3, 4).GetLength());
            Near(3, new Point3D(1, 2, 2).GetLength());
            // (1, 1) turned 90 degrees counterclockwise is (-1, 1).
            var p = new Point2D(1, 1).Rotate(90);
            Near(-1, p.X); Near(1, p.Y);
        }

        [Fact]
        public void RayRotatesAboutTheOriginAxis()
        {
            var ray = new Ray3D(new Point3D(1, 0, 0), new Vector3D(1, 0, 0).Normalize());
            // The axis (0, 0, 5) through the origin turns the point (1, 0, 0) to (0, 1, 0) and the
            // direction x to y, regardless of the axis length.
            Ray3D r = ray.Rotate(new Vector3D(0, 0, 5), Angle.FromDegrees(90));
            Near(0, r.ThroughPoint.X); Near(1, r.ThroughPoint.Y);
            Near(1, r.Direction.Y);
        }

        [Fact]
        public void CoordinateSystemMovesVectorsWithoutTheOrigin()
        {
            var cs = new CoordinateSystem(new Point3D(1, 2, 3), UnitVector3D.XAxis, UnitVector3D.YAxis, UnitVector3D.ZAxis);
            Vector3D to = cs.TransformToCoordSys(new Vector3D(1, 1, 1));
            Vector3D from = cs.TransformFromCoordSys(new Vector3D(1, 1, 1));
            // A vector has no position, so the origin offset does not apply.
            Assert.Equal(new Vector3D(1, 1, 1), to);
            Assert.Equal(new Vector3D(1, 1, 1), from);
            // the rotation still applies
            var turned = new CoordinateSystem(new Point3D(1, 2, 3), UnitVector3D.YAxis, UnitVector3D.XAxis.Negate(), UnitVector3D.ZAxis);
            var turnedatzero = new CoordinateSystem(new Point3D(0, 0, 0), UnitVector3D.YAxis, UnitVector3D.XAxis.Negate(), UnitVector3D.ZAxis);
            // Transforming a vector matches transforming the same point in the system at the
            // origin, so only the rotation acts.
            Assert.Equal(turnedatzero.TransformToCoordSys(new Point3D(1, 2, 0)).ToVector3D(), turned.TransformToCoordSys(new Vector3D(1, 2, 0)));
            Assert.NotEqual(new Vector3D(1, 2, 0), turned.TransformToCoordSys(new Vector3D(1, 2, 0)));
            Near(0, CoordinateSystemExtensions.ZeroPoint.Z);
        }

        [Fact]
        public void HistogramHelpers()
        {
            // Three buckets over 0..3 receive counts 2, 0 and 1.
            var h = new Histogram(new double[] { 0.5, 0.6, 2.5 }, 3, 0, 3);
            List<double> peaks;
            // Two buckets are non-empty, and the listed values 0.5 and 2.5 match the centres of
            // buckets 0 and 2.
            Assert.Equal(2, h.GetNotNullCount(out peaks));
            Assert.Equal(new[] { 0.5, 2.5 }, peaks);
            Assert.Equal(2, h.GetNotNullCount());
            double[,] xy = h.GetXYData();
            // One row per bucket: column 0 holds the centre, column 1 the count, and column 3 of
            // the last row is 3, its upper bound.
            Near(1.5, xy[1, 0]); Near(0, xy[1, 1]); Near(2, xy[0, 1]); Near(3, xy[2, 3]);
            string s = HistogramExtensions.GetString(h, ";");
            // Each line is centre, separator, count in the current culture's number format, one
            // line per bucket.
            Assert.StartsWith("0" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "5;2", s);
            Assert.Equal(3, s.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
        }
    }
}
