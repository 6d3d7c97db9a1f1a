using Xunit;

namespace SYREREX.Tests
{
    /// <summary>
    /// The camera proxy's answers when its helper SYREREX.DataProcessor.exe (part 008) can't be
    /// started; the exchange with the helper itself is tested with part 008.
    /// </summary>
    public class CameraProxyTests
    {
        [Fact]
        public void WithoutHelperProcessEveryCallAnswersItsDefault()
        {
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(TTILMDJ1).Assembly.Location), "SYREREX.DataProcessor.exe")));
            var cam = new TTILMDJ1();
            Assert.False(cam.ExtensionAvailable);
            Assert.False(cam.IsConnected);
            Assert.Equal(string.Empty, cam.CalibrationFolder);
            cam.MarginLeft = 3f;
            Assert.Equal(0f, cam.MarginLeft);
            Assert.Empty(cam.GetAvailableIDs());
            Assert.Equal(-99, cam.CaptureColorHighDyn("x.pf", 10));
            Assert.False(cam.GridFinalize(out float minH, out float minV, out float maxH, out float maxV));
            Assert.Equal(0f, minH + minV + maxH + maxV);
            Assert.False(cam.PhotometerCorrection(1f, 2f));
            float[,] lid = null;
            Assert.False(cam.GridStitching(ref lid));
            Assert.Equal(0, lid.Length);
        }
    }
}
