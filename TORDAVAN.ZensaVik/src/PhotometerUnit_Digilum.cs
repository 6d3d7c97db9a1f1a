using System;
using System.Collections.Generic;
using System.Text;

using log4net;

using TORDAVAN.General;
using Tools.General;
using Tools.General.IOAdapter;

using static TORDAVAN.General.Result;

/*
#--------------------------------------------------------------------
Code    command
1     0x01  <CR>   board local operation
0x08  <ESC>  interrupt measurement
0x0A  LF     Radebrechen quelle/ziel Puffer
0x0D  <CR>   console comand line / warning
0x20  SP     block termination
0x0B  LT     block termination

0x51  P      Messgrösse; Lx
0x57  W      Messgrösse; W/m²
0x49  I      Messgrösse; cd
0x45  E      Messgrösse; Lux
0x43  C      Messgrösse; cd/m²
0x4C  L      Messgrösse; lm/m²
0x00  x      Messgrösse; undefined

int values
1  20  A    
2  21  B    
3  22  C    
4  23  D    -> Index [0 ..  97]
5  24  E    
6  25  F    -> int values; Value = Mantissa(0,00..1,9999) 
7  26  G         setAutoRange)
8  27  H    
9  28  I    -> E
10  29  J   

*/
namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Driver for a device driven by text commands that end in CR; each command must be
    /// acknowledged by ACK, and commands are at least MindistbetweenSend ms apart.
    /// </summary>
    public class PhotometerUnit_Digilum : PhotometerUnit
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string CR = "\r";  // 0x0D <CR>   console comand line / warning
        private const int indexValue = 1;
        private const int MindistbetweenSend = 500;    // minimum time between two commands in ms

        protected override float DefaultMaxMantisse
        {
            get { return 1.9999f; }
        }

        protected override bool _SoftAutomatic
        {
            get { return false; }
        }

        //make splitter available in const function
        private char[] Splitter = { ' ' };

        private System.Diagnostics.Stopwatch StopWatch;

        public PhotometerUnit_Digilum(Tools.General.IOAdapter.IOAdapter myAdapter) : base(myAdapter)
        {
        }

        protected override float DefaultWaitAfterNormalRangeChangeFast
        {
            get { return 500.0f; }
        }

        protected override float DefaultWaitAfterLowestRangeChangeFast
        {
            get { return 1500.0f; }
        }

        protected override float DefaultWaitAfterNormalRangeChangeSlow
        {
            get { return 500.0f; }
        }

        protected override float DefaultWaitAfterLowestRangeChangeSlow
        {
            get { return 1500.0f; }
        }

        public override bool _Initialize()
        {
            if (_InitDeviceDone)
                return true;

            // This is set before the device answers, so a failed start is not retried by a later
            // call.
            _InitDeviceDone = true;

            bool bSent = false;
            // "SV" is sent at most twice, with a wait between the tries.
            for (int a=0; !bSent && a < 2; a++)
            {
                if (0 < a)
                {
                    System.Threading.Thread.Sleep(MindistbetweenSend);
                }
                bSent = _SendCommand("SV");
            }

            //just debug meassage for logfile
            if (bSent)
            {
                // we haven't to do anything; it is informal
                System.Collections.Generic.List<string> lst = new System.Collections.Generic.List<string>();
                // newline delimited
                while (true)
                {
                    string sread = _ReadData(false);
                    if (sread == null)
                        break;

                    lst.Add(sread.Trim());
                }

                foreach (string sread in lst)
                {
                    Log.Info($"{sread ?? ""}");
                }
            }

            m_Autorange = false;
            // Any value above 90 selects automatic range on the device, since software automatic
            // ranging is off.
            _SetDeviceRange(99);
            return _GetResult() != null;
        }

        public override Result _GetResult(MeasureParameter measureParameter = null)
        {
            _SetElapsedMilliseconds();
            int needcount = 5; // try up to 5 times

            Result rv = null;
            // Up to five "ST" requests are made; only an OK result returns early, otherwise the
            // last decoded result, or null, is returned.
            while (0<needcount)
            {
                rv = null;
                needcount--;

                // get result
                if (_SendCommand("ST"))
                {
                    string sread = _ReadData();
                    if (!string.IsNullOrEmpty(sread))
                    {
                        // decode result
                        rv = _Decode(sread);

                        if (rv != null && rv.Status == (int)ProtocolConstants.Status.PHT_MEASUREMENT_OK)
                        {
                            // measurement happened
                            return rv;
                        }
                    }
                }
            }
            return rv;
        }

        private Result _Decode(string recvStr)
        {
            string[] charr = recvStr.Split(Splitter);

            int index = 0;
            // The answer is "ST value unit status" split on spaces; anything not starting with ST
            // is rejected.
            if (charr.Length <= index || !charr[index].ToUpper().Equals("ST"))
                return null;
            index++;

            // Value
            float val;
            int exponent = 0;
            string[] searr = charr[index].ToUpper().Split('E');
            // The value may be "1.234E-2" or a plain number; with no exponent part the exponent
            // stays 0.
            if (!float.TryParse(searr[0],
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
                return null;
            if (1 < searr.Length)
            {
                int.TryParse(searr[1], System.Globalization.NumberStyles.Integer, Tools.General.Util.nfi_us, out exponent);
            }
            index++;

            // Unit; not evaluated
            index++;

            // Statusbyte
            if ((index < charr.Length) && (0 < charr[index].Length))
            {
                // The status is read from field 3 directly, which is the same field index has
                // reached here.
                StatusByteFlags sbits = FromHexString(charr[3]);

                if (sbits != StatusByteFlags.Success) // seek fault conditions
                {
                    // Combined bits are reduced to one flag: device faults come before overflow.
                    if ((sbits & (StatusByteFlags.LocalOp | StatusByteFlags.ThermNOK | StatusByteFlags.NoHead | StatusByteFlags.LowBatt | StatusByteFlags.HardErr)) != 0)
                        sbits = StatusByteFlags.HardErr;
                    else if ((sbits & StatusByteFlags.Overflow) != 0)
                        sbits = StatusByteFlags.Overflow;
                    switch (sbits)
                    {
                        case StatusByteFlags.LocalOp:   //·    local operation; monitor not available
                        case StatusByteFlags.ThermNOK:
                        case StatusByteFlags.NoHead:
                        case StatusByteFlags.LowBatt:
                        case StatusByteFlags.HardErr:   // Head type not selectable
                            return new ResultValue((int)ProtocolConstants.Status.PHT_SENSOR_BUSY,
                                               ResultDistance, m_ResultUnit, 0, true);
                        case StatusByteFlags.Overflow:
                            return new ResultValue((int)ProtocolConstants.Status.PHT_OVERLOAD,
                                               ResultDistance, m_ResultUnit, 0, true);
                        default:
                            break;
                    }
                }
            }

            m_Eval = _m_CheckValue(val, exponent);

            return new ResultValue((int)ProtocolConstants.Status.PHT_MEASUREMENT_OK,
                                   ResultDistance, m_ResultUnit, m_Eval, m_InvalidE);
        }

        private static StatusByteFlags FromHexString(string hexString)
        {
            if (null == hexString || string.IsNullOrEmpty(hexString))
                return StatusByteFlags.Success;

            UInt32 flags = 0;

            for (int a = 0; a < hexString.Length; a++)
            {
                // Each hex digit moves the value four bits up, e.g. "8" gives Overflow and "0C"
                // gives 12; a non-hex character makes Convert throw.
                flags = flags << 4;
                byte val = Convert.ToByte(hexString.Substring(a, 1), 16);
                flags += val;
            }

            return (StatusByteFlags)flags;
        }

        public bool _SetLumen()
        {
            return _SendCommand("ML");
        }
        public bool _SetLux()
        {
            return _SendCommand("MX");
        }
        public bool _SetFactor(float factor)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CL ");
            // The factor is appended with the invariant culture, so the decimal sign is a point.
            sb.Append(factor.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return _SendCommand(sb.ToString());
        }

        private bool _SendCommand(string command)
        {
            // wait MindistbetweenSend ms between two commands
            if (StopWatch != null)
            {
                long _dt = StopWatch.ElapsedMilliseconds;
                if (_dt < MindistbetweenSend)
                {
                    int wait = (int)(MindistbetweenSend - _dt);
                    System.Threading.Thread.Sleep(wait);
                }

                // Reset stops the stopwatch, so after the first command the elapsed time stays 0
                // and every later command waits the full MindistbetweenSend.
                StopWatch.Reset();
            }
            else
            {
                StopWatch = new System.Diagnostics.Stopwatch();
                StopWatch.Start();
            }

            byte[] cmd = Encoding.ASCII.GetBytes(command + CR);

            byte[] response = null;
            // With no adapter the response stays null and the command counts as failed.
            m_Adapter?._PromptRead(cmd, out response, 1, 1000, 0);

            if (response != null && 0 < response.Length)
            {
                if (response[0] == (byte)ProtocolConstants.Command.COM_Ack) // 06h <ACK> acknowledge
                {
                    Log.Info($"~DGL>{command}<ACK");
                    return true;
                }
                else if (response[0] == (byte)ProtocolConstants.Command.COM_Nack) // 15h <NAK> not acknowledged
                {
                    Log.Warn($"~DGL>{command}<NAK");
                }
                else
                    Log.Warn($"~DGL>{command}<{response[0]:X2}");
            }

            return false;
        }

        private string _ReadData(bool directLog = true)
        {
            // read handshake
            byte[] result = null;
            // The read stops at CR or after the timeout; no data gives null, which ends the loop
            // in _Initialize.
            int read = m_Adapter._Read(ref result, 1000, 0, (byte)CR[0]);
            if (null == result)
                return null;

            // read result with code page 850
            string str = Encoding.GetEncoding(850).GetString(result, 0, (int)read);
            if (directLog)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    Log.Info($"~DGL<{str}");
                }
                else
                {
                    Log.Warn($"~DGL< <empty answer>");
                }
            }

            return str;
        }

        protected override bool _SetDeviceRange(int exponent)
        {
            // Here the range is the exponent itself, not the distance to the maximum; the answer
            // to MB is not checked, and the range is stored even if the command fails.
            int range = exponent;
            // no change required?
            if (range == m_LastRange)
                return true;

            StringBuilder sb = new StringBuilder();
            sb.Append("MB ");
            if (90 < range)
            {
                sb.Append("A");
            }
            else
            {
                sb.Append((range).ToString());
            }

            _SendCommand(sb.ToString());
            m_LastRange = range;
            base._SetDeviceRange(exponent);

            return true;
        }

        /// <summary>
        /// Bit values of the device status word, read from the hex status field.
        /// </summary>
        private enum StatusByteFlags
        {
            NotUsed15 = 32768,
            NotUsed14 = 16384,
            NotUsed13 = 8192,
            NotUsed12 = 4096,
            Limit4 = 2048,
            Limit3 = 1024,
            Limit2 = 512,
            Limit1 = 256,
            HardErr = 128, //•  hardware error
            LowBatt = 64,//•    low battery
            NoHead = 32,//•   head type not communicable
            ThermNOK = 16,//•     instrument overheated
            Overflow = 8,//•    overload
            NotUsed2 = 4,
            ManMB = 2,//•   measuring range selection on instrument
            LocalOp = 1,//•    local operation; monitor not available
            Success = 0
        }
        /*
        #--------------------------------------------------------------------
        Code    command
        1   0x01  <CR> board local operation
        0x08    <ESC> interrupt measurement
        0x0A    LF    Radebrechen quelle/ziel buffer
        0x0D    <CR>  console comand line / warning
        0x20    SP    block termination
        0x0B    LT    block termination

        0x51    P     Messgrösse; Lx
        0x57    W     Messgrösse; W/m²
        0x49    I     Messgrösse; cd
        0x45    E     Messgrösse; Lux
        0x43    C     Messgrösse; cd/m²
        0x4C    L     Messgrösse; lm/m²
        0x00    x     Messgrösse; undefined

        #--------------------------------------------------------------------
        int value index
        1   20  A    
        2   21  B    
        3   22  C    
        4   23  D    -> [0 ..  97]
        5   24  E    
        6   25  F    
        7   26  G    -> to setAutoRange(mz6/F)
        8   27  H    
        9   28  I    -> E
        10  29  J   

        #--------------------------------------------------------------------
        Status Byte;  HEX Values separated.

        15	•    not used
        14	•    not used
        13	•     not used
        12	•   not used
        11	•   limit 4 (uncalibrated measurement)
        10	•   limit 3 (cooling)
        9	•   limit 2
        8	•   limit 1
        7	•   hardware error
        6	•   low battery
        5	•   head type not communicable
        4	•   instrument overheated
        3	•   overload
        2	•   not used
        1	•   measuring range selection on instrument
        0	•    local operation; monitor not available

        */
    }
}
