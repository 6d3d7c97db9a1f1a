/*
 * Controls a filter wheel through a text protocol in which the device echoes each command and
 * closes its answer with a "\r> " prompt. CmdOrQuery handles every exchange: it appends a carriage
 * return, checks the echo, strips it, and turns a "Command error" answer into an
 * ArgumentException. Connecting applies BaudRate, then reads Model and Version from the *idn?
 * answer. On a serial adapter the stepper count and position go to the device; when the adapter is
 * an ITEXT they are kept in local fields instead.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using System.Reflection;

namespace ZALDEDEX.IO.ThorLabs
{
    /// <summary>
    /// The Thorlabs FW102C - Filter Wheel with 6 Positions
    /// It communicates via serial devices
    /// </summary>
    public class ThorLabsFW : Device<Response, ISERIAL, ITEXT>, IStepperComponent
    {
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The answer must start with the echoed text. One character after the echo is skipped, so
        /// "pos?" plus one separator plus "3" yields "3", and an answer that is only the echo
        /// yields an empty string.
        /// </summary>
        private string CmdOrQuery(string cmdOrQuery)
        {
            Write(cmdOrQuery + "\r");
            string response = Link.ReceiveTo(Encoding, "\r> ");
            if (!response.StartsWith(cmdOrQuery))
                throw new IOException("The device does not answer correctly");
            response = cmdOrQuery.Length == response.Length
                ? string.Empty
                : response.Substring(cmdOrQuery.Length + 1);
            if (response.StartsWith("Command error"))
                throw new ArgumentException($"{cmdOrQuery} invalid");
            return response;
        }

        /// <summary>
        /// Only 9600 and 115200 are accepted; OnBeforeConnect reads the value, so a change applies
        /// at the next connect.
        /// </summary>
        private int _BaudRate = 115200;

        public int BaudRate
        {
            get => _BaudRate;
            set
            {
                switch (value)
                {
                    case 9600:
                    case 115200:
                        _BaudRate = value;
                        break;
                    default:
                        throw new ArgumentException($"Baud rate {value} invalid - only 9600 and 115200 are supported");
                }
            }
        }

        protected override void OnBeforeConnect(ISERIAL adapter, Link connection)
        {
            adapter.BaudRate = BaudRate;
            adapter.DataBits = 8;
            adapter.Parity = Parity.None;
            adapter.StopBits = StopBits.One;
            adapter.ReadTimeout = 3500;  // if the wheel moves, it takes time ...
            adapter.WriteTimeout = 500;
        }

        protected override void OnAfterConnect(ISERIAL adapter)
        {
            // Model is the text before the word version and Version the text after it, with
            // whitespace between them.
            var match = Regex.Match(CmdOrQuery("*idn?"), "(.+)\\s+version\\s+(.+)");
            var groups = match.Groups;
            if (groups.Count != 3)
                throw new IOException("The connected device does not appear to be a ThorLabsFW");
            Model = groups[1].Value;
            Version = groups[2].Value;
        }

        /// <summary>
        /// According to ThorLabs that many positions the FW102C can have
        /// </summary>
        public int StepperCount
        {
            get
            {
                // int.Parse throws if the device answers with anything but a number.
                if (!(Link.Adapter is ITEXT)) // IGen-Situation?
                    return int.Parse(CmdOrQuery("pcount?"));
                else
                    return SimuStepperCount;
            }

            set
            {
                if (Link.Adapter is ITEXT) // IGen-Situation?
                    SimuStepperCount = value;
                else
                    CmdOrQuery($"pcount={value}");
            }
        }

        /// <summary>
        /// The start values of 12 positions and position 1 serve only while the adapter is an
        /// ITEXT.
        /// </summary>
        int SimuStepperCount = 12;

        /// <summary>
        /// The actual postion - you can also set it.
        /// Background: Software switching the filter
        /// </summary>
        public int StepperPosition
        {
            get
            {
                if (!(Link.Adapter is ITEXT)) // IGen-Situation?
                    return int.Parse(CmdOrQuery("pos?"));
                else
                    return SimuStepperPosition;
            }
            set
            {
                if (Link.Adapter is ITEXT) // IGen-Situation?
                    SimuStepperPosition = value;
                else
                    CmdOrQuery($"pos={value}");
            }
        }

        int SimuStepperPosition = 1;

        /// <summary>
        /// The filter wheel has no measurement; the reading stays empty.
        /// </summary>
        protected override void GetData(ISERIAL adapter, Response data) { }

        protected override void GetData(ITEXT adapter, Response data) { }
    }
}
