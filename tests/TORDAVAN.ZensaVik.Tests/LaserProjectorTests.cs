using System;
using System.IO;
using System.Linq;
using TORDAVAN.ZensaVik.LAP;
using Xunit;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>
    /// A .geo file projected through the native LAPAdapter stand-in, which records what it
    /// would project (one element per line) in the file named by LAPADAPTER_RECORD.
    /// </summary>
    public class LaserProjectorTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "lap_" + Guid.NewGuid().ToString("N"));

        public LaserProjectorTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        [Fact]
        public void ProjectsLinesArcsCirclesAndRectsOfAGeoFile()
        {
            string record = Path.Combine(m_Dir, "projection.txt");
            Environment.SetEnvironmentVariable("LAPADAPTER_RECORD", record);
            string calibration = Path.Combine(m_Dir, "lap.cal");
            File.WriteAllText(calibration, "calibration");
            // no line end after the last line: an empty line repeats the last (modal) element
            File.WriteAllText(Path.Combine(m_Dir, "test.geo"), string.Join("\n", new[]
            {
                "# test geometry",
                "G90",
                "GOTO X0 Y0",
                "LINETO X10 Y0 C2",
                "ARCCCWTO X20 Y10 R10",
                "CIRCLE I5 J5 R2",
                "RECT X0 Y0 I4 J3",
            }));

            LaserProjector projector = new LaserProjector(null);
            Assert.False(projector.Connect("eth0", 0, calibration));        // no port: the adapter's error
            Assert.Equal("Can't ceate port", projector.LastErrorMsg);
            Assert.True(projector.Connect("eth0", 115200, calibration));
            projector.GeometryFileFolder = m_Dir;
            projector.scale = 2;                                             // the projection is scaled
            Assert.True(projector.DisplayGeometryFile("test.geo"));

            string[] lines = File.ReadAllLines(record);
            Assert.Equal(4, lines.Length);
            Assert.Equal("LINE 0.0000 0.0000 20.0000 0.0000 2", lines[0]);
            // quarter arc from (20,0) to (40,20) with radius 20 counter clockwise: centre (20,20)
            string[] arc = lines[1].Split(' ');
            Assert.Equal("CIRCLE", arc[0]);
            Assert.Equal(new[] { 20.0, 20.0, 20.0 }, arc.Skip(1).Take(3).Select(s => Math.Round(double.Parse(s, System.Globalization.CultureInfo.InvariantCulture), 3)));
            Assert.Equal("CIRCLE 10.0000 10.0000 4.0000 0.0000 6.2832 2", lines[2]);
            Assert.Equal("RECT 0.0000 0.0000 8.0000 6.0000 2", lines[3]);

            Assert.False(projector.DisplayGeometryFile("missing.geo"));
            Assert.Equal(1, projector.ProjectionAddModel(Path.Combine(m_Dir, "missing.geo")));
            projector._Close();
        }

        [Fact]
        public void WithoutConnectionNothingIsProjected()
        {
            LaserProjector projector = new LaserProjector(null);
            Assert.False(projector.Connect("eth0", 115200, Path.Combine(m_Dir, "missing.cal")));
            Assert.Equal(-1, projector.ProjectionAddModelFromString("LINETO X1 Y1"));
        }
    }
}
