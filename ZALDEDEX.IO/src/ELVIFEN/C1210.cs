/*
 * Drives a color and luminaire photometer over GPIB or TCP. On connect it sends an identification
 * command and rejects the device unless the reply starts with the expected prefix. Each
 * measurement triggers the device, reads the reply and passes it to Data. Data picks one of three
 * regex layouts by reply length and exposes three exponent values, two chromaticity values and the
 * range from the captured groups. The Range property writes range commands to the device, but
 * reads the range back from the last parsed reply.
 */
using System;
using System.Text.RegularExpressions;

namespace ZALDEDEX.IO.ELVIFEN
{
    /// <summary>
    /// Hardware definition of a C1210 color and luminaire photometer.
    /// </summary>
    public sealed class C1210 : Device<C1210.Data, IGPIB, ITCP>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ResponseData specific to C1210
        /// </summary>
        public class Data : ResponseData<string>
        {
            /// <summary>
            /// The reply layouts share seven leading fields and a literal 00. The fourth field is
            /// the flag that Get checks and the fifth is the range. Format6 adds three signed
            /// exponent values and two four-decimal values, and Format7 adds two further fields.
            /// </summary>
            private static readonly Regex Format0 = new Regex(@"^(\d\d),(\d),(\d\d),(\d),(\d),(\d),00,(\d\d),.+");
            private static readonly Regex Format6 = new Regex(@"^(\d\d),(\d),(\d\d),(\d),(\d),(\d),00,(\d\d),([ -][ \d]\d\.\d\dE[-\+]\d\d),([ -][ \d]\d\.\d\dE[-\+]\d\d),([ -][ \d]\d\.\d\dE[-\+]\d\d),(\d\.\d\d\d\d),(\d\.\d\d\d\d),");
            private static readonly Regex Format7 = new Regex(@"^(\d\d),(\d),(\d\d),(\d),(\d),(\d),00,(\d\d),([ -][ \d]\d\.\d\dE[-\+]\d\d),([ -][ \d]\d\.\d\dE[-\+]\d\d),([ -][ \d]\d\.\d\dE[-\+]\d\d),(\d\.\d\d\d\d),(\d\.\d\d\d\d),([ \d]\d\d\d\d),(.\d\d.\d),");

            private Match match;

            private const string PStart = @"^(\d\d),(\d),(\d\d),(\d),(\d),(\d),00,(\d\d),";
            private const string PX = @"([ -][ \d]\d\.\d\dE[-\+]\d\d),";
            private const string Px = @"(\d\.\d\d\d\d),";

            /// <summary>
            /// parses a response of the photometer
            /// </summary>
            /// <param name="string">response</param>
            public override void SetData(string @string)
            {
                // The last character of the reply is dropped before it is stored, while the
                // regexes below see the full reply. An empty reply makes Substring throw
                // ArgumentOutOfRangeException.
                base.SetData(@string.Substring(0, @string.Length-1));
                // A reply longer than 75 characters must match Format7, one of 61 to 75 characters
                // must match Format6, and anything shorter must match Format0. No shorter layout
                // is tried if the chosen one fails.
                if (@string.Length > 75)
                    match = Format7.Match(@string);
                else
                    if (@string.Length > 60)
                    match = Format6.Match(@string);
                else
                    match = Format0.Match(@string);
                if (!match.Success)
                    throw new IOException("Invalid C1210 response \"" + Data + "\"");
            }

            /// <summary>
            /// Returns NaN for every value when field 4 of the reply is "0"; otherwise it parses
            /// the requested group. Groups 8 to 12 are captured only by Format6 and Format7.
            /// </summary>
            private float Get(int group) { return match.Groups[4].Value != "0" ? match.Groups[group].Value.Parse<float>() : float.NaN; }

            public float X { get { return Get(8); } }
            public float Y { get { return Get(9); } }
            public float Z { get { return Get(10); } }
            public float x { get { return Get(11); } }
            public float y { get { return Get(12); } }
            public int Range { get { return int.Parse(match.Groups[5].Value); } } // not Regex.Match because subclassing from ResponseData<string>
        }

        protected override void GetData(IGPIB adapter, Data data)
        {
            GPIB.Trigger(this);
            data.SetData(Read(2048));
        }

        protected override void OnAfterConnect(IGPIB adapter)
        {
            try
            {
                Write("VL\n");
                string res = Read(2048);
                if (res.StartsWith("C1210"))
                {
                    Model = "C1210";
                    // Version is the reply from index 6 on, so "C1210 V2" gives "V2". A reply of
                    // exactly "C1210" makes Substring throw, and the catch turns that into the
                    // not-connected error.
                    Version = res.Substring(6);
                    return;
                }
            }
            catch (Exception)
            {
            }
            // Reached when the prefix is wrong or when any exception occurred, so timeouts and bad
            // replies all surface as this IOException.
            throw new IOException("No C1210 connected");
        }

        protected override void GetData(ITCP adapter, Data data)
        {
            // Over TCP the trigger is the *TRG command instead of a bus trigger; the reply is then
            // parsed as on the GPIB path.
            Write("*TRG\n");
            data.SetData(Read(2048));
        }

        protected override void OnAfterConnect(ITCP adapter)
        {
            try
            {
                Write("*IDN?\n");
                // Only the prefix is checked, and Version is not set on this path.
                if (Read(2048).StartsWith("ELVIFEN,IB1ETH_C1210"))
                {
                    Model = "C1210_ETH";
                    return;
                }
            }
            catch (Exception)
            {
            }
            throw new IOException("No C1210 connected");
        }

        /// <summary>
        /// measuring range (-1 = auto)
        /// </summary>
        public int Range
        {
            get
            {
                // Reports the range from the last parsed reply rather than querying the device,
                // taking one measurement first if there is none yet.
                if (LastDataGeneric == null)
                    GetDataGeneric();
                return ((Data)LastDataGeneric).Range;
            }
            set
            {
                if (value < -1 || value > 6)
                    throw new ArgumentOutOfRangeException($"Illegal Range {value}");
                // -1 maps to "A" for auto and 0 to 6 map to the digit itself, so 3 sends "R3\n".
                string r = value < 0 ? "A" : value.ToString();
                Write("R" + r + "\n");
            }
        }
    }
}
