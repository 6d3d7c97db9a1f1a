using System;
using System.IO;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.PolyWorks;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// Job 4: a PolyWorks report CSV read into point objects, the car's angle from its wheel
    /// centres and the rotation of a 3D point.
    /// </summary>
    public class PolyWorksTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        private Point3D Point(double x, double y, double z = 0)
        {
            var point = Repository.create<Point3D>(Point3D._ClassID, false);
            point.X = x;
            point.Y = y;
            point.Z = z;
            return point;
        }

        [Fact]
        public void Report_is_read_and_the_car_angle_is_found()
        {
            string file = Path.Combine(Path.GetTempPath(), "pw_" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file,
                "Object,Control,Measured\r\n" +
                "Piece Name,Golf VIII,0\r\n" +
                "Wheel Front Left,X,2500.5\r\n" +
                "Wheel Front Left,Y,800\r\n" +
                "Wheel Front Left,Z,1.5\r\n" +
                "Statistics Wheel,X,1\r\n");
            try
            {
                PolyWorksCSV csv = PolyWorksCSV.FromFile(file);
                var wheel = csv.FindPolyWorksObject<PolyWorksPoint>("Wheel Front Left");
                Assert.Equal(2500.5, wheel.X);
                Assert.Equal(800, wheel.Y);
                Assert.Null(csv.FindPolyWorksObject<PolyWorksPoint>("Statistics Wheel"));
                Assert.Equal("Golf VIII", csv.FindPolyWorksObject<PolyWorksStringObject>("Piece Name").Control);
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Null(PolyWorksCSV.FromFile(file));

            // front axle centre (2, 0.2), rear axle centre (0, 0): atan(0.1) = 5.71 degrees
            double angle = PolyWorksCSV.AnalyseAngle(Point(2, 1), Point(2, -0.6), Point(0, 0.8), Point(0, -0.8));
            Assert.Equal(Math.Atan(0.1) * 180 / Math.PI, angle, 6);
            Assert.Equal(0, PolyWorksCSV.AnalyseAngle(null, Point(0, 0), Point(0, 0), Point(0, 0)));

            Point3D rotated = Point(1, 0, 3).Rotate(Axis.Z, 90, ObjectID.Null, Repository);
            Assert.Equal(0, rotated.X, 6);
            Assert.Equal(1, rotated.Y, 6);
            Assert.Equal(3, rotated.Z, 6);
        }
    }
}
