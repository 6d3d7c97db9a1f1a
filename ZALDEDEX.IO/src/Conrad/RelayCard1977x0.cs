/*
 * Drives one or more chained serial relay boards with four-byte frames of command, address, data
 * and an XOR checksum. Connecting sets the serial parameters, sends Setup to address 1 and stores
 * one data byte per answering board in m_boards. That count sizes RelayCount and limits
 * RelayStatus to four boards. Every command goes through CMD_Send, which writes the frame and
 * requires a reply whose command byte is the sent one with all bits inverted. GetData does
 * nothing, so the class is used only through its relay members.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using log4net;

namespace ZALDEDEX.IO.Conrad
{
    /// <summary>
    /// http://www.produktinfo.conrad.com/datenblaetter/100000-124999/103170-da-01-en-RELAY_CARD_FOR_USB_2_8_AND_12_FAST.PDF
    /// RelayCardXL (article number 103181)
    /// </summary>
    public sealed class RelayCard1977x0 : Device<Response, ISERIAL>, IRelayComponent
    {
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These values are the command bytes placed first in each frame; each reply carries the
        /// value XOR 0xFF, so Setup 0x01 is answered with 0xFE.
        /// </summary>
        private enum CMD : byte
        {
            NOP = 0x00, Setup = 0x01, GetPort = 0x02, SetPort = 0x03,
            GetOption = 0x04, SetOption = 0x05, SetSingle = 0x06,
            DelSingle = 0x07, Toggle = 0x08
        }

        protected override void OnBeforeConnect(ISERIAL adapter, Link connection)
        {
            adapter.BaudRate = 19200;
            adapter.DataBits = 8;
            adapter.Parity = Parity.None;
            adapter.StopBits = StopBits.One;
            adapter.Handshake = Handshake.None;
            adapter.DtrEnable = true;
            connection.ReadTimeout = 2000;
            connection.WriteTimeout = 2000;
        }

        protected override void OnAfterConnect(ISERIAL adapter)
        {
            base.OnAfterConnect(adapter);
            List<byte> Boards = new List<byte>();
            byte _cmd, _adr, _data;
            // The first board answers the Setup frame directly. Further boards answer with their
            // own frames, read below until one carries command byte 0x01 or a read fails. The
            // IOException from a read timeout is swallowed, so the boards found so far are kept.
            CMD_Send(CMD.Setup, 1, 0, out _cmd, out _adr, out _data);
            Boards.Add(_data);
            try
            {
                for (int i = 0; i < 255; i++)
                {
                    ReadResponse(out _cmd, out _adr, out _data);
                    if (_cmd == 0x01) // 1 == end of setup
                        break;
                    Boards.Add(_data);
                    Log.Debug($"Add board {i + 2}");
                }
            }
            catch (IOException)
            {
            }

            // m_boards is set only here, so the relay members need a completed connect first.
            m_boards = Boards.ToArray();
        }

        private byte[] m_boards;

        public int NumberOfBoards => m_boards.Length;

        /// <summary>
        /// Sendet einen Befehl an die Relaiskarte.
        /// </summary>
        private void CMD_Send(CMD cmd, byte adr, byte data,
            out byte rCmd, out byte rAdr, out byte rData)
        {
            byte[] cmdBytes = new byte[4];
            cmdBytes[0] = (byte)cmd;
            cmdBytes[1] = adr;
            cmdBytes[2] = data;
            // Checksum example: SetSingle 0x06, address 1 and data 0x04 give 0x06 ^ 0x01 ^ 0x04 =
            // 0x03.
            cmdBytes[3] = (byte)(cmdBytes[0] ^ cmdBytes[1] ^ cmdBytes[2]);
            WriteCommand(cmdBytes);
            ReadResponse(out rCmd, out rAdr, out rData);
            if (rCmd != (byte)(cmdBytes[0] ^ 0xFF))
                throw new IOException($"Wrong answer-frame. Expected {(byte)(cmdBytes[0] ^ 0xFF)}, got {rCmd}");
            Log.Debug($"Sent {cmd},{adr},{data}. Response {rCmd},{rAdr},{rData}");
        }

        private void ReadResponse(out byte rCmd, out byte rAdr, out byte rData)
        {
            // Polls up to 51 times with 20 ms pauses, about one second, before throwing; a
            // checksum mismatch is only logged and the bytes are still returned.
            for (int i = 0; i <= 50; i++)
            {
                if (Link.Adapter.DataAvailable)
                {
                    byte[] LineReadBuffer = new byte[4];
                    Read(LineReadBuffer);
                    rCmd = LineReadBuffer[0];
                    rAdr = LineReadBuffer[1];
                    rData = LineReadBuffer[2];
                    if ((byte)(rCmd ^ rAdr ^ rData) != LineReadBuffer[3])
                        Log.Error("Wrong XOR Checksum");
                    return;
                }

                Thread.Sleep(20);
            }

            throw new IOException("Did not receive Response");
        }

        public int RelayCount => 8 * m_boards.Length;

        /// <summary>
        /// The relay card has no measurement; the reading stays empty.
        /// </summary>
        protected override void GetData(ISERIAL adapter, Response data) { }

        public uint RelayStatus
        {
            get
            {
                // At most four boards fit into the 32-bit status. Reading starts at the highest
                // board so that board 1 ends in the lowest byte: board 2 reporting 0x12 and board
                // 1 reporting 0x34 give 0x1234.
                var buffer = new byte[Math.Min(4, m_boards.Length)];
                uint status = 0;
                for (int i = buffer.Length - 1; i >= 0; i--)
                {
                    byte _cmd, _adr, _data;
                    CMD_Send(CMD.GetPort, (byte)(i + 1), 0, out _cmd, out _adr, out _data);
                    status = (status << 8) | _data;
                }

                return status;
            }
            set
            {
                // Board 1 gets the lowest byte, then value shifts right eight bits per board; bits
                // meant for a fifth or later board are dropped.
                for (int i = 0; i < Math.Min(4, m_boards.Length); i++)
                {
                    byte _cmd, _adr, _data;
                    CMD_Send(CMD.SetPort, (byte)(i + 1), (byte)(value & 0x00FF), out _cmd, out _adr, out _data);
                    value >>= 8;
                }
            }
        }

        public void RelaySet(int relay, bool status)
        {
            // Relays are numbered from 0 across all boards: relay 10 goes to board address 1 +
            // 10/8 = 2 with mask 1 << 2 = 0x04.
            if (relay < 0 || relay >= RelayCount)
                throw new ArgumentOutOfRangeException($"Invalid RelayNo {relay}");
            byte _cmd, _adr, _data;
            CMD_Send(status ? CMD.SetSingle : CMD.DelSingle, (byte)(1 + relay / 8), (byte)(1 << relay % 8), out _cmd,
                out _adr, out _data);
        }
    }
}
