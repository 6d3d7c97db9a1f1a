/*
 * Talks to a telecontroller or MCU2 over a serial line or a text adapter. Replies are read up to a
 * carriage return, or as one line on the text adapter. The serial port is configured before
 * connecting. After connecting, only type 2 is identified: an IDN? query must return the MCU2 name
 * as its second space-separated word.
 */
using System;
using System.IO.Ports;

namespace ZALDEDEX.IO.ELVIFEN
{
    using Quantities;

    /// <summary>
    /// Hardware definition of telecontroller or MCU2 (Type = 2)
    /// </summary>
    public class TeleControl : Device<ResponseData<string>, ISERIAL, ITEXT>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Type of telecontroller interface (0=polarimeter, 1=colorimeter, 2=MCU2)
        /// </summary>
        public readonly int Type;

        /// <summary>
        /// default constructor (setting Type to 2)
        /// <seealso cref="TeleControl(int)"/>
        /// </summary>
        public TeleControl() : this(2) { }

        /// <summary>
        /// main constructor
        /// </summary>
        /// <param name="Type">0=polarimeter, 1=colorimeter, 2=MCU2</param>
        public TeleControl(int Type)
        {
            // An out-of-range type is not rejected; it is logged and replaced with 2, so the MCU2
            // identification check then runs on connect.
            if (Type < 0 || Type > 2)
            {
                Log.Warn($"illegal Type {Type} given - asuming 2");
                Type = 2;
            }
            this.Type = Type;
            // Commands end with a carriage return, which matches the terminator that GetData reads
            // replies up to.
            EOL = "\r";
        }

        protected override void GetData(ISERIAL adapter, ResponseData<string> response) => response.SetData(adapter.ReceiveTo(Encoding, "\r"));

        protected override void OnBeforeConnect(ISERIAL adapter, Link connection)
        {
            // The port is fixed at 9600 baud, 8 data bits, no parity, one stop bit and no
            // handshake, with DTR raised.
            adapter.BaudRate = 9600;
            adapter.DataBits = 8;
            adapter.Parity = Parity.None;
            adapter.StopBits = StopBits.One;
            adapter.Handshake = Handshake.None;
            adapter.DtrEnable = true;
            adapter.ReadTimeout = 1500;
        }

        protected override void OnAfterConnect(ISERIAL adapter)
        {
            // Types 0 and 1 connect without any identification.
            if (Type != 2)
                return;
            string[] reply;
            try
            {
                WriteCommand("IDN?");
                // For example, "X ELVIFEN-MCU2 1.0" gives Model "ELVIFEN-MCU2" and Version "1.0".
                reply = Link.ReceiveTo(Encoding, "\r").Split(' ');
            }
            catch (Exception ex)
            {
                throw new IOException("No MCU2 found." + ex.Message);
            }
            if (reply[1] != "ELVIFEN-MCU2")
                throw new IOException("No MCU2 found.");
            Model = reply[1];
            Version = reply[2];
        }

        protected override void GetData(ITEXT adapter, ResponseData<string> response) => response.SetData(adapter.ReadLine());
    }
}
