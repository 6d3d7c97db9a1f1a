using System;

namespace ZALDEDEX.IO {
	[IsAdapterType]
	public abstract class CAN : AdapterBus<ICAN, CANid>, ICAN {
		/// <summary>
		/// The board URI goes to the bus base and is registered there like any other adapter.
		/// </summary>
		protected CAN(Uri BoardUri) : base(BoardUri) { }

		/// <summary>
		/// The address string must be a decimal integer; int.Parse throws FormatException
		/// otherwise.
		/// </summary>
		public override CANid GetAddressFromString(string addressString) {
			return new CANid(
				addressString
			);
		}

		/// <summary>
		/// The values are bit flags, so a frame can be EXTENDED | REMOTE = 3. STANDARD is 0 and
		/// cannot be tested with HasFlag.
		/// </summary>
		[Flags()]
		public enum FrameType {
			/// <summary>Standardframe mit 11-bit Identifier, nach CAN 2.0A</summary>
			STANDARD = 0,
			/// <summary>Remotetransmitframe mit 11-bit Identifier, nach CAN 2.0A</summary>
			REMOTE = 1,
			/// <summary>Extendedframe mit 29-bit Identifier, nach CAN 2.0B</summary>
			EXTENDED = 2,
			/// <summary>Ist automatisch bei der Empfangsbestätigung immer gesetzt. Bit wird beim API herausgefiltert.</summary>
			STATUS = 128
		}
	}

	/// <summary>
	/// Wraps the numeric CAN identifier; the identifier range is not checked.
	/// </summary>
	public sealed class CANid : IAddress {
		public readonly int id;

		public CANid(int id) {
			this.id = id;
		}

		/// <summary>
		/// Uses the current culture and throws FormatException or OverflowException for invalid
		/// text.
		/// </summary>
		public CANid(string id) : this(int.Parse(id)) { }

		public override string ToString() {
			return id.ToString();
		}
	}
}
