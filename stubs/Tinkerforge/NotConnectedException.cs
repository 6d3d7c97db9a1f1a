// Stand-in for the Tinkerforge C# API bindings: the exception for calls without a connection.
namespace Tinkerforge
{
    public class NotConnectedException : TinkerforgeException
    {
        public NotConnectedException() : base("Not connected") { }
    }
}
