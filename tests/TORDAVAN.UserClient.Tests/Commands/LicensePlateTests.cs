/*
 * Builds a command list of four licence-plate points with preset luminances, followed by a
 * gradient command and a uniformity command that share the list as parent. It then checks that
 * both commands take their figures from those points. Each test gets a fresh fixture database,
 * which Dispose deletes.
 */
using System;
using TORDAVAN.UserClient.Commands;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> Gradient on licence plate over PointOnLicensePlate and the uniformity over the same points </summary>
    public class LicensePlateTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// Every created command gets the list's ObjectID as Parent and is appended to Commands:
        /// the points first, then the gradient, then the uniformity.
        /// </summary>
        private ListOfCommands Plate(out GradientOnLicensePlate gradient, out LuminanceUniformity uniformity)
        {
            var list = _f.Create<ListOfCommands>(ListOfCommands._ClassID);
            // (Y, Z) in mm and the luminance of the point
            foreach (var (y, z, l) in new[] { (0f, 0f, 100f), (30f, 40f, 200f), (60f, 80f, 150f), (0f, 100f, 50f) })
            {
                var point = _f.Create<PointOnLicensePlate>(PointOnLicensePlate._ClassID);
                point.Y = y; point.Z = z;
                // maxResult is set directly, so the test needs no laboratory run.
                point.maxResult = l;
                point.Parent = list.ObjectID;
                list.Commands.Append(point);
            }
            gradient = _f.Create<GradientOnLicensePlate>(GradientOnLicensePlate._ClassID);
            gradient.Parent = list.ObjectID;
            list.Commands.Append(gradient);
            uniformity = _f.Create<LuminanceUniformity>(LuminanceUniformity._ClassID);
            uniformity.Parent = list.ObjectID;
            list.Commands.Append(uniformity);
            return list;
        }

        [Fact]
        public void Gradient_and_uniformity_are_taken_over_the_points_of_the_plate()
        {
            // The next steepest pair, 200 at (30, 40) and 100 at (0, 0), gives only 100 / (50 mm /
            // 10) = 20.
            Plate(out var gradient, out var uniformity);

            // steepest pair: 200 at (30, 40) and 50 at (0, 100): 150 / (67.08 mm / 10)
            Assert.Equal(150f / (float)(Math.Sqrt(30 * 30 + 60 * 60) / 10), gradient._func_MaxGradient(null), 3);
            // 50 is the lowest of the four preset luminances.
            Assert.Equal(50f, gradient._func_MinResultOnLicensePlate(null));
            // extremes averaged with their neighbours: (200 + 150) / 2 over (50 + 100) / 2
            Assert.Equal(175f / 75f, uniformity._func_LuminanceUniformity(null), 4);
        }
    }
}
