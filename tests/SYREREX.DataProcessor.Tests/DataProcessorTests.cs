using System;
using System.IO;
using System.Text;
using Xunit;

namespace SYREREX.DataProcessor.Tests
{
    /// <summary>
    /// SYREREX.DataProcessor.exe started the way SYREREX.TTILMDJ1 starts it (beside SYREREX.dll,
    /// with its pipes), every command answered through the pipe. The camera is the LabSoft
    /// stand-in; the exe gets its scene (a spot of 1000 cd at H 2 / V -1 degrees) from
    /// LABSOFT_SCENE.
    /// </summary>
    public class DataProcessorTests : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "ttilmd_" + Guid.NewGuid().ToString("N"));

        public DataProcessorTests()
        {
            string lens = Path.Combine(m_Root, "CAM1", "LENS1");
            Directory.CreateDirectory(lens);
            File.WriteAllText(Path.Combine(lens, "lid2.ini"),
                "[Camera]\nXFrom=-10\nXTo=10\nYFrom=5\nYTo=-5\nColumns=41\nLines=21\n[LID]\nName0=Default\n");
            Environment.SetEnvironmentVariable("LABSOFT_SCENE", "1000;2;-1;3");
            // LabSoft's own camera folder, where the capture by camera and lens id looks
            Environment.SetEnvironmentVariable("LABSOFT_CAMERA_FOLDER", m_Root);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_Root, true); } catch (IOException) { }
        }

        [Fact]
        public void EveryCommandIsAnsweredThroughThePipe()
        {
            TTILMDJ1 cam = new TTILMDJ1();
            Assert.True(cam.ExtensionAvailable);
            Assert.False(cam.IsConnected);

            cam.CalibrationFolder = m_Root;
            Assert.Equal(m_Root, cam.CalibrationFolder);
            Assert.Equal(new[] { "CAM1:LENS1" }, cam.GetAvailableIDs());

            cam.Id = "CAM1"; // not <CamID:LensID>
            Assert.Equal(string.Empty, cam.Id);
            cam.Id = "CAM1:LENS1";
            Assert.Equal("CAM1:LENS1", cam.Id);
            Assert.True(cam.IsConnected);

            cam.StrayLightFactor = 0.5f;
            Assert.Equal(0.5f, cam.StrayLightFactor);
            cam.StrayLightFactor = 0f;
            cam.SetMargin(1f, 2f, 3f, 4f);
            Assert.Equal(new[] { 1f, 2f, 3f, 4f }, new[] { cam.MarginLeft, cam.MarginTop, cam.MarginRight, cam.MarginBottom });
            cam.MarginLeft = 0f; cam.MarginTop = 0f; cam.MarginRight = 0f; cam.MarginBottom = 0f;
            cam.SetMaskedArea(0f, 0f);
            cam.MaskedAreaRight = 0.25f;
            Assert.Equal(0.25f, cam.MaskedAreaRight);
            cam.MaskedAreaRight = 0f;
            cam.SetGonioRange(-180f, 180f, -90f, 90f);
            cam.SetOffsets(0f, 0f, 0f, 0f);

            float[,] positions = null;
            Assert.True(cam.Initialize(1, 100, 1, 0f, false, -6f, 6f, 0.5f, -3f, 3f, 0.5f, false, ref positions));
            Assert.NotNull(positions);
            Assert.True(positions.GetLength(0) >= 1);
            Assert.Equal(1f, positions[0, 2]); // first visit of its goniometer position
            for (int i = 0; i < positions.GetLength(0); i++)
                Assert.True(cam.GetPicture());

            Assert.True(cam.Stitching(out float minH, out float minV, out float maxH, out float maxV));
            Assert.InRange(maxH, 1.5f, 2.5f);
            Assert.InRange(maxV, -1.5f, -0.5f);

            Assert.True(cam.PhotometerCorrection(0f, 2000f));
            float[,] lid = null;
            Assert.True(cam.GetLID(ref lid));
            Assert.Equal(25 * 13, lid.Length); // (6 - -6) / 0.5 + 1 by (3 - -3) / 0.5 + 1 points
            float max = 0;
            foreach (float value in lid) max = Math.Max(max, value);
            Assert.InRange(max, 1990f, 2010f); // the camera maximum mapped onto the photometer's

            string pf = Path.Combine(m_Root, "capture.pf");
            Assert.Equal(0, cam.CaptureColorHighDyn(pf, 0.1, 3, 1));
            byte[] head = new byte[4];
            using (FileStream s = File.OpenRead(pf)) s.Read(head, 0, 4);
            Assert.Equal("Typ=", Encoding.ASCII.GetString(head));
        }
        [Fact]
        public void ModulationCorrectionExposesWholePeriods()
        {
            // with correction at 1 Hz every exposure lasts a whole second, so the spot's top saturates flat
            TTILMDJ1 cam = new TTILMDJ1();
            cam.CalibrationFolder = m_Root;
            cam.Id = "CAM1:LENS1";
            float[,] positions = null;
            Assert.True(cam.Initialize(1, 100, 1, 1f, true, -6f, 6f, 0.5f, -3f, 3f, 0.5f, false, ref positions));
            for (int i = 0; i < positions.GetLength(0); i++)
                Assert.True(cam.GetPicture());
            Assert.True(cam.Stitching(out float minH, out float minV, out float maxH, out float maxV));
            Assert.True(cam.PhotometerCorrection(0f, 2000f));
            float[,] lid = null;
            Assert.True(cam.GetLID(ref lid));
            int top = 0;
            foreach (float value in lid) if (value > 1990f) top++;
            Assert.True(top > 4, top + " points at the top");
        }
        [Fact]
        public void FailingCommandEndsTheHelper()
        {
            TTILMDJ1 cam = new TTILMDJ1();
            cam.CalibrationFolder = m_Root;
            cam.Id = "CAM1:NOLENS";                  // no such lens: no camera
            Assert.False(cam.IsConnected);
            Assert.Equal(string.Empty, cam.Id);
            // Initialize needs the camera: the helper fails, ends and closes the pipe
            float[,] positions = null;
            Assert.False(cam.Initialize(1, 100, 1, 0f, false, -6f, 6f, 0.5f, -3f, 3f, 0.5f, false, ref positions));
            Assert.Null(positions);
            Assert.False(cam.ExtensionAvailable);
        }
    }
}
