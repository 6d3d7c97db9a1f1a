/*
 * Exception type that carries only a message, distinguished by its type alone.
 */
using System;

namespace ZALDEDEX.IO {
    public class ReadingFormatException : Exception {
		public ReadingFormatException(string message) : base(message) { }
    }
}
