using OpenCvSharp;
using Xunit;

namespace ELVIFEN.Camera.Tests
{
    public class CameraControllerTests
    {
        [Fact]
        public void Smoke()
        {
            using (var m = new Mat(4, 4, MatType.CV_8UC1, new Scalar(3)))
                Assert.Equal(3, m.Get<byte>(1, 1));
        }
    }
}
