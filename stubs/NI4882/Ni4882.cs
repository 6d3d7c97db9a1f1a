// Stand-in for the NI-488.2 GPIB driver library (the vendor's C API: ibdev, ibwrt, ibrd, ibtrg,
// ibclr, ibloc, ibonl, ibtmo, EnableRemote, ThreadIbsta/Iberr/Ibcnt), which can't be had here.
// Only the functions the ZALDEDEX.IO GPIB adapter calls. Instead of a GPIB board it talks to a
// bus simulator over TCP: board n is the endpoint in the environment variable NI4882_SIM
// ("host:port") with port + n. Every call sends one frame [op][pad][sad][len:int32 LE][payload]
// and gets one reply [status][len:int32 LE][data]; ops: 'W' write, 'R' read (payload = max count),
// 'T' trigger, 'C' clear, 'L' go to local, 'E' remote enable; status 0 ok, 1 no listener,
// 2 nothing to read (timeout).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace NI4882
{
    public static class Ni4882
    {
        public const int ERR = 0x8000, TIMO = 0x4000, END = 0x2000, CMPL = 0x0100;
        public const int EDVR = 0, ENOL = 2, EARG = 4, EABO = 6;
        /// <summary>Timeout codes TNONE..T1000s and their length in ms.</summary>
        public static readonly int[] TimeoutMs = { 0, 1, 1, 1, 1, 1, 3, 10, 30, 100, 300, 1000, 3000, 10000, 30000, 100000, 300000, 1000000 };

        [ThreadStatic] static int ibsta, iberr, ibcnt;
        public static int ThreadIbsta() => ibsta;
        public static int ThreadIberr() => iberr;
        public static int ThreadIbcnt() => ibcnt;

        class Board
        {
            public string EndPoint;
            public TcpClient Client;
            public NetworkStream Stream;
            public int Users;
        }

        class Dev
        {
            public int Board, Pad, Sad, Tmo;
            public Queue<byte> Pending = new Queue<byte>();
        }

        static readonly object sync = new object();
        static readonly Dictionary<int, Board> boards = new Dictionary<int, Board>();
        static readonly Dictionary<short, Dev> devs = new Dictionary<short, Dev>();
        static short nextUd = 1;

        static int Done(int sta, int err = 0, int cnt = 0)
        {
            ibsta = sta | CMPL;
            iberr = err;
            ibcnt = cnt;
            return ibsta;
        }

        static string EndPointOf(int board)
        {
            var sim = Environment.GetEnvironmentVariable("NI4882_SIM");
            if (string.IsNullOrEmpty(sim)) return null;
            int n = sim.LastIndexOf(':');
            return sim.Substring(0, n) + ":" + (int.Parse(sim.Substring(n + 1)) + board);
        }

        /// <summary>Opens a device descriptor; -1 if the board can't be reached.</summary>
        public static short ibdev(int boardID, int pad, int sad, int tmo, int eot, int eos)
        {
            lock (sync)
            {
                var ep = EndPointOf(boardID);
                if (ep == null || pad < 0 || pad > 30 || tmo < 0 || tmo >= TimeoutMs.Length)
                {
                    Done(ERR, ep == null ? EDVR : EARG);
                    return -1;
                }
                if (!boards.TryGetValue(boardID, out var b) || b.EndPoint != ep || b.Client == null)
                {
                    b?.Client?.Close();
                    b = new Board { EndPoint = ep };
                    try
                    {
                        int n = ep.LastIndexOf(':');
                        b.Client = new TcpClient();
                        b.Client.Connect(ep.Substring(0, n), int.Parse(ep.Substring(n + 1)));
                        b.Stream = b.Client.GetStream();
                    }
                    catch (Exception)
                    {
                        Done(ERR, EDVR);
                        return -1;
                    }
                    boards[boardID] = b;
                }
                b.Users++;
                short ud = nextUd++;
                devs[ud] = new Dev { Board = boardID, Pad = pad, Sad = sad, Tmo = tmo };
                Done(0);
                return ud;
            }
        }

        static int Call(short ud, char op, byte[] payload, out byte[] data)
        {
            data = null;
            if (!devs.TryGetValue(ud, out var d)) return Done(ERR, EDVR);
            var b = boards[d.Board];
            var frame = new byte[7 + payload.Length];
            frame[0] = (byte)op;
            frame[1] = (byte)d.Pad;
            frame[2] = (byte)d.Sad;
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 3);
            payload.CopyTo(frame, 7);
            try
            {
                b.Client.ReceiveTimeout = d.Tmo == 0 ? 0 : Math.Max(TimeoutMs[d.Tmo], 1);
                b.Stream.Write(frame, 0, frame.Length);
                var head = ReadExactly(b.Stream, 5);
                data = ReadExactly(b.Stream, BitConverter.ToInt32(head, 1));
                switch (head[0])
                {
                    case 0: return Done(0);
                    case 1: return Done(ERR, ENOL);
                    default: return Done(ERR | TIMO, EABO);
                }
            }
            catch (IOException)
            {
                // the simulator didn't answer in time or went away: the board is unusable now
                b.Client.Close();
                b.Client = null;
                return Done(ERR | TIMO, EABO);
            }
        }

        static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) throw new IOException("GPIB simulator closed the connection");
                got += r;
            }
            return buf;
        }

        public static int ibwrt(short ud, byte[] buf, int count)
        {
            lock (sync)
            {
                var p = new byte[count];
                Array.Copy(buf, p, count);
                int sta = Call(ud, 'W', p, out _);
                if ((sta & ERR) == 0) ibcnt = count;
                return sta;
            }
        }

        /// <summary>
        /// Reads up to count bytes of the device's message; what doesn't fit stays for the next
        /// ibrd. END is set with the last byte of a message.
        /// </summary>
        public static int ibrd(short ud, byte[] buf, int count)
        {
            lock (sync)
            {
                if (!devs.TryGetValue(ud, out var d)) return Done(ERR, EDVR);
                if (d.Pending.Count == 0)
                {
                    int sta = Call(ud, 'R', BitConverter.GetBytes(count), out var data);
                    if ((sta & ERR) != 0) return sta;
                    foreach (var x in data) d.Pending.Enqueue(x);
                }
                int n = 0;
                while (n < count && d.Pending.Count > 0) buf[n++] = d.Pending.Dequeue();
                return Done(d.Pending.Count == 0 ? END : 0, 0, n);
            }
        }

        public static int ibtrg(short ud) { lock (sync) return Call(ud, 'T', new byte[0], out _); }
        public static int ibclr(short ud)
        {
            lock (sync)
            {
                if (devs.TryGetValue(ud, out var d)) d.Pending.Clear();
                return Call(ud, 'C', new byte[0], out _);
            }
        }
        public static int ibloc(short ud) { lock (sync) return Call(ud, 'L', new byte[0], out _); }

        /// <summary>Puts the devices (Addr4882_t: pad | sad &lt;&lt; 8) of a board into remote state.</summary>
        public static void EnableRemote(int boardID, short[] addressList)
        {
            lock (sync)
            {
                foreach (var a in addressList)
                {
                    foreach (var kv in devs)
                    {
                        if (kv.Value.Board == boardID && kv.Value.Pad == (a & 0xFF) && kv.Value.Sad == (a >> 8))
                        {
                            Call(kv.Key, 'E', new byte[0], out _);
                            break;
                        }
                    }
                }
            }
        }

        public static int ibtmo(short ud, int v)
        {
            lock (sync)
            {
                if (!devs.TryGetValue(ud, out var d) || v < 0 || v >= TimeoutMs.Length) return Done(ERR, EARG);
                d.Tmo = v;
                return Done(0);
            }
        }

        /// <summary>ibonl(ud, 0) closes the descriptor; the board connection goes with its last device.</summary>
        public static int ibonl(short ud, int v)
        {
            lock (sync)
            {
                if (!devs.TryGetValue(ud, out var d)) return Done(ERR, EDVR);
                if (v == 0)
                {
                    devs.Remove(ud);
                    var b = boards[d.Board];
                    if (--b.Users <= 0)
                    {
                        b.Client?.Close();
                        boards.Remove(d.Board);
                    }
                }
                return Done(0);
            }
        }
    }
}
