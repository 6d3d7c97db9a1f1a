/*
 * Reads an inclinometer over a 9600 baud serial link with 7 data bits and 2 stop bits, using hex
 * text telegrams. SendCommand sends one telegram and checks the echoed line. Each caller then
 * reads the real answer as a second CR-terminated line and takes fixed positions counted from its
 * end. Connecting reads the sensor address, the chip version and type, and three EEPROM bytes of
 * the serial number. GetData sends ReadAngle to the stored address and turns seven hex digits into
 * degrees.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using log4net;
using ZALDEDEX.Quantities;
using ThreadPriority = System.Threading.ThreadPriority;

namespace ZALDEDEX.IO.Wyler
{
    public sealed class ClinotronicPLUS : Device<ResponseData<Angle>, ISERIAL, ITEXT>
    {
        /// <summary>
        /// Stays 0 until OnAfterConnect stores the address returned by SensorAddress.
        /// </summary>
        private byte myAddress = 0;

        // adr must be 255 in Upload State
        private void SendCommand(byte adr, Opcode opcode, int data)
        {
            // The telegram holds two hex digits of address, the digit 1, one opcode digit and
            // eight data digits; data 0x0A00 becomes 00000A00.
            string telegram = $"{adr:X2}{0x01:X1}{(byte) opcode:X1}{data:X8}";
            int nChecksum = 0;
            // The checksum adds the value of each hex digit (0-9 for digits, 10-15 for letters)
            // and appends the low byte as two hex digits; "FF" alone would add 15 + 15 = 30,
            // written 1E.
            for (int i = 0; i < telegram.Length; i++)
                nChecksum += Convert.ToByte(telegram[i]) - (telegram[i] <= '9' ? '0' : ('A' - 10));
            telegram = $"~~~~~~{telegram}{(byte) (nChecksum & 0xFF):X2}";

            // Twice Startsequence to empty Upload State on Clinotronic side
            Write(telegram + "\r"); // for timeout calculation
            string response = Link.ReceiveTo(Encoding, "\r");
            // The received line must end with the telegram minus its first tilde, otherwise the
            // exchange counts as failed.
            if (!response.EndsWith(telegram.Substring(1)))
                throw new IOException($"Wyler Response mismatch [{telegram}]->[{response}]");
        }

        private byte SensorAddress()
        {
            SendCommand(255, Opcode.ReadEEPROM, 0);
            string rbuf = Link.ReceiveTo(Encoding, "\r");
            int idx = rbuf.Length - 11;
            // The character eleven from the end must be 0. The two characters four from the end,
            // which also become the returned hex address, must not be 00.
            if (rbuf.Substring(idx, 1) != "0" || rbuf.Substring(idx + 7, 2) == "00")
                throw new IOException("Wyler problem");
            return byte.Parse(
                rbuf.Substring(rbuf.Length - 4, 2),
                System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        public ClinotronicPLUS()
        {
            GetDataDelay = 300;
        }


        protected override void OnBeforeConnect(ISERIAL adapter, Link connection)
        {
            adapter.BaudRate = 9600;
            adapter.DataBits = 7;
            adapter.Parity = Parity.None;
            adapter.StopBits = StopBits.Two;
            adapter.Handshake = Handshake.None;
            adapter.ReadTimeout = 1000;
        }

        protected override void OnAfterConnect(ISERIAL adapter)
        {
            /* Get Sensoradresse */
            myAddress = SensorAddress();

            /* Get Firmwareversion */
            /* und chipserial */
            int nChipSoftwareVersion, nChipSerialType;

            SendCommand(255, Opcode.ReadId, 0);
            string rbuf = Link.ReceiveTo(Encoding, "\r");
            int idx = rbuf.Length - 11;
            if (rbuf.Substring(idx, 1) != "0")
                throw new IOException("Wyler-Problem");
            // Three hex digits nine from the end give the software version, and three hex digits
            // five from the end give the chip type.
            nChipSoftwareVersion = int.Parse(
                rbuf.Substring(rbuf.Length - 9, 3),
                System.Globalization.NumberStyles.AllowHexSpecifier);
            nChipSerialType = int.Parse(
                rbuf.Substring(rbuf.Length - 5, 3),
                System.Globalization.NumberStyles.AllowHexSpecifier);

            /* Get serial no */
            SendCommand(255, Opcode.ReadEEPROM, 0x0A00);
            string rbuf1 = Link.ReceiveTo(Encoding, "\r");
            string sn1 = rbuf1.Substring(rbuf1.Length - 4, 2);
            SendCommand(255, Opcode.ReadEEPROM, 0x0B00);
            string rbuf2 = Link.ReceiveTo(Encoding, "\r");
            string sn2 = rbuf2.Substring(rbuf2.Length - 4, 2);
            SendCommand(255, Opcode.ReadEEPROM, 0x0C00);
            string rbuf3 = Link.ReceiveTo(Encoding, "\r");
            // The byte read from 0x0C00 is the most significant and the one from 0x0A00 the least,
            // so answers 39, 30 and 00 give 0x003039 = 12345.
            int nSerNo = int.Parse(rbuf3.Substring(rbuf3.Length - 4, 2) + sn2 + sn1,
                System.Globalization.NumberStyles.AllowHexSpecifier);
            Model = "Wyler Typ " + nChipSerialType + " Adr." + myAddress;
            Version = nChipSoftwareVersion.ToString();
            // The ten-thousands are offset from 64 to form a letter, so 12345 gives 'A' followed
            // by 2345; numbers from 259999 upward give '?'.
            SerialNumber =
                (nSerNo < 259999 ? Convert.ToChar(nSerNo / 10000 + 64) : '?')
                + (nSerNo % 10000).ToString("0000");
        }

        /*
         * Methoden zum Auslesen spezifischer Informationen
         */
        protected override void GetData(ISERIAL adapter, ResponseData<Angle> data)
        {
            SendCommand(myAddress, Opcode.ReadAngle, 0);
            string response = Link.ReceiveTo(Encoding, "\r");
            int idx = response.Length - 9;
            // Seven zero digits count as no reading. Shifting the 28-bit value left by four into
            // an int makes its top bit the sign, so 0100000 gives 3.5810 degrees and F000000 gives
            // -57.2958.
            if (response.Substring(idx, 7) == "0000000")
                throw new IOException("Winkel, Winkel an der Wand ...");
            // LEIDER ist der Clinotronic etwas überzeugt: wegen 451*1000*360/67305483 = 2.4140625 Grad
            // und nicht 2.25 Grad - was nach 4 Drehungen ein volles Bit wäre -
            // stattdessen 67089663 wäre richtig ... gemessen ist aber dies:
            // siehe auch den X-Wert im EEProm bei 0x2240
            // nochmal die Stelle: Offset=2246 : x31,x41,x1E,x48 FF FF FF FF X14,X11,X11,X1F X21,X0D,X4D,X15 ...
            double dTiltAngle = Math.Round(((int) (int.Parse(
                                    response.Substring(idx, 7),
                                    System.Globalization.NumberStyles.HexNumber) << 4)) * 180.0 / 843314856.5326262, 4);
            data.SetData(new Angle { Value = dTiltAngle });
        }

        protected override void GetData(ITEXT adapter, ResponseData<Angle> data)
        {
            data.SetData(Angle.Parse(adapter.ReadLine()));
        }
    }
}
