/*
 * Talks to a PWM generator over an IOAdapter with text commands sent as ISO-8859-1 bytes, each
 * followed by one CR. Incoming bytes collect in a 128-byte buffer until a CR arrives or the buffer
 * fills. The finished line is then handled according to m_receiveState, which each request method
 * sets before it sends. Device-ID and error-list requests block for up to five seconds on a
 * ManualResetEvent that the receive path sets. After the error list loads, a one-second timer
 * keeps asking for the last error and prints the text of known codes. The buffer, count and state
 * are shared by the caller's thread and the adapter's receive callback.
 */
namespace TORDAVAN.ZensaVik
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Threading;
    using System.Timers;

    using Tools.General.IOAdapter;
    using Tools.Windows;

    /// <summary>
    /// This class handles the communication with the PWM generator device.
    /// </summary>
    public class PWMGeneratorUnit : Device
    {
        /// <summary>
        /// Capacity of the line buffer; a line that reaches 128 characters without a CR is
        /// processed as if it had been terminated.
        /// </summary>
        protected const int BufferSize = 128;

        #region ReceiveStateType enum

        /// <summary>
        /// Selects how _m_ProcessResponse treats the next completed line. CommandList, GetStatus
        /// and GetData have no case of their own and fall into the default branch.
        /// </summary>
        private enum ReceiveStateType
        {
            idle,
            DeviceID,
            ErrorList,
            LastError,
            CommandList,
            GetStatus,
            GetData
        }
        #endregion

        #region Callback handler

        /// <summary>
        /// Handlers get the shared receive buffer and its valid length; the count is reset and the
        /// buffer overwritten right after they return, so data needed later must be copied.
        /// </summary>
        public delegate void CommandReceivedHandler(byte[] rcvBuffer, uint rcvLength);

        public event CommandReceivedHandler CommandReceived;
        #endregion

        protected byte[] m_recvBuffer;
        protected uint m_recvCount;

        private ReceiveStateType m_receiveState;

        /// <summary>
        /// Maps error codes to their texts; filled by error-list replies and read when a last-error
        /// reply arrives.
        /// </summary>
        private Dictionary<int, string> m_ErrorList;
        // for request / response
        private ManualResetEvent m_RequestDone;
        /// <summary>
        /// Interval of 1000 ms, not started in the constructor; only a successful _GetErrorList
        /// starts it, and it then fires repeatedly.
        /// </summary>
        private readonly System.Timers.Timer m_ReadTimer;

        #region Constructor
        public PWMGeneratorUnit(IOAdapter adapter)
        {
            m_Adapter = adapter;
            m_Adapter.OnDataReceived += m_Adapter_OnDataReceived;

            m_recvBuffer = new byte[BufferSize];
            m_recvCount = 0;

            m_receiveState = ReceiveStateType.idle;
            m_ErrorList = new Dictionary<int, string>();
            // Starts signalled, so no request counts as pending until a request method resets it.
            m_RequestDone = new ManualResetEvent(true);

            m_ReadTimer = new System.Timers.Timer(1000);
            m_ReadTimer.Elapsed += ReadTimerOnElapsed;
        }
        #endregion

        #region receiving messages
        /// <summary>
        /// Scans every received byte: LF is dropped and CR ends a line. Example: "OK\r\n" stores
        /// "OK" with count 2, processes it on the CR and ignores the LF.
        /// </summary>
        private void m_Adapter_OnDataReceived(byte[] rcvBuffer, uint rcvLength)
        {
            if (0 < rcvLength)
            {
                byte b;
                for (int i = 0; i < rcvLength; i++)
                {
                    b = rcvBuffer[i];
                    switch (b)    // The commands are terminated by a <CR> <LF>
                    {
                        case 10:    /* LF */
                            break;
                        case 13:    /* CR */
                            _m_ProcessResponse();
                            break;
                        default:    /* command characters */
                            m_recvBuffer[m_recvCount] = b;
                            m_recvCount++;
                            // Processing on a full buffer resets the count before the next store,
                            // so the index never passes the array end.
                            if (BufferSize <= m_recvCount)
                            {
                                _m_ProcessResponse();
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches the completed line on the current receive state and always resets the count
        /// at the end, so the next line starts at index 0.
        /// </summary>
        private void _m_ProcessResponse()
        {
            switch (m_receiveState)
            {
                // Covers idle, CommandList, GetStatus and GetData: the line goes to subscribers
                // and the state returns to idle, so only the first reply line is tied to the
                // request.
                default:
                    CommandReceived?.Invoke(m_recvBuffer, m_recvCount);
                    m_receiveState = ReceiveStateType.idle;
                    break;
                // Forwards the ID line and then releases the thread blocked in _GetDeviceID.
                case ReceiveStateType.DeviceID:
                    CommandReceived?.Invoke(m_recvBuffer, m_recvCount);
                    m_RequestDone.Set();
                    m_receiveState = ReceiveStateType.idle;
                    break;
                // Expects at least three colon-separated fields, with the code in the third;
                // "A:B:5" yields code 5. An empty line leaves the state at LastError, so the next
                // line is still read as the reply.
                case ReceiveStateType.LastError:
                    if (0 < m_recvCount)
                    {
                        var sb = Encoding.GetEncoding("iso-8859-1").GetString(m_recvBuffer, 0, (int)m_recvCount);
                        var codeStrings = sb.Split(':');
                        if (2 < codeStrings.Length)
                        {
                            // A code of zero, a negative code or an unparsable field prints
                            // nothing, and neither does an unknown code or an empty text.
                            if (int.TryParse(codeStrings[2], out var scode))
                            if (0 < scode)
                            {
                                if (m_ErrorList.TryGetValue(scode, out var text))
                                {
                                    if (!String.IsNullOrEmpty(text))
                                    {
                                        Console.WriteLine("ERROR: PWMgenerator : {0}({1})", text, scode);
                                    }
                                }
                            }
                        }
                        m_receiveState = ReceiveStateType.idle;
                    }
                    break;
                // Each non-empty line "code,text" adds one entry, e.g. "3,Overtemp" maps 3 to
                // "Overtemp"; text after a second comma is dropped. An empty line ends the list,
                // releases the waiting caller and returns to idle.
                case ReceiveStateType.ErrorList:
                    if (0 < m_recvCount)
                    {
                        var sb = Encoding.GetEncoding("iso-8859-1").GetString(m_recvBuffer, 0, (int)m_recvCount);
                        var codeStrings = sb.Split(',');
                        if (1 < codeStrings.Length)
                        {
                            if (int.TryParse(codeStrings[0], out var scode))
                            {
                                // Dictionary.Add throws if a code repeats within one list;
                                // _GetErrorList clears the map before each request.
                                m_ErrorList.Add(scode, codeStrings[1]);
                            }
                        }
                    }
                    else
                    {
                        m_RequestDone.Set();
                        m_receiveState = ReceiveStateType.idle;

                    }
                    break;
            }

            m_recvCount = 0;
        }
        #endregion

        #region sending commands

        /// <summary>
        /// Sends the first bytesToSend bytes of Buffer and returns the adapter's result.
        /// </summary>
        public int _Write(byte[] Buffer, int bytesToSend)
        {
            // The lock keeps writes from other threads apart; _SendText holds it across a command
            // and its trailing CR.
            lock (this)
            {
                return m_Adapter._Write(Buffer, 0, bytesToSend);
            }
        }

        /// <summary>
        /// The text is send by extra-ASCII, the command is ended with one carrage return character
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int _SendText(string text)
        {
            // Null or empty text sends nothing, not even the CR, and returns 0.
            if (!string.IsNullOrEmpty(text))
            {
                // ISO-8859-1 gives exactly one byte per character.
                byte[] buffer = Encoding.GetEncoding("iso-8859-1").GetBytes(text);
                lock (this)
                {
                    _Write(buffer, buffer.Length);
                    // Reuses the first byte of the text buffer as a one-byte CR terminator. The
                    // returned value is the result of this CR write, not the text write. The
                    // re-entrant lock keeps text and CR together.
                    buffer[0] = 13;   /* CR */
                    return _Write(buffer, 1);
                }
            }
            return 0;
        }

        /// <summary>
        /// Every request method purges the adapter, clears the count and sets the state before
        /// sending, so the reply is read under the new state and not mixed with leftover bytes.
        /// </summary>
        public int _GetCommandList()
        {
            m_Adapter._Purge();
            m_recvCount = 0;
            m_receiveState = ReceiveStateType.CommandList;
            return _SendText("PMS:CML?");
        }

        /// <summary>
        /// Clears the map and resets the event before sending, then waits up to 5000 ms for the
        /// empty line that ends the list. On success the polling timer starts; on timeout only a
        /// warning is printed. The send result is returned either way.
        /// </summary>
        public int _GetErrorList()
        {
            m_Adapter._Purge();
            m_recvCount = 0;
            m_receiveState = ReceiveStateType.ErrorList;
            m_ErrorList.Clear();
            m_RequestDone.Reset();
            var result = _SendText("PMS:ERL?");
            if (m_RequestDone.WaitOne(5000))
            {
                m_ReadTimer.Start();
            }
            else
            {
                Console.WriteLine("WARNING: PWMgenerator does not responde, requesting error list");
            }

            return result;
        }

        /// <summary>
        /// Does not wait; the reply is handled later on the receive path.
        /// </summary>
        public int _GetLastError()
        {
            m_Adapter._Purge();
            m_recvCount = 0;
            m_receiveState = ReceiveStateType.LastError;
            return _SendText("PMS:ERR?");
        }

        /// <summary>
        /// The ID itself reaches callers only through CommandReceived; the return value is the send
        /// result, even when the wait times out.
        /// </summary>
        public int _GetDeviceID()
        {
            m_Adapter._Purge();
            m_recvCount = 0;
            m_receiveState = ReceiveStateType.DeviceID;
            m_RequestDone.Reset();
            var result = _SendText("PMS:IDN?");
            if (!m_RequestDone.WaitOne(5000))
            {
                Console.WriteLine("WARNING: PWMgenerator does not responde");
            }
            return result;
        }

        /// <summary>
        /// The reply goes to CommandReceived through the default branch.
        /// </summary>
        public int _GetData()
        {
            m_Adapter._Purge();
            m_recvCount = 0;
            m_receiveState = ReceiveStateType.GetData;
            return _SendText("PMS:DAT?");
        }

        public int _GetStatus()
        {
            m_Adapter._Purge();
            m_recvCount = 0;
            m_receiveState = ReceiveStateType.GetStatus;
            return _SendText("PMS:STB?");
        }

        /// <summary>
        /// Leaves the receive state as it is, and pauses only when the send reported a positive
        /// result.
        /// </summary>
        public int _DeviceClear()
        {
            var result = _SendText("PMS:CLR");
            if (0 < result)
            {
                Tools.Windows.Util.WaitAndSleep(50, 10);
            }
            return result;
        }
        #endregion

        #region commands to set PWM

        /// <summary>
        /// Array index 0 stands for switch 1. Only true entries send commands; e.g. {false, true,
        /// true} configures switches 2 and 3, and entries past the sixth are rejected by the
        /// single-switch overload.
        /// </summary>
        public void _SetPWM(bool[] switches, float frequeny, float dutycycle, bool groundswitch)
        {
            if (switches is null) return;

            int _switch = 0;
            foreach (bool ison in switches)
            {
                _switch++;
                if (ison)
                {
                    _SetPWM(_switch, frequeny, dutycycle, groundswitch);
                }
            }
        }

        /// <summary>
        /// Out-of-range switch (1–6), frequency (0–9999.9) or duty cycle (0–100) sends nothing.
        /// Otherwise two commands go out; switch 2 at 50 Hz and 25 % gives "PM2:FRQ 50.0" then
        /// "PM2:PRO 25.0".
        /// </summary>
        public void _SetPWM(int iswitch, float frequeny, float dutycycle, bool groundswitch)
        {
            if (iswitch < 1 || 6 < iswitch) return;
            if (frequeny < 0f || 9999.9 < frequeny) return;
            if (dutycycle < 0f || 100.0 < dutycycle) return;

            StringBuilder sb = new StringBuilder();
            sb.Append("PM").Append(iswitch.ToString()).Append(':');
            // Invariant culture keeps '.' as the decimal separator, and one decimal is kept: 12.34
            // becomes "12.3".
            sb.Append("FRQ ").Append(frequeny.ToString("0.0", CultureInfo.InvariantCulture));
            _SendText(sb.ToString());

            sb.Clear();
            sb.Append("PM").Append(iswitch.ToString()).Append(':');
            sb.Append("PRO ").Append(dutycycle.ToString("0.0", CultureInfo.InvariantCulture));
            _SendText(sb.ToString());
        }
        #endregion

        /// <summary>
        /// Runs on a timer thread. It skips polling while a device-ID or status request is pending,
        /// because _GetLastError would overwrite that request's receive state.
        /// </summary>
        private void ReadTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            var state = m_receiveState;
            if (state == ReceiveStateType.DeviceID || state == ReceiveStateType.GetStatus) return;
            _GetLastError();
        }


    }
}
