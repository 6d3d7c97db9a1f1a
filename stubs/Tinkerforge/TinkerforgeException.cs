// Stand-in for the Tinkerforge C# API bindings: base of the binding's exceptions.
using System;

namespace Tinkerforge
{
    public class TinkerforgeException : Exception
    {
        public TinkerforgeException(string message) : base(message) { }
    }
}
