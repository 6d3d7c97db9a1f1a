/*
 * Base for light measuring units read over GPIB, with subclasses choosing a UnitType. Each
 * measurement triggers the bus, reads the reply and parses a fixed-column record. That record
 * holds an 11-character number, a 2-character unit and a status character. The status selects
 * calibration and time constancy, and the unit text plus UnitType select the Quantity type. After
 * connecting, one probe measurement is taken, but its failure is only logged.
 */
using System.Collections.Generic;

namespace ZALDEDEX.IO.ELVIFEN
{
    using Quantities;

    /// <summary>
    /// Hardware definition of a ELVIFEN light measuring unit
    /// </summary>
    public abstract class Unit1600 : Device<Unit1600.Data, IGPIB>
    {
        /// <summary>
        /// ResponseData specific to Unit1600
        /// </summary>
        public class Data : ResponseData<Quantity>
        {
            /// <summary>
            /// Maps the status character at index 13 to the calibration and time constancy. Any
            /// character not listed is rejected as an invalid status byte.
            /// </summary>
            private static readonly Dictionary<char, (Calibration, TimeConstancy)> StatusDict = new Dictionary<char, (Calibration, TimeConstancy)>
            {
                {'?',(Calibration.I,TimeConstancy.fast)},
                {'>',(Calibration.I,TimeConstancy.fast)},
                {'=',(Calibration.II,TimeConstancy.fast)},
                {'<',(Calibration.II,TimeConstancy.fast)},
                {';',(Calibration.III,TimeConstancy.fast)},
                {'7',(Calibration.I,TimeConstancy.slow)},
                {'6',(Calibration.I,TimeConstancy.slow)},
                {'5',(Calibration.II,TimeConstancy.slow)},
                {'4',(Calibration.II,TimeConstancy.slow)},
                {'3',(Calibration.III,TimeConstancy.slow)}
            };

            public Calibration Calibration { get; private set; }
            public TimeConstancy TimeConstancy { get; private set; }

            internal void SetData(string dataStr, UnitType unitType)
            {
                try
                { // helps displaying unitType
                    // A reply shorter than 14 characters throws IndexOutOfRangeException here,
                    // which the catch below does not wrap.
                    if (StatusDict.TryGetValue(dataStr[13], out var status))
                    {
                        Calibration = status.Item1;
                        TimeConstancy = status.Item2;
                    }
                    else
                        throw new DataFormatException("invalid status byte");
                    float v;
                    try
                    {
                        // For example, "+1.2345E+02lx=" gives 123.45 from columns 0 to 10, unit
                        // "lx" and status '=', which is calibration II, fast.
                        v = dataStr.Substring(0, 11).Parse<float>();
                    }
                    catch (System.FormatException)
                    {
                        throw new DataFormatException("invalid numerical text");
                    }
                    // The radiometer unit must be "A" followed by a space, because the unit field
                    // is always two characters.
                    string unitStr = dataStr.Substring(11, 2);
                    Quantity q = null;
                    switch (unitType)
                    {
                        case UnitType.Luminaire:
                            if (unitStr == "cd")
                                q = new LuminousIntensity();
                            else if (unitStr == "lx")
                                q = new Illuminance();
                            break;
                        case UnitType.Radiometer:
                            if (unitStr == "A ")
                                q = new ElectricCurrent();
                            break;
                    }
                    // A unit that does not fit the unit type, such as "cd" on a radiometer, leaves
                    // q null and is rejected.
                    if (q == null)
                        throw new DataFormatException("wrong unit");
                    q.Value = v;
                    SetData(q);
                }
                catch (DataFormatException ex)
                {
                    // Every format error is rethrown with the unit type and the whole reply
                    // prefixed, so the message shows which unit and which text failed.
                    throw new DataFormatException($"{unitType} unit {ex.Message} {dataStr.ToLiteral()}");
                }
            }

            public override string ToString() => $"{Data} ({Calibration} {TimeConstancy})";
        }

        /// <summary>
        /// Set once by the subclass constructor and passed to each parse, since it decides which
        /// unit texts are accepted.
        /// </summary>
        protected readonly UnitType unitType;

        protected Unit1600(UnitType unitType) { this.unitType = unitType; }

        protected override void GetData(IGPIB adapter, Data data)
        {
            GPIB.Trigger(this);
            data.SetData(Read(2048), unitType);
        }

        protected override void OnAfterConnect(IGPIB adapter)
        {
            base.OnAfterConnect(adapter);
            try
            {
                // Unlike I1000SD, a failed probe does not abort the connection; the error is only
                // logged.
                GetDataGeneric();
            }
            catch (System.Exception ex)
            {
                Log.Error($"{nameof(Unit1600)}." + nameof(OnAfterConnect) + $" {ex.GetType().Name}:{ex.Message}");
            }
        }
    }
}
