// Test peer standing in for a text instrument on the GPIB bus: every message the driver writes
// goes to Answer, whose non-null reply is the device's next output; a device that talks without
// being asked (colour meter, retrometer) gives a fresh message from Talk on every read.
using System;
using System.Collections.Generic;
using System.Text;
using GPIBBus;

namespace TORDAVAN.ZensaVik.Tests.Peers
{
    public class TextDevice : IGPIBDevice
    {
        private readonly Func<string, string> m_Answer;
        private readonly Func<string> m_Talk;
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private string m_Reply;
        public readonly List<string> Received = new List<string>();

        public TextDevice(Func<string, string> answer, Func<string> talk = null)
        {
            m_Answer = answer;
            m_Talk = talk;
        }

        public void Write(byte[] message)
        {
            string text = Latin1.GetString(message);   // byte commands keep their values
            lock (Received) Received.Add(text);
            string reply = m_Answer(text.TrimEnd('\r', '\n'));
            if (reply != null) m_Reply = reply;
        }

        public byte[] Read()
        {
            string reply = m_Reply ?? m_Talk?.Invoke();
            m_Reply = null;
            return reply == null ? null : Encoding.ASCII.GetBytes(reply);
        }

        public void Clear() => m_Reply = null;
        public void Local() { }
    }
}
