/*
 * Reads luminance from an L1000-type meter by exchanging ASCII commands through an IOAdapter. A
 * command counts as accepted only when the reply is "OK"; data commands then need a second read
 * for the payload. Initialisation runs V, v, F2 and E in order before the base setup. _GetResult
 * sends E up to three times and decodes the comma-separated reply into a ResultValue in cd/m² or a
 * mapped error status. _SetDeviceRange turns an exponent into an R2..R7 command and keeps
 * m_LastRange in step.
 */
using System;
using System.Text;
using log4net;

using Tools.General.IOAdapter;
using Tools.General;

using TORDAVAN.General;
using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Adds nothing to PhotometerUnit; it only groups luminance meters.
    /// </summary>
    public abstract class LuminancemeterUnit : PhotometerUnit
    {
        public LuminancemeterUnit(IOAdapter adapter) : base(adapter)
        {
        }
    }

    public class LuminancemeterUnit_L1000 : LuminancemeterUnit
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Empty during initialisation and "~" after it succeeds; every log line of the exchange is
        /// prefixed with it.
        /// </summary>
        private string LogPrefix;

        protected override float DefaultMaxMantisse { get { return 1.999f; } }
        protected override float DefaultWaitAfterNormalRangeChangeFast { get { return 1000f; } }
        /// <summary>
        /// Changes to the lowest range wait 1500 ms longer than normal ones.
        /// </summary>
        protected override float DefaultWaitAfterLowestRangeChangeFast { get { return 1000f + 1500f; } }
        protected override float DefaultWaitAfterNormalRangeChangeSlow { get { return 1000f; } }
        protected override float DefaultWaitAfterLowestRangeChangeSlow { get { return 1000f + 1500f; } }

        /// <summary>
        /// Reply fields are separated by commas or NUL characters.
        /// </summary>
        private char[] Splitter = { ',',(char)0 };

        public LuminancemeterUnit_L1000(IOAdapter myAdapter) : base(myAdapter)
        {
            m_ResultUnit = ResultUnit.cdm2;
        }

        /// <summary>
        /// Two reads: the command must first be acknowledged with OK, then a second read returns
        /// the data reply. Returns null if either step yields nothing.
        /// </summary>
        private string _GetOkAnswer(string command)
        {
            if (_SendCommand(command))
            {
                m_RecvLength = this.m_Adapter._Read(ref this.m_RecvBuffer, 1000);
                if (0 < m_RecvLength)
                {
                    // The whole receive buffer is decoded, not just the first m_RecvLength bytes.
                    string result = System.Text.Encoding.ASCII.GetString(m_RecvBuffer);
                    Log.Info(String.Format("{0} ..... R>{1}>{2}<<", LogPrefix, m_RecvLength, result));
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the entire decoded reply equals "OK", ignoring case.
        /// </summary>
        private bool _SendCommand(string command)
        {
            string recvStr = _GetAnswer(command);
            return !string.IsNullOrEmpty(recvStr) && recvStr.ToUpper().Equals("OK");
        }

        /// <summary>
        /// With no adapter the length is set to 0, so the method returns null without sending.
        /// </summary>
        private string _GetAnswer(string command)
        {
            if (this.m_Adapter != null)
            {
                byte[] sendBuffer = System.Text.Encoding.ASCII.GetBytes(command);
                this.m_RecvLength = this.m_Adapter._PromptRead(sendBuffer, out m_RecvBuffer, 1000);
            }
            else
            {
                m_RecvLength = 0;
            }

            if (0 < m_RecvLength)
            {
                string result = System.Text.Encoding.ASCII.GetString(m_RecvBuffer);
                Log.Info(String.Format("{0}W>{1}==>>R>{2}>{3}<<", LogPrefix, command, m_RecvLength, result));
                return result;
            }
            return null;
        }

        /// <summary>
        /// Takes a fresh reading and returns its status, or 99 when no reading could be obtained.
        /// </summary>
        public override int _CheckDeviceSetting()
        {
            Tools.General.Result result = _GetResult();
            if (result != null)
            {
                return result.Status;
            }
            return 99;
        }

        /// <summary>
        /// Each step runs only if the previous one succeeded. V and v need any non-empty reply, F2
        /// needs OK, and E needs an acknowledgement plus a data reply. Base initialisation runs
        /// only after all four.
        /// </summary>
        public override bool _Initialize()
        {
            if (m_Adapter != null)
            {
                LogPrefix = "";
                _InitDeviceDone = !string.IsNullOrEmpty(_GetAnswer("V"));
                if (_InitDeviceDone)
                {
                    _InitDeviceDone = !string.IsNullOrEmpty(_GetAnswer("v"));
                }
                if (_InitDeviceDone)
                {
                    _InitDeviceDone = _SendCommand("F2");
                }
                if (_InitDeviceDone)
                {
                    _InitDeviceDone = !string.IsNullOrEmpty(_GetOkAnswer("E"));
                }
                if (_InitDeviceDone)
                {
                    LogPrefix = "~";
                }

                if (_InitDeviceDone)
                {
                    return base._Initialize();
                }
            }
            return false;
        }

        /// <summary>
        /// A reply that decodes to status 28 (too few fields) is retried. After three unusable
        /// attempts, or before initialisation, the method returns null.
        /// </summary>
        public override Tools.General.Result _GetResult(MeasureParameter measureParameter = null)
        {
            this._SetElapsedMilliseconds();
            if (_InitDeviceDone)
            {
                for (int idx = 0; idx < 3; ++idx)
                {
                    string recvStr = _GetOkAnswer("E");
                    if (!string.IsNullOrEmpty(recvStr))
                    {
                        Tools.General.Result result = _decodeResult(recvStr);
                        if (result != null && result.Status != 28)
                        {
                            return result;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Field layout read: 2 is the device error, 4 the range, 5 the head number, 8 the mantissa
        /// and exponent as in "1.234E2". At least 9 fields are needed, and the split keeps at most
        /// 10.
        /// </summary>
        private Tools.General.Result _decodeResult(string recvStr)
        {
            const int pos_4 = 4;
            const int pos_8 = 8;

            string[] result = recvStr.Split(Splitter, 10);
            if (pos_8 < result.Length)
            {
                int err;
                int.TryParse(result[2 /*pos_2*/], out err);
                if (err == 0)
                {
                    int head;
                    // If the head field is missing or differs from HeadNr, it becomes local error
                    // 71.
                    if (!int.TryParse(result[5 /*pos_5*/], out head) || head != HeadNr)
                    {
                        Log.InfoFormat("L1000 Angular field missmatch device:{0} != {1}:HeadNr", result[5 /*pos_5*/], HeadNr);
                        err = 71;//error : Temp Head differs
                    }
                }

                if (err == 0)
                {
                    const int pos_1 = pos_4;
                    int epos = result[pos_8].IndexOf('E');
                    float m;
                    float.TryParse(result[pos_8].Substring(0, epos), System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m);
                    int e;
                    epos++;
                    int.TryParse(result[pos_8].Substring(epos), System.Globalization.NumberStyles.Integer, Tools.General.Util.nfi_us, out e);
                    int range;
                    int.TryParse(result[pos_1], System.Globalization.NumberStyles.Integer, Tools.General.Util.nfi_us, out range);
                    // Range 9 takes the raw value without the range check. Example: "1.5E3" gives
                    // 1.5 times 10^3 = 1500.
                    if (range == 9)
                    {
                        m_Eval = m * (float)Math.Pow(10, e);
                        Log.DebugFormat("L1000 auf AutoRange, kein CheckValue");
                    }
                    else
                    {
                        m_Eval = _m_CheckValue(m, e);
                    }

                    return new ResultValue(1, ResultDistance, m_ResultUnit, m_Eval, m_InvalidE);
                }
                else
                {
                    // Device error codes map to statuses 60–69, 71 stays 71, and any other code
                    // becomes 70; the value is 0.
                    int status;
                    switch (err)
                    {
                        case 2: status = 60; break; 
                        case 3: status = 61; break;
                        case 4: status = 62; break;
                        case 6: status = 63; break;
                        case 8: status = 64; break;
                        case 95: status = 65; break;
                        case 96: status = 66; break;
                        case 97: status = 67; break;
                        case 98: status = 68; break;
                        case 99: status = 69; break;
                        case 71: status = 71; break;
                        default: status = 70; break;
                    }
                    return new ResultValue(status, ResultDistance, m_ResultUnit, 0, false);
                }
            }
            // Status 28 marks a reply with fewer than 9 fields, which _GetResult retries.
            return new ResultValue(28, ResultDistance, m_ResultUnit, 0, false);
        }

        protected sealed override bool _SetDeviceRange(int exponent)
        {
            // Example: m_MinExponent -2 and exponent 1 give 2 + 3 = 5, sent as "R5". Exponents
            // below the minimum or more than five above it are refused.
            int range = 2 + (exponent - m_MinExponent);
            if (range < 2 || 7 < range)
            {
                return false;
            }
            // The range already set returns true without sending.
            if( range == m_LastRange)
            {
                return true;
            }
            var previousRange = m_LastRange;
            // Set before sending and restored if the command is not acknowledged, so a failed
            // range is sent again on the next call.
            m_LastRange = range;

            base._SetDeviceRange(exponent);
            bool sent = _SendCommand(String.Format("R{0}", range));
            if (!sent)
            {
                m_LastRange = previousRange;
            }
            return sent;
        }
    }
}
