/*
 * Exposes the URI and the underlying Socket of a socket-based adapter.
 */
using System;
using System.Net.Sockets;

namespace ZALDEDEX.IO {
	public interface ISocketAdapter {
		Uri Uri { get; }
		Socket Socket { get; }
	}
}
