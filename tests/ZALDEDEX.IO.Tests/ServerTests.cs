/*
 * Tests run an SCPI server over raw TCP and a web server over HTTP, both on loopback ports.
 * TestScpi builds a command tree whose handlers either send a reply on the connection or store a
 * voltage on the server instance. Each SCPI test starts Run on a worker task with a cancellation
 * source and talks to it through Peer writes and line reads. It then cancels, sends one more
 * command and waits for Run to return. The web test serves a temporary document root plus one
 * registered responder, then stops the server and deletes that directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZALDEDEX.Net;
using Xunit;

namespace ZALDEDEX.IO.Tests
{
    /// <summary>SCPI server with a small command tree, as an instrument would define it.</summary>
    public class TestScpi : SCPI
    {
        /// <summary>
        /// Written by the VOLT handler and read by VOLT?. Handlers reach it by casting c.SCPI back
        /// to TestScpi.
        /// </summary>
        public double Volt;

        TestScpi(string uri, List<CQ> tree) : base(uri, tree) { }

        public static TestScpi Create(string uri)
        {
            // The tests send both VOLT and VOLTAGE, and both SYST:ERR? and :SYSTEM:ERROR?, so both
            // spellings of a header reach the same handler. FAIL throws so that the server records
            // an execution error.
            return new TestScpi(uri, new List<CQ>
            {
                MN("*IDN?", c => Send(c, "TEST,SCPI,1")),
                MN("SYST", "SYSTEM", new List<CQ> { MN("ERR?", "ERROR?", c => Send(c, ((TestScpi)c.SCPI).GetErrorNext())) }),
                MN<double>("VOLT", "VOLTAGE", c => ((TestScpi)c.SCPI).Volt = (double)c.Param),
                MN("VOLT?", c => Send(c, ((TestScpi)c.SCPI).Volt.ToString(System.Globalization.CultureInfo.InvariantCulture))),
                MN("FAIL", c => throw new InvalidOperationException("broken")),
            });
        }
    }

    public class ServerTests
    {
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void ScpiServerAnswersAndQueuesErrors()
        {
            int port = FreePort();
            var scpi = TestScpi.Create($"TCP://127.0.0.1:{port}");
            scpi.RunCTS = new CancellationTokenSource();
            var run = Task.Run(() => scpi.Run());
            using (var client = new TcpClient("127.0.0.1", port))
            {
                // A missing reply then fails the read after three seconds instead of hanging the
                // test.
                client.ReceiveTimeout = 3000;
                var s = client.GetStream();
                string Ask(string q) { Peer.Write(s, q + "\n"); return Peer.ReadTo(s, "\n"); }
                // Commands without replies are not read back. The pause gives the server time to
                // act and queue any error before the next query.
                void Tell(string c) { Peer.Write(s, c + "\n"); Thread.Sleep(150); }

                Assert.Equal("TEST,SCPI,1", Ask("*idn?"));
                // The semicolon puts two commands on one line, and only the query produces a
                // reply.
                Assert.Equal("2.5", Ask("VOLTAGE 2.5;VOLT?"));
                // VOLT sends nothing back, so the line read here is the *IDN? answer.
                Assert.Equal("TEST,SCPI,1", Ask("VOLT 2.5\n*IDN?"));
                Tell("FOO");
                Tell("VOLT abc");
                Tell("FAIL");
                // Errors come back in the order they were queued: unknown header FOO, then the
                // unparsable "abc", then the exception thrown by FAIL. Once the queue is empty the
                // reply is 0, No Error.
                Assert.StartsWith("-113, \"Undefined SCPI header;1;", Ask("SYST:ERR?"));
                Assert.StartsWith("-101, \"Invalid character;1;", Ask(":SYSTEM:ERROR?"));
                Assert.StartsWith("10, \"Execution error;1;", Ask("SYST:ERR?"));
                Assert.Equal("0, \"No Error;0;0 0\"", Ask("SYST:ERR?"));
                // Still 2.5, because the failed "VOLT abc" left the value unchanged.
                Assert.Equal(2.5, scpi.Volt);
                scpi.RunCTS.Cancel();
                // After cancelling, one more command is sent before waiting for Run to end.
                Tell("*IDN?");
            }
            Assert.True(run.Wait(3000));
        }

        [Fact]
        public void ScpiServerServesTheNextClientAfterOneCloses()
        {
            int port = FreePort();
            var scpi = TestScpi.Create($"TCP://127.0.0.1:{port}");
            scpi.RunCTS = new CancellationTokenSource();
            var run = Task.Run(() => scpi.Run());
            string Ask()
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    client.ReceiveTimeout = 3000;
                    var s = client.GetStream();
                    Peer.Write(s, "*IDN?\n");
                    return Peer.ReadTo(s, "\n");
                }
            }
            Assert.Equal("TEST,SCPI,1", Ask());
            // Run on a task with a timeout, so a server stuck on the closed first client fails the
            // test instead of blocking it.
            var second = Task.Run(() => Ask());
            Assert.True(second.Wait(5000));
            Assert.Equal("TEST,SCPI,1", second.Result);
            scpi.RunCTS.Cancel();
            using (var client = new TcpClient("127.0.0.1", port))
                Peer.Write(client.GetStream(), "*IDN?\n");
            Assert.True(run.Wait(3000));
        }

        [Fact]
        public void WebServerServesFilesAndResponders()
        {
            // A fresh directory per run keeps parallel or repeated runs apart.
            var root = Path.Combine(Path.GetTempPath(), "zaldedex-web-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "index.html"), "<h1>hi</h1>");
            var ws = new WebServer { Prefix = "127.0.0.1", Http = FreePort(), DocumentRoot = root };
            ws.AddResponder((ctx, server) => WebServer.SendString(ctx, "echo " + ctx.Request.QueryString["x"]), new[] { "echo" });
            ws.Run();
            try
            {
                var web = new WebClient();
                var url = $"http://127.0.0.1:{ws.Http}";
                Assert.Equal("<h1>hi</h1>", web.DownloadString(url + "/index.html"));
                Assert.Equal("text/html", web.ResponseHeaders["Content-Type"]);
                Assert.Equal("<h1>hi</h1>", web.DownloadString(url + "/"));
                // The responder is registered under "echo" and still answers a deeper path,
                // reading x from the query string.
                Assert.Equal("echo 5", web.DownloadString(url + "/echo/a?x=5"));
                Assert.Equal("Oh wie schön ist Panama", new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(url + "/AXTest/t"));
                var e = Assert.Throws<WebException>(() => web.DownloadString(url + "/missing.txt"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
            }
            finally
            {
                // Runs even when an assertion fails, so the port is released and the temporary
                // files are removed.
                ws.Stop();
                Directory.Delete(root, true);
            }
        }
    }
}
