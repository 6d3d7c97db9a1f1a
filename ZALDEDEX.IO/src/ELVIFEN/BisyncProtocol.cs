/*
 * Frames payloads as DLE STX, the data, DLE ETX and a one-byte check value, and parses replies in
 * the same layout. The check value is the XOR of every payload byte, seeded with DLE ^ ETX. Send
 * waits for a one-byte ACK or NAK, except for payloads that start with 'v'. Receive is the
 * matching reader and checks each framing byte and the check value.
 */
using System;

namespace ZALDEDEX.IO.ELVIFEN
{
	public class BisyncProtocol : IProtocol
	{
		/// <summary>
		/// Number of non-DLE bytes Receive skips before a frame starts: the ninth stray byte
		/// throws.
		/// </summary>
		private const int MaxMissingDLE = 8;
		private const byte 
			STX = 0x02,
			ETX = 0x03,
			ACK = 0x06,
			DLE = 0x10,
			NAK = 0x15,
			WAK = 0x3F;

		public void Send(Link conn, byte[] data)
		{
			// Payload length plus five framing bytes. For example, a payload of {0x41} gives a
			// check byte of 0x10 ^ 0x03 ^ 0x41 = 0x52.
			byte[] b = new byte[data.Length + 5];
			int l = data.Length;

			b[0] = DLE;
			b[1] = STX;
			b[2 + l] = DLE;
			b[3 + l] = ETX;
			b[4 + l] = (byte)(DLE ^ ETX);

			// Copies each payload byte unchanged into the frame and folds it into the check byte
			// in the same statement.
			for (int i = 2; i < l + 2; i++)
				b[4 + l] ^= b[i] = data[i - 2];

			conn.Send(b);

			if (b[2] == 'v') // hack for version string
				return;

			int c = conn.ReceiveByte();

			switch (c)
			{
				case ACK: return;

				case NAK: 
					// it should be rare for this to happen.  I've never seen it
					throw new IOException("BiSync: got NAK");
			}
			
			// For any reply other than ACK or NAK, this reads up to the next DLE and discards two
			// more bytes before throwing with the first reply byte.
			int n;
			do { n = conn.ReceiveByte(); } while (n != DLE);
			if (n == STX)
				do { n = conn.ReceiveByte(); } while (n != DLE);
			
			conn.ReceiveByte();
			conn.ReceiveByte();

			// if we get something other than NAK or ACK, something is wrong
			throw new IOException("BiSync: expected ACK, got " + c.ToString());
		}

		public int Receive(Link conn, byte[] data)
		{
			byte bcc = (byte)(DLE ^ ETX);
			int l = 0;
			int missing_dle = 0;

			// Skips leading noise until the DLE that starts the frame.
			while (conn.ReceiveByte() != DLE)
				if (missing_dle++ >= MaxMissingDLE)
					throw new IOException("DLE expected");

			if (conn.ReceiveByte() != STX) 
				throw new IOException("STX expected");

			byte b;
				
			// The payload ends at the first DLE. If the count reaches data.Length, the call
			// throws, so at most data.Length - 1 bytes are returned.
			while ((b = (byte)conn.ReceiveByte()) != DLE)
			{
				bcc 				^= data[l++] = b;
				if (l >= data.Length)
					throw new IOException("Buffer overrun");
			}

			if (conn.ReceiveByte() != ETX)
				throw new IOException("ETX expected");

			// The received check byte must equal the XOR computed over the payload, the same rule
			// that Send uses.
			if (conn.ReceiveByte() != bcc)
				throw new IOException("BCC Error");

			return l;
		}
	}
}
