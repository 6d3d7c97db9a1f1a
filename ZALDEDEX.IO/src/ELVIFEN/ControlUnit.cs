/*
 * Talks to the control unit over GPIB. Reading triggers the device and takes one status byte,
 * which Data splits into mode, telecontrol, end-switch and power flags. Relay outputs are set by
 * writing 0x40 combined with a 4-bit mask. The mask is also cached locally, so reading RelayStatus
 * returns the last written value and does not query the device.
 */
using System;

namespace ZALDEDEX.IO.ELVIFEN
{
	/// <summary>
	/// Control Unit.
	/// </summary>
	public class ControlUnit: Device<ControlUnit.Data, IGPIB>, IRelayComponent
	{
		
		public new class Data: ResponseData<byte>
		{
			/// <summary>
			/// The low two bits are the mode: 1 is Auto, 2 is Stop and 3 is Manual. The power flags
			/// are true when their bit is clear.
			/// </summary>
			public bool AutoSwitch => (Data & 3) == 1;

            public bool StopSwitch => (Data & 3) == 2;

            public bool ManualSwitch => (Data & 3) == 3;

            public bool TelecontrolOn => (Data & 4) == 4;

            public bool PowerunitXon => (Data & 8) == 0;

            public bool EndSwitchH => (Data & 16) == 16;

            public bool EndSwitchV => (Data & 32) == 32;

            public bool PowerunitYon => (Data & 128) == 0;

            #region Overrides of ResponseData<byte>

            public override string ToString()
			{
				// A value of 0 in the low two bits matches neither Auto nor Stop, so it prints as
				// Manual. For example, 0x05 prints as "Auto TelecontrolOn PowerunitXon
				// PowerunitYon".
				return (AutoSwitch ? "Auto" : (StopSwitch ? "Stop" : "Manual"))
					+ (TelecontrolOn ? " TelecontrolOn" : "")
					+ (EndSwitchH ? " EndswH" : "")
					+ (EndSwitchV ? " EndswV" : "")
					+ (PowerunitXon ? " PowerunitXon" : "")
					+ (PowerunitYon ? " PowerunitYon" : "");
			}
			#endregion
		}

        public virtual int RelayCount => 4;

		protected byte _cachedRelayStatus;

        public uint RelayStatus
        {
            get { return _cachedRelayStatus; }
            set
            {
                // Only the low four bits are kept, one bit per relay. The value is cached before
                // it is written, so the cache is updated even if the write throws.
                _cachedRelayStatus = (byte)(value & 0xF);
                Write((byte)(0x40 | _cachedRelayStatus));
            }
        }

        public void RelaySet(int relay, bool status)
        {
            if (relay < 0 || relay >= RelayCount)
                throw new ArgumentOutOfRangeException(String.Format("Invalid RelayNo {0}", relay));
            int bit = 1 << relay;
            // Sets or clears one bit in the cached mask and writes the whole mask. For example,
            // with a cache of 0b0001, switching relay 2 on writes 0x45.
            RelayStatus = (uint)(status ? _cachedRelayStatus | bit : _cachedRelayStatus & ~(bit));
        }

		#region Overrides of Device

		protected override void GetData(IGPIB adapter, Data data)
		{
			GPIB.Trigger(this);
			// The trigger must come before the read, because the status byte is sampled on
			// trigger.
			data.SetData((byte)Link.ReceiveByte());
		}

        public void Write(byte b)
		{
			base.Write(b);
		}
		#endregion Overrides of Device
	}
}
