namespace ZALDEDEX.IO.Wyler {
	/// <summary>
	/// Opcodes of the Wyler sensor telegram (one hex digit in the telegram).
	/// The numeric values are not known from the code; these are assumed.
	/// </summary>
	public enum Opcode : byte {
		ReadId = 1,
		ReadSnAndAddr = 2,
		ReadAngle = 3,
		ReadEEPROM = 4
	}
}
