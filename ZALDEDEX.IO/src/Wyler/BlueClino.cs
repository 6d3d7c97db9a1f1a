using System;
using System.IO.Ports;
using System.Net.Sockets;
using ZALDEDEX.Quantities;

namespace ZALDEDEX.IO.Wyler
{
    /// <summary>
    /// Der BlueClino-Sensor enthält einen USB-RS232 - Wandler
    /// 9600 Bd, 7 Bit, 2 Stop bits und keine Parity
    /// </summary>
    public sealed class BlueClino : Device<ResponseData<Angle>, ISERIAL, ITEXT>
    {
        private byte nDeviceAddress = 0;

        private static string MakeSendString(string cmd)
        {
            int nChecksum = 0;
            for (int i = 0; i < cmd.Length; i++)
                nChecksum += Convert.ToByte(cmd[i]) - (cmd[i] <= '9' ? '0' : ('A' - 10));
            return $"~~~~~~{cmd}{(byte) (nChecksum & 0xFF):X2}\r";
        }

        private void SendCommand(byte adr, Opcode opcode, long data)
        {
            // Stale status text is dropped so the read that follows sees only this command's
            // answer.
            Link.Adapter.DiscardInBuffer();
            // Frame layout: ten zeros, 2 hex address digits, 1, opcode digit, 8 hex data digits.
            string send = "0000000000" + $"{adr:X2}{0x01:X1}{(byte) opcode:X1}{data:X8}";
            send = MakeSendString(send);
            Write(send);
            // Im Prinzip warten wir minimum 100 ms auf die Antwort
            // dabei gibt der BlueClino-Sensor Status-Meldungen aus
            // der Haupt-Teil kommt erst bis zu 6 Zeichen nach diesem Zeitraum
            // d.h. man sollte den Inbuffer leeren KÖNNTE man aber auch beachten
            // weil sich da Daten an den Anfang schieben...
            System.Threading.Thread.Sleep(120);
        }

        private void TransferMessageOk(byte _nDeviceAddress, Opcode _nOpcode,
            long _nOutputData, out long _nInputData)
        {
            SendCommand(_nDeviceAddress, _nOpcode, _nOutputData);

            // Read Response
            _nInputData = 0;
            //Answer:  ~~~~Status~~ Answer _Data _CHKsum\r
            byte[] Buffer = new byte[40];
            int RxBytesBlueClino = Link.Receive(Buffer, Buffer.Length);
            // A full answer is at least 24 bytes; anything shorter counts as a failed exchange.
            if (RxBytesBlueClino < 24)
                throw new IOException($"BlueClino problem (got {RxBytesBlueClino})");

            // The 8 hex data digits sit just before the 2 checksum digits and the CR.
            for (int i = RxBytesBlueClino - 11; i < RxBytesBlueClino - 3; i++)
            {
                _nInputData <<= 4;
                _nInputData += (Buffer[i] - (Buffer[i] >= 'A' ? 'A' - 10 : '0'));
            }
        }
        
        public BlueClino()
        {
            GetDataDelay = 300;
        }

        /// <summary>
        /// based on ELVIFEN_BlueClino_SW_20200817.zip
        /// </summary>
        /// <param name="adapter"></param>
        protected override void OnBeforeConnect(ISERIAL adapter, Link connection)
        {
            adapter.BaudRate = 9600;
            adapter.DataBits = 7;
            adapter.Parity = Parity.None;
            adapter.StopBits = StopBits.Two;
            adapter.Handshake = Handshake.None;
            adapter.ReadTimeout = 2000; // Dokumentation sagt 30 ms, das dürfte aber unrealistisch sein
        }

        protected override void OnAfterConnect(ISERIAL adapter)
        {
            // The command is sent once before the transfer, which sends it again.
            SendCommand(255, Opcode.ReadId, 0);
            // Version auslesen
            long nInputData;
            TransferMessageOk(255, Opcode.ReadId, 0x55AA55AA, out nInputData);
            int ChipSoftwareVersion = (int) ((nInputData >> 16) & 0xFFFF);
            int ChipSerialType = (int) (nInputData & 0xFFFF);
            SendCommand(255, Opcode.ReadSnAndAddr, 0);
            TransferMessageOk(255, Opcode.ReadId, 0x55AA55AA, out nInputData);
            nDeviceAddress = (byte) ((nInputData >> 24) & 0xFF);
            int nSerNo = (int) (nInputData & 0x7FFFF);
            // A serial of 12345 gives 'A' + "2345"; the ten-thousands digit picks the letter,
            // starting at 1 = 'A'.
            char cSerChar = (char) (nSerNo / 10000 - 1 + 'A');
            SerialNumber = cSerChar + (nSerNo % 10000).ToString("0000");
            Model = "BlueClino " + ChipSerialType + " Addr." + nDeviceAddress;
            Version = ChipSoftwareVersion.ToString();
        }

        protected override void GetData(ISERIAL adapter, ResponseData<Angle> data)
        {
            SendCommand(nDeviceAddress, Opcode.ReadAngle, 0); // Next Send Clears Input
            long nInputData;
            TransferMessageOk(nDeviceAddress, Opcode.ReadId, 0x55AA55AA, out nInputData);
            // The angle is a 28-bit two's-complement value; bit 27 gives the sign, which is
            // extended into the upper bits.
            nInputData &= 0x0FFFFFFF;
            if ((nInputData & 0x08000000) != 0)
                nInputData |= 0xF0000000;
            // Raw counts are scaled to degrees by 180 / 52707178.53, rounded to 4 decimals.
            double dTiltAngle = Math.Round((((int) nInputData) * 180f / 52707178.533289135), 4);
            data.SetData(new Angle { Value = dTiltAngle });
        }

        protected override void GetData(ITEXT adapter, ResponseData<Angle> data)
        {
            data.SetData(Angle.Parse(adapter.ReadLine()));
        }
    }
}
