/*
 * Runs WinForms controls inside a shown form and checks what they display or serve. Pump and
 * FreePort are also used by other test classes. Pump runs the message loop until a condition holds
 * or a timeout passes. FreePort asks the OS for a loopback port that is free at that moment. Each
 * test adds its control to a form and shows it before use, since timers and events only fire while
 * messages are dispatched.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace SYREREX.Tests
{
    public class WinFormsTests
    {
        /// <summary>
        /// Timer ticks and posted callbacks run only when messages are dispatched, so waiting for
        /// them on the UI thread needs pumping, not plain sleeping.
        /// </summary>
        internal static void Pump(Func<bool> until, int timeoutMs)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            // Returns at once if until already holds; otherwise it polls every 10 ms and returns
            // silently on timeout, leaving the caller to assert the outcome.
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        internal static int FreePort()
        {
            // Port 0 makes the OS pick a free port; the listener stops at once, so the port is
            // only likely to be still free when it is used.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void AOControlOpensWithItsDefaultPropertyAnswers()
        {
            using (var form = new Form())
            {
                var ctl = new AOControl();
                form.Controls.Add(ctl);
                ctl.Controls.Add(new TextBox());
                form.Show();
                Application.DoEvents();
                Assert.True(ctl.IsHandleCreated);
                Assert.Empty(ctl.Properties);
                // With no properties, GetProperty on any name yields the fixed default 12.4f and
                // sets LastError to NA10.
                Assert.Equal(12.4f, ctl.GetProperty("any"));
                Assert.Equal(ErrCode.NA10, ctl.LastError);
                // ThrowException is not supported on this control and throws
                // NotImplementedException.
                Assert.Throws<NotImplementedException>(() => ctl.ThrowException("x", ErrCode.Arg));
            }
        }

        [Fact]
        public void SegmentDisplayShowsTheValue()
        {
            using (var form = new Form())
            {
                var display = new SegmentDisplay();
                form.Controls.Add(display);
                form.Show();
                display.Digits = 5;
                display.FixedDecimal = 2;
                display.Value = -12.5f;
                display.Unit = ZALDEDEX.WinForms.Units.cdm2;
                display.ColorScheme = ColorScheme.Green;
                // The wrapper hosts the display as its first child control, whose texts show the
                // formatted result.
                var lcd = (ZALDEDEX.WinForms.LCDValue)display.Controls[0];
                // Five digits with two fixed decimals turn −12.5 into "-12.50".
                Assert.Equal("-12.50", lcd.DisplayText);
                Assert.Equal("cd/m²", lcd.UnitText);

                // does not fit in 5 digits with 2 decimals: exponent form, or dashes without one
                display.Value = 123456f;
                // 123456 needs six integer digits, more than five allow, and with no exponent form
                // the display shows dashes.
                Assert.Equal(" -----", lcd.DisplayText);
                display.ShowExponent = Exponent.OneDigit;
                display.FixedDecimal = -1;
                // With a one-digit exponent and free decimals, 123456 becomes 1.235E5, rounded to
                // fill the digits.
                Assert.Equal(" 1.235E5", lcd.DisplayText);
                display.ShowSign = ZALDEDEX.WinForms.SignDrawing.Always;
                display.ShowExponent = Exponent.OneDigitWithSign;
                display.Value = 0.5f;
                // The sign is always shown; 0.5 fits without an exponent and is padded with
                // decimals to "+0.5000".
                Assert.Equal("+0.5000", lcd.DisplayText);

                using (var bmp = new Bitmap(display.Width, display.Height))
                {
                    display.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                    Assert.NotEqual(bmp.GetPixel(0, 0).ToArgb(), Color.Lime.ToArgb());
                }
            }
        }

        [Fact]
        public void WebControlServesTheTestResponder()
        {
            using (var form = new Form())
            {
                var web = new WebControl();
                form.Controls.Add(web);
                form.Show();
                // A unique temporary directory serves as the document root and is deleted in
                // finally.
                string root = Path.Combine(Path.GetTempPath(), "syrerex-web-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(root);
                File.WriteAllText(Path.Combine(root, "a.txt"), "static file");
                web.Prefix = "127.0.0.1";
                web.HttpPort = FreePort();
                web.HttpsPort = 0;
                web.DocumentRoot = root;
                // The handler receives the query keys and values by ref and sets the response
                // text; here it joins them to echo what the server parsed.
                web.VBAXTestResponse += (ref string[] keys, ref string[] values, ref string response) =>
                    response = string.Join(",", keys) + "=" + string.Join(",", values);
                web.Run();
                try
                {
                    using (var client = new WebClient())
                    {
                        // The query a=1&b=x&a=2 arrives as keys a,b and values 1,x: the repeated
                        // key a appears once, with its first value.
                        Assert.Equal("a,b=1,x", client.DownloadString($"http://127.0.0.1:{web.HttpPort}/AXTest/?a=1&b=x&a=2"));
                        // Paths outside /AXTest/ are served as files from DocumentRoot.
                        Assert.Equal("static file", client.DownloadString($"http://127.0.0.1:{web.HttpPort}/a.txt"));
                    }
                }
                finally
                {
                    // Stopping in finally frees the port even when a download fails.
                    web.Stop();
                    Directory.Delete(root, true);
                }
            }
        }

        [Fact]
        public void DeviceControlConnectsItsDevice()
        {
            using (var form = new Form())
            {
                var ctl = new DeviceControl();
                form.Controls.Add(ctl);
                form.Show();
                ctl.Device = new Device(Device.CreateELVIFENDeviceByName("GenericDevice"));
                // Connect passes the address to the device the control holds, so Device must be
                // set first.
                ctl.Connect("FNGEN:?Offset=3.25");
                Assert.Equal(ZALDEDEX.IO.ConnectionState.Connected, ctl.Device.GetProperty("ConnectionState"));
                // The FNGEN source answers its Offset parameter as text.
                Assert.Equal("3.25", ctl.Device.ELVIFEN42Device.GetDataGeneric().DataObj);
                ctl.Disconnect();
                Assert.Equal(ZALDEDEX.IO.ConnectionState.Disconnected, ctl.Device.GetProperty("ConnectionState"));
            }
        }

        [Fact]
        public void WFCDeviceRefreshesTheDeviceValueByItsTimer()
        {
            using (var form = new Form())
            {
                var wfc = new Forms.WFCDevice();
                form.Controls.Add(wfc);
                form.Show();
                var device = new Device(Device.CreateELVIFENDeviceByName("GenericDevice"));
                device.Connect("FNGEN:?Offset=12.5");
                wfc.Device = device;
                wfc.Title = "Generic";
                wfc.TimerInterval = 20;
                wfc.DataInterval = 0;
                Reading got = null;
                // DataAvailable hands each new reading to the handler.
                wfc.DataAvailable += r => got = r;
                wfc.TimerEnabled = true;
                // Pumping lets the form's 20 ms timer poll the device until a reading arrives or 5
                // s pass.
                Pump(() => got != null, 5000);
                wfc.TimerEnabled = false;
                Assert.NotNull(got);
                Assert.Equal("12.5", got.GetProperty("Data"));
                var view = (ZALDEDEX.WinForms.IOCVTextOnly)wfc.Controls[0];
                Assert.Equal("12.5", view.ValueText);
                Assert.Equal("Generic", view.Title);

                // no readings are passed on once the device is disconnected
                device.Disconnect();
                got = null;
                // Asking the view to refresh directly must not bypass that rule; 200 ms of pumping
                // gives any callback time to run.
                view.RefreshData();
                Pump(() => got != null, 200);
                Assert.Null(got);
            }
        }
    }
}
