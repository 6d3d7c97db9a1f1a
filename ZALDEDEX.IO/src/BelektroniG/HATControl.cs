using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using log4net;
using ZALDEDEX.Quantities;

namespace ZALDEDEX.IO.BelektroniG
{
    /// <summary>
    /// HAT Control ist ein Belektronig Produkt https://www.belektronig.de
    /// Das Gerät arbeitet in vielen Fällen als USBSerial
    /// </summary>
    public sealed class HATControl : Device<ResponseData<Temperature>, ISERIAL, ITEXT>
    {
        /// <summary>
        /// Wir haben einen Int32 in MSB first - also 4 Byte die wir "zusammenbauen" müssen
        /// </summary>
        /// <returns></returns>
        private int ReceiveInt32()
        {
            // Bytes arrive MSB first, e.g. 00 00 61 A8 gives 25000, which callers read as 25.000
            // degrees.
            byte[] inp = new byte[4];
            // nach dem S1 Command sind 4 Bytes im MSB-first Format zu erwarten
            Read(inp);
            // byte1<<24 + byte2<<16 + byte3<<8 + byte4
            return (((((inp[0] << 8) + inp[1]) << 8) + inp[2]) << 8) + inp[3];
        }
        
        /// <summary>
        /// Holt oder setzt den aktuellen SollWert-Temperatur in Grad
        /// </summary>
        public float SetPointTemperature
        {
            get
            {
                WriteCommand("S1");
                var value = ReceiveInt32();
                // The device works in thousandths of a degree.
                return value / 1000f;
            }
            set
            {
                // Rounds toward zero to thousandths; 21.5 is sent as 21500, and values beyond
                // about ±2147483 degrees overflow the int.
                int sendval = (int)(value*1000);
                byte[] setcmd =
                {
                    (byte) 's', (byte) '1',
                    (byte) (sendval >> 24), // MSB first
                    (byte) ((sendval >> 16) & 0xFF),
                    (byte) ((sendval >> 8) & 0xFF),
                    (byte) ((sendval >> 0) & 0xFF),
                    (byte) 13 // CR abschliessend
                };
                WriteCommand(setcmd);
                // die Adapter pruefen selber wann sie warten - aber hier ist es wichtig die kurz zu warten
                // da das Programmieren des EEProm wie angegeben 2..4 ms dauert. Dauert es länger - dann wird als Antwort
                // erst nach der internen Programmierzeit die Zahl 0x01 zurückgeschickt.
                byte[] replbuf = new byte[1];
                // The EEPROM write takes a few milliseconds, so the reply byte is read only after
                // this pause.
                Thread.Sleep(50);
                // und abschliessend antworten die Controller mit 0x01 im Erfolgsfall - das bleibt ansonst unausgewertet
                int cnt = Read(replbuf);
                // A wrong reply byte is only logged, but no reply at all throws.
                if (cnt == 1)
                {
                    if (replbuf[0] != 1)
                        Log.Error("Oh je - HAT Control Answer=" + replbuf[0]);
                }
                else
                {
                    throw new IOException("HAT Control - nix answer");
                }
            }
        }

        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnBeforeConnect(ISERIAL adapter, Link connection)
        {
            adapter.BaudRate = 9600;
            adapter.DataBits = 8;
            adapter.Handshake = Handshake.None;
            adapter.StopBits = StopBits.One;
            adapter.ReadTimeout = 2000;
            adapter.WriteTimeout = 2000;
        }

        /// <summary>
        /// Nach dem Connect werden Modell, Seriennummer und Firmware-Version ausgelesen.
        /// </summary>
        /// <param name="adapter"></param>
        protected override void OnAfterConnect(ISERIAL adapter)
        {
            // Model Number holen
            // N1 Command liefert 4 Byte Ascii mit der TypeNumber
            WriteCommand("N1");
            // N1 answers with 4 ASCII bytes, and trailing padding is trimmed.
            Model = Read(4).TrimEnd();
            // Eindeutige NBummer auslesen
            WriteCommand("N2");
            SerialNumber = ReceiveInt32().ToString();
            // Die installierte Firmware Version beschaffen.
            WriteCommand("N3");
            // The number is formatted in groups, e.g. 1002003 shows as 01.002.003.
            Version = $"{ReceiveInt32():00\\.000\\.000}";
        }

        protected override void GetData(ISERIAL adapter, ResponseData<Temperature> data)
        {
            WriteCommand("T1");
            // nach dem T1 Command sind 4 Bytes im MSB-first Format zu erwarten
            data.SetData(new Temperature { Value = ReceiveInt32() / 1000f });
        }

        /// <summary>
        /// Runs after every command, so each query waits 20 ms before its answer is read.
        /// </summary>
        protected override void OnAfterWriteCommand(byte[] command)
        {
            // wir warten ein wenig weil der HatControl etwas braucht (Wunder der Software)
            Thread.Sleep(20);
        }

        protected override void GetData(ITEXT adapter, ResponseData<Temperature> data)
        {
            data.SetData(Temperature.Parse(adapter.ReadLine()));
        }
    }
}
