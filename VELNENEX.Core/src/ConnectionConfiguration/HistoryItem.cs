/*
 * Stores one remembered host and port together with the time it was used; the two-argument
 * constructor stamps the local current time. EqualsExceptTime compares the port and the host text
 * case-sensitively, ignoring the time, so "example" and "Example" count as different hosts.
 * ToString gives text such as "example:5432".
 */
using System;

namespace VELNENEX.Core.ConnectionConfiguration
{
    public struct HistoryItem
    {
        public HistoryItem(string host, int port) : this(host, port, DateTime.Now)
        {
        }

        public HistoryItem(string host, int port, DateTime time)
        {
            Host = host;
            Port = port;
            Time = time;
        }

        public string Host { get; }

        public int Port { get; }

        public DateTime Time { get; }

        public override string ToString()
        {
            return $"{Host}:{Port}";
        }

        public bool EqualsExceptTime(HistoryItem other)
        {
            return string.Equals(Host, other.Host, StringComparison.InvariantCulture) && Port == other.Port;
        }
    }
}
