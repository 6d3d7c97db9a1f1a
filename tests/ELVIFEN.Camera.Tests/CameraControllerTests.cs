/*
 * Runs CameraController against a short MJPG file written to the temp folder and against a
 * controller with no source, and runs the LaserDetector operator on a drawn image. Between Start
 * and Stop, frames reach subscribers through OnNewFrame. CurrentFrame holds the last frame
 * delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using OpenCvSharp;
using Xunit;

namespace ELVIFEN.Camera.Tests
{
    public class CameraControllerTests
    {
        [Fact]
        public void GrabsFramesOfAVideoFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N") + ".avi");
            // Writes seven 64 x 48 frames whose first channel is 30 i (0 to 180), so each frame
            // can still be told apart after lossy MJPG coding, within 5 levels.
            using (var writer = new VideoWriter(file, FourCC.MJPG, 25, new Size(64, 48)))
            {
                Assert.True(writer.IsOpened());
                for (int i = 0; i < 7; i++)
                    using (var frame = new Mat(48, 64, MatType.CV_8UC3, new Scalar(30 * i, 100, 200)))
                        writer.Write(frame);
            }
            try
            {
                var controller = new CameraController();
                Assert.True(controller.Initialized);
                var frames = new List<Mat>();
                var done = new ManualResetEventSlim();
                // The handler runs off the test thread, so frames is guarded by a lock, and done
                // is set when the seventh frame arrives.
                controller.OnNewFrame += (s, m) => { lock (frames) { frames.Add(m); if (frames.Count == 7) done.Set(); } };
                // The capture source is assigned after subscribing and before Start.
                controller.Capture = new VideoCapture(file);
                controller.Start();
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                // The short pause gives time for any frame beyond the seventh to arrive, which
                // would then show up in the count checked below.
                Thread.Sleep(100);
                controller.Stop();
                lock (frames)
                {
                    // every frame of the file arrives, in order
                    Assert.Equal(7, frames.Count);
                    Assert.Equal(new Size(64, 48), frames[0].Size());
                    // Assert.Same requires CurrentFrame to be the very Mat passed with the last
                    // event, not a copy.
                    Assert.Same(frames[frames.Count - 1], controller.CurrentFrame);
                    for (int i = 0; i < 7; i++)
                        Assert.InRange(frames[i].Get<Vec3b>(10, 10).Item0, 30 * i - 5, 30 * i + 5);
                }
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void NoDeviceGivesNoFrame()
        {
            var controller = new CameraController();
            int raised = 0;
            controller.OnNewFrame += (s, m) => raised++;
            // With no Capture assigned, Start and Stop must raise no OnNewFrame, and CurrentFrame
            // stays null.
            controller.CurrentFrame = null;
            controller.Start();
            Thread.Sleep(100);
            controller.Stop();
            Assert.Equal(0, raised);
            Assert.Null(controller.CurrentFrame);
        }

        [Fact]
        public void LaserDetectorReturnsTheInputImage()
        {
            using (var image = new Mat(40, 40, MatType.CV_8UC3, Scalar.Black))
            {
                Cv2.Circle(image, new Point(20, 20), 3, Scalar.Red, -1);
                // Through the IOperator interface, Run returns a one-element list that holds the
                // input Mat instance itself.
                IOperator op = new LaserDetector();
                List<Mat> result = op.Run(image);
                Assert.Single(result);
                Assert.Same(image, result[0]);
            }
        }
    }
}
