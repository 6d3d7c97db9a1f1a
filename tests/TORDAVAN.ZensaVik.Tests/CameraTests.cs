/*
 * Tests two camera classes. LABSoftCamera reads a light distribution, given as a delegate on
 * LabSoftServer, over a grid that an ini file in a temporary CAM/LENS tree describes.
 * LIDCheckerCamera talks over loopback TCP to LidCheckerPeer, whose background thread accepts one
 * client and buffers ASCII input until a known command has all its fields. The peer records each
 * command and answers with a fixed header line or with the raw bytes of a float image. The tests
 * check the parsed image info, the values, and the exact command text the camera sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ELVIFEN.TechnoTeam.LabSoftWrapper;
using TORDAVAN.ZensaVik;
using TORDAVAN.ZensaVik.TechnoTeam;
using Xunit;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>
    /// LABSoftCamera over the LabSoft stand-in, LIDCheckerCamera against a TCP peer
    /// speaking the LID-Checker server's text protocol.
    /// </summary>
    public class CameraTests
    {
        [Fact]
        public void LabSoftCameraCapturesTheLidOfTheScene()
        {
            // A fresh GUID name keeps runs from sharing or deleting each other's folder.
            string root = Path.Combine(Path.GetTempPath(), "labsoft_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "CAM", "LENS"));
            // The grid spans H -4..4 over 9 columns and V 2..-2 over 5 lines, with V falling from
            // top to bottom; the "Half" check below expects parameter set 1 to give half the
            // values.
            File.WriteAllText(Path.Combine(root, "CAM", "LENS", "lid2.ini"),
                "[Camera]\nXFrom=-4\nXTo=4\nYFrom=2\nYTo=-2\nColumns=9\nLines=5\n[LID]\nName0=Default\nName1=Half\nFactor1=2\n");
            // The delegate is static and shared, so the finally block must reset it. For example,
            // H -4, V 2 gives 100 - 40 + 2 = 62, and H 4, V -2 gives 138.
            LabSoftServer.LightDistribution = (h, v) => 100 + 10 * h + v;   // cd
            try
            {
                // No LENS folder named "NONE" exists under root, so Connect fails.
                LABSoftCamera missing = new LABSoftCamera("CAM", "NONE", root);
                Assert.False(missing.Connect());

                LABSoftCamera camera = new LABSoftCamera("CAM", "LENS", root);
                // Before Connect, _GetLID returns null and leaves an invalid ImageInfo.
                Assert.Null(camera._GetLID(1, 3, 1, out ImageInfo none));   // not connected
                Assert.False(none.IsValid());
                Assert.True(camera.Connect());
                Assert.True(camera.IsConnected);

                float[] lid = camera._GetLID(1f, 3f, 1, out ImageInfo info);
                Assert.True(info.IsValid());
                Assert.Equal(9, info.Columns);
                Assert.Equal(5, info.Lines);
                Assert.Equal(-4f, info.Left);
                Assert.Equal(2f, info.Top);
                // 8 degrees across 9 columns gives 8 / (9 - 1) = 1 per column.
                Assert.Equal(1f, info.ColumnResolution);
                // lines from the top: the first value is at H -4 / V 2, the last at H 4 / V -2
                Assert.Equal(62f, lid[0], 1);
                Assert.Equal(138f, lid[lid.Length - 1], 1);

                var image = camera.CaptureHDRLuminanceImage(1f, 3f, 1);
                // Index 4 of 9 columns and 2 of 5 lines is H 0, V 0, which gives 100.
                Assert.Equal(100.0, image.Values[4, 2, 0], 1);               // image centre
                string pf = Path.Combine(root, "last.pf");
                // The file lands inside root, so the recursive delete removes it.
                Assert.True(camera.SaveCapturedLuminanceOrColorImage(pf));
                Assert.True(File.Exists(pf));
                camera.Close();

                // The fourth argument picks the set by name: Name1=Half, so its first value is
                // expected at 62 / 2 = 31.
                LABSoftCamera half = new LABSoftCamera("CAM", "LENS", root, "Half");   // parameter set 1
                Assert.True(half.Connect());
                Assert.Equal(31f, half._GetLID(1f, 3f, 1, out info)[0], 1);
                half.Close();
            }
            finally
            {
                LabSoftServer.LightDistribution = null;
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// LID-Checker server: commands are "name:" plus fields each ended by ':', answers are
        /// lines; an image follows its header line as little-endian floats.
        /// </summary>
        private class LidCheckerPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which Port reads back once the listener
            /// has started.
            /// </summary>
            private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread m_Thread;
            /// <summary>
            /// The serving thread and the test both lock this list while they touch it.
            /// </summary>
            public readonly List<string> Commands = new List<string>();
            public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;

            public LidCheckerPeer(float[] image)
            {
                m_Listener.Start();
                // As a background thread, it cannot keep the process alive while blocked in Accept
                // or Read.
                m_Thread = new Thread(() => Serve(image)) { IsBackground = true };
                m_Thread.Start();
            }

            /// <summary>
            /// Number of ':'-terminated fields after the name. A command is complete once it holds
            /// fields + 1 colons, e.g. "tCapLIDImage: 1: 0.005: 4: 3: 1:" has 6.
            /// </summary>
            private static readonly Dictionary<string, int> Fields = new Dictionary<string, int>
            {
                { "tSendLIDImageInfo", 0 }, { "tCapLIDImage", 5 }, { "tSendLIDImage", 0 },
                { "tSendLumImageInfo", 0 }, { "tCapLumImage", 5 }, { "tSendLumImage", 0 },
            };

            /// <summary>
            /// Serves a single client and returns when a Read gives 0, which happens when the
            /// client closes the connection.
            /// </summary>
            private void Serve(float[] image)
            {
                using (TcpClient client = m_Listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StringBuilder pending = new StringBuilder();
                    byte[] buffer = new byte[256];
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // TCP can split one command across reads, so text piles up here until it
                        // forms a whole command.
                        pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        string text = pending.ToString();
                        int colon = text.IndexOf(':');
                        if (colon < 0 || !Fields.TryGetValue(text.Substring(0, colon), out int fields)
                            || text.Split(':').Length - 1 < fields + 1)
                            continue;
                        // The buffer is cleared only after a complete command has been taken from
                        // it.
                        pending.Clear();
                        lock (Commands) Commands.Add(text);
                        string name = text.Substring(0, colon);
                        if (name == "tSendLIDImageInfo")
                            Send(stream, "LIDImageInfo;float;2;3;-10,5;10,5;5;-5\n");
                        else if (name == "tSendLumImageInfo")
                            Send(stream, "LumImageInfo;float;3;2\n");
                        else if (name == "tCapLIDImage")
                            Send(stream, "CapLIDImage\n");
                        else if (name == "tCapLumImage")
                            Send(stream, "CapLumImage\n");
                        else
                        {
                            // The two remaining names, tSendLIDImage and tSendLumImage, both get
                            // "Image" and then the same floats, 4 bytes each: 6 floats make 24
                            // bytes.
                            Send(stream, "Image\n");
                            byte[] data = new byte[image.Length * 4];
                            // BlockCopy copies the floats' bytes in the machine's own byte order.
                            Buffer.BlockCopy(image, 0, data, 0, data.Length);
                            stream.Write(data, 0, data.Length);
                        }
                    }
                }
            }

            private static void Send(Stream stream, string line)
            {
                byte[] data = Encoding.ASCII.GetBytes(line);
                stream.Write(data, 0, data.Length);
            }

            public void Dispose()
            {
                // Stopping the listener frees the port; the thread itself is not joined.
                m_Listener.Stop();
            }
        }

        [Fact]
        public void LidCheckerCameraReadsInfoCapturesAndReadsTheImage()
        {
            // Six values fit both headers: 2 lines by 3 columns and 3 columns by 2 lines.
            float[] image = { 1.5f, 2.5f, 10f, 20f, 30f, 40f };
            using (LidCheckerPeer peer = new LidCheckerPeer(image))
            {
                LIDCheckerCamera camera = new LIDCheckerCamera("127.0.0.1", peer.Port);
                Assert.True(camera.Connect());
                float[] lid = camera._GetLID(4f, 3f, 0, out ImageInfo info);
                Assert.Equal(image, lid);
                Assert.Equal(2, info.Lines);
                Assert.Equal(3, info.Columns);
                Assert.Equal(-10.5f, info.Left);   // a decimal comma is read as a point
                Assert.Equal(-5f, info.Bottom);

                // the luminance info names columns before lines, and the bounds are pixel indices
                float[] lum = camera._GetLUM(out ImageInfo lumInfo);
                Assert.Equal(image, lum);
                Assert.Equal(2, lumInfo.Lines);
                Assert.Equal(3, lumInfo.Columns);
                Assert.Equal(2f, lumInfo.Right);
                camera.Close();

                lock (peer.Commands)
                {
                    // shots below 1 are sent as 1; exposure from 0.005 s up to the maximum
                    Assert.Equal(string.Format("tCapLIDImage: 1: {0}: 4: 3: 1:", 0.005f), peer.Commands[1]);
                    // Six fits one info, one capture and one image request for each of the two
                    // images.
                    Assert.Equal(6, peer.Commands.Count);
                }
            }
        }

        [Fact]
        public void LidCheckerCameraWithoutServer()
        {
            // The listener is opened only to get a free port and is closed again at once, so
            // nothing is listening on that port and Connect is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            LIDCheckerCamera camera = new LIDCheckerCamera("127.0.0.1", port);
            Assert.False(camera.Connect());
            // As with LABSoftCamera, an unconnected camera returns null and an invalid ImageInfo.
            Assert.Null(camera._GetLID(4f, 3f, 1, out ImageInfo info));
            Assert.False(info.IsValid());
        }
    }
}
