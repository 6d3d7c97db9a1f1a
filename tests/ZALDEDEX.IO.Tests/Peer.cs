/*
 * Provides the loopback test peer. A listener thread accepts clients and starts one background
 * handler thread per client, passing it the stream and the Peer so it can record lines in the
 * shared Received log. Lines builds a line-oriented peer on top, and the static ReadTo,
 * ReadExactly and Write helpers serve the handlers in the test classes. Dispose stops the
 * listener, which ends the accept loop, and closes each accepted client, which ends its handler's
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZALDEDEX.IO.Tests
{
    /// <summary>
    /// A TCP peer on 127.0.0.1 (free port) that runs a handler for each accepted client on a
    /// background thread. Reads time out after 5 s; Dispose stops it.
    /// </summary>
    public sealed class Peer : IDisposable
    {
        readonly TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();
        public int Port { get; }
        public readonly List<string> Received = new List<string>();

        public Peer(Action<NetworkStream, Peer> handler)
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.AcceptTcpClient();
                        // A handler blocked on a silent client gets an exception after 5 s, which
                        // ends its thread.
                        c.ReceiveTimeout = 5000;
                        lock (clients) clients.Add(c);
                        new Thread(() =>
                        {
                            // Handler exceptions, including timeouts, closed streams and failed
                            // assertions, are swallowed and the client is closed. A failing
                            // assertion inside a handler therefore shows up in the test only as a
                            // missing reply.
                            try { handler(c.GetStream(), this); }
                            catch (Exception) { }
                            finally { c.Close(); }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Handler threads write the log while the test thread reads it, so both overloads lock
        /// Received.
        /// </summary>
        public void Log(string s) { lock (Received) Received.Add(s); }

        public string[] Log() { lock (Received) return Received.ToArray(); }

        /// <summary>The log once its last entry is last (waits up to 2 s for the peer thread).</summary>
        public string[] LogEndingWith(string last)
        {
            // Polls every 20 ms, at most 100 times, and returns the log even if last never
            // arrives.
            for (int i = 0; i < 100 && Log().LastOrDefault() != last; i++) Thread.Sleep(20);
            return Log();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients) foreach (var c in clients) c.Close();
        }

        /// <summary>
        /// Peer that reads text up to eol and answers each line with reply(line) (null: no answer).
        /// </summary>
        public static Peer Lines(string eol, Func<string, string> reply)
        {
            return new Peer((s, p) =>
            {
                while (true)
                {
                    var line = ReadTo(s, eol);
                    // null means the client closed before a full line arrived, which ends this
                    // handler.
                    if (line == null) return;
                    p.Log(line);
                    var r = reply(line);
                    if (r != null) Write(s, r);
                }
            });
        }

        public static string ReadTo(Stream s, string eol)
        {
            var sb = new StringBuilder();
            // Takes bytes one by one as chars and returns null at end of stream. It strips the
            // terminator, so "A\r" with eol "\r" yields "A".
            while (!sb.ToString().EndsWith(eol))
            {
                int b = s.ReadByte();
                if (b < 0) return null;
                sb.Append((char)b);
            }
            return sb.ToString(0, sb.Length - eol.Length);
        }

        public static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                // A stream that ends before n bytes arrive throws EndOfStreamException, ending the
                // handler.
                if (r <= 0) throw new EndOfStreamException();
                got += r;
            }
            return buf;
        }

        public static void Write(Stream s, string text) => Write(s, Encoding.ASCII.GetBytes(text));

        public static void Write(Stream s, byte[] b) => s.Write(b, 0, b.Length);
    }
}
