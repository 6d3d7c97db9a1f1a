/*
 * Reads a two-channel photocurrent sensor interface over GPIB. A bus trigger is followed by a
 * read, and the reply is parsed into channels A and B, with channel A also stored as the generic
 * result. On connect, one measurement is taken as a probe, and any failure becomes an IOException.
 */
using System;
using System.Text.RegularExpressions;

namespace ZALDEDEX.IO.ELVIFEN
{
    /// <summary>
    /// Hardware definition of sensor interface unit I1000SD
    /// </summary>
    public sealed class I1000SD : Device<I1000SD.Data, IGPIB>
    {
        /// <summary>
        /// ResponseData specific to I1000SD
        /// </summary>
        public class Data : ResponseData<Quantities.Photocurrent>
        {
            public Calibration Calibration { get; private set; }
            public Quantities.Photocurrent ChannelA { get; private set; }
            public Quantities.Photocurrent ChannelB { get; private set; }
            public string DataString { get; private set; }

            /// <summary>
            /// Each channel value is a sign, two digits, four decimals and a one-digit exponent,
            /// such as "+01.2345E-6". The channel A value is followed by three characters, then
            /// ",B".
            /// </summary>
            private static readonly Regex DataRE = new Regex(@"^A([+-]\d\d\.\d\d\d\dE[+-]\d)A(.)(.),B([+-]\d\d\.\d\d\d\dE[+-]\d)A(.)");

            internal void SetData(string dataStr)
            {
                Match m = DataRE.Match(dataStr);
                // On a mismatch the exception is thrown before any property is set, so the
                // previous values remain.
                if (!m.Success)
                    throw new DataFormatException("I1000SD format problem");
                DataString = dataStr;
                ChannelA = new Quantities.Photocurrent { Value = m.Groups[1].Value.Parse<double>() };
                ChannelB = new Quantities.Photocurrent { Value = m.Groups[4].Value.Parse<double>() };
                SetData(ChannelA); // use first measurement as result
            }

            public override string ToString() => $"{ChannelA} {ChannelB}";
        }

        protected override void GetData(IGPIB adapter, Data data)
        {
            GPIB.Trigger(this);
            data.SetData(Read(2048));
        }

        protected override void OnAfterConnect(IGPIB adapter)
        {
            // The delay is set before the probe below, so it already applies to that first
            // measurement.
            GetDataDelay = 240;
            try
            {
                GetDataGeneric();
            }
            catch (Exception ex)
            {
                // Any probe failure is reported with the exception type and message, making
                // timeouts and format errors alike mean that no unit is connected.
                throw new IOException("No I1000SD connected: " + ex.GetType().Name + " (" + ex.Message);
            }
        }
    }
}
