using System;
using System.Collections.Generic;
using System.Text;

namespace ZALDEDEX.IO.Tests
{
    /// <summary>
    /// A device on the simulated GPIB bus: gets writes, trigger, clear, local, remote; what it
    /// queues in Out is what the controller reads.
    /// </summary>
    public class SimGpibDevice
    {
        public readonly Queue<byte[]> Out = new Queue<byte[]>();
        public readonly List<string> Events = new List<string>();
        public virtual void OnWrite(byte[] data) { lock (Events) Events.Add("W:" + Encoding.ASCII.GetString(data)); }
        public virtual void OnTrigger() { lock (Events) Events.Add("T"); }
        public virtual void OnOther(char op) { lock (Events) Events.Add(op.ToString()); }
        public void Answer(string s) => Out.Enqueue(Encoding.ASCII.GetBytes(s));
    }

    /// <summary>
    /// GPIB bus simulator for the NI-488.2 stand-in: a peer on 127.0.0.1 speaking its frame
    /// protocol; board 0 is pointed at it through NI4882_SIM.
    /// </summary>
    public sealed class GpibSim : IDisposable
    {
        readonly Peer peer;

        public GpibSim(Dictionary<int, SimGpibDevice> devices)
        {
            peer = new Peer((s, p) =>
            {
                while (true)
                {
                    var head = Peer.ReadExactly(s, 7);
                    var payload = Peer.ReadExactly(s, BitConverter.ToInt32(head, 3));
                    byte status = 0;
                    byte[] data = new byte[0];
                    lock (devices)
                    {
                        if (!devices.TryGetValue(head[1], out var d))
                            status = 1;
                        else switch ((char)head[0])
                            {
                                case 'W': d.OnWrite(payload); break;
                                case 'T': d.OnTrigger(); break;
                                case 'R':
                                    if (d.Out.Count > 0) data = d.Out.Dequeue();
                                    else status = 2;
                                    break;
                                default: d.OnOther((char)head[0]); break;
                            }
                    }
                    var reply = new byte[5 + data.Length];
                    reply[0] = status;
                    BitConverter.GetBytes(data.Length).CopyTo(reply, 1);
                    data.CopyTo(reply, 5);
                    Peer.Write(s, reply);
                }
            });
            Environment.SetEnvironmentVariable("NI4882_SIM", "127.0.0.1:" + peer.Port);
        }

        public void Dispose() => peer.Dispose();
    }
}
