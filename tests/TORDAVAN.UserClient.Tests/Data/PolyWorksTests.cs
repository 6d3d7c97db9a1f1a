/*
 * Reads PolyWorks report CSV files written to temporary files and looks up named objects in them,
 * computes a car's angle from four wheel centres, and rotates a 3D point. It also lets a Vehicle
 * take its name, angle and sideways shift from a report. Each test deletes its file in a finally
 * block, and the first test then expects FromFile to return null for the vanished file. Point3D
 * objects come from the shared repository through the Point helper.
 */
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
    /// A PolyWorks report CSV read into point objects, the car's angle from its wheel
    /// centres and the rotation of a 3D point.
    /// </summary>
    public class PolyWorksTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        /// <summary>
        /// Z defaults to 0 because the angle cases use only X and Y.
        /// </summary>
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
                // This row has only an X coordinate, and no point is expected for it.
                Assert.Null(csv.FindPolyWorksObject<PolyWorksPoint>("Statistics Wheel"));
                // For the Piece Name row the second column is read as the object's Control text.
                Assert.Equal("Golf VIII", csv.FindPolyWorksObject<PolyWorksStringObject>("Piece Name").Control);
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Null(PolyWorksCSV.FromFile(file));

            // front axle centre (2, 0.2), rear axle centre (0, 0): atan(0.1) = 5.71 degrees
            double angle = PolyWorksCSV.AnalyseAngle(Point(2, 1), Point(2, -0.6), Point(0, 0.8), Point(0, -0.8));
            // Compared to six decimal places against atan(0.1) converted from radians to degrees.
            Assert.Equal(Math.Atan(0.1) * 180 / Math.PI, angle, 6);
            // A null wheel is expected to give an angle of 0 rather than an exception.
            Assert.Equal(0, PolyWorksCSV.AnalyseAngle(null, Point(0, 0), Point(0, 0), Point(0, 0)));

            // A 90 degree turn about Z maps (1, 0) to (0, 1) and leaves Z at 3.
            Point3D rotated = Point(1, 0, 3).Rotate(Axis.Z, 90, ObjectID.Null, Repository);
            Assert.Equal(0, rotated.X, 6);
            Assert.Equal(1, rotated.Y, 6);
            Assert.Equal(3, rotated.Z, 6);
        }

        [Fact]
        public void Quoted_names_with_a_comma_are_read()
        {
            string file = Path.Combine(Path.GetTempPath(), "pw_" + Guid.NewGuid().ToString("N") + ".csv");
            // Fields are quoted and padded with spaces, and the name contains a comma, so a plain
            // split on commas would cut the name in two.
            File.WriteAllText(file,
                "\"Object\" , \"Control\" , \"Measured\"\r\n" +
                "\"Wheel Front Left (+0,8)\" , \"X\" ,  2500.5\r\n" +
                "\"Wheel Front Left (+0,8)\" , \"Y\" ,  800\r\n" +
                "\"Wheel Front Left (+0,8)\" , \"Z\" ,  1.5\r\n");
            try
            {
                var wheel = PolyWorksCSV.FromFile(file).FindPolyWorksObject<PolyWorksPoint>("Wheel Front Left (+0,8)");
                Assert.Equal(2500.5, wheel.X);
                Assert.Equal(800, wheel.Y);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Vehicle_takes_its_angle_and_shift_from_the_report()
        {
            var vehicle = Repository.create<Vehicle>(Vehicle._ClassID, false);
            // Starts the vehicle at a zero position, so the angle and shift checked below come
            // only from the report.
            vehicle.InitSinglePosition(0, 0, 0);
            string file = Path.Combine(Path.GetTempPath(), "pw_" + Guid.NewGuid().ToString("N") + ".csv");
            // wheels in mm: front axle centre (2, 0.3) m, rear axle centre (0, 0.1) m
            string wheels = "";
            // Front wheels (2000, 1100) and (2000, -500) average to (2000, 300), rear wheels (0,
            // 900) and (0, -700) average to (0, 100), a rise of 200 mm over 2000 mm, a slope of
            // 0.1.
            foreach (var w in new[] { ("Front Left", 2000, 1100), ("Front Right", 2000, -500), ("Rear Left", 0, 900), ("Rear Right", 0, -700) })
                wheels += $"Wheel {w.Item1},X,{w.Item2}\r\nWheel {w.Item1},Y,{w.Item3}\r\nWheel {w.Item1},Z,0\r\n";
            File.WriteAllText(file, "Object,Control,Measured\r\nPiece Name,Golf VIII,0\r\n" + wheels);
            try
            {
                // The method is expected to fill in and return the very vehicle it was passed.
                Assert.Same(vehicle, Vehicle.VehicleFromPolyWorksCSV(file, vehicle));
                double angle = Math.Atan(0.1);
                Assert.Equal(angle * 180 / Math.PI, vehicle.CarAngularOffset, 6);
                // both axle centres turned back onto the x axis lie 0.1 m * cos(angle) to the side
                Assert.Equal(0.1 * Math.Cos(angle), vehicle.CarDisplacement, 6);
                Assert.Equal("Golf VIII", vehicle.Name);
                // Without a vehicle to fill, null is expected back.
                Assert.Null(Vehicle.VehicleFromPolyWorksCSV(file, null));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
