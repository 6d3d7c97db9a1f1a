namespace ZALDEDEX.IO.ELVIFEN
{
    /// <summary>
    /// Hardware definition of light meter unit UDT designed to measure with a remote radiometer
    /// </summary>
    public class RadiometerUnit : Unit1600
    {
        /// <summary></summary>
        public RadiometerUnit() : base(UnitType.Radiometer) { }
    }
}
