namespace Tools.General.ELVIFEN
{
    /// <summary>Lamp record of a LIMES .ATF file: name, supply and the set and measured electrical values.</summary>
    public class LimesATFlamp
    {
        public string LampName { get; set; }

        /// <summary>"AC" or "DC".</summary>
        public string LampDc { get; set; }

        public float LampFrequency { get; set; }

        public float LampSetVoltage1 { get; set; }

        public float LampSetCurrent1 { get; set; }

        /// <summary>Regulated quantity: 0 = voltage, otherwise current.</summary>
        public float LampSetValue1 { get; set; }

        public float LampVoltage1 { get; set; }

        public float LampCurrent1 { get; set; }

        public float LampPower { get; set; }
    }
}
