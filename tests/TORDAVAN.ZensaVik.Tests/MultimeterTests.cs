/*
 * Tests two multimeter drivers against text devices on the in-process GPIB bus. Adapter attaches
 * the device at its address and opens a GPIBAdapter on a new QIOController over the shared queues.
 * The Yokogawa test instead hands the driver an adapter that is not open yet. The Keithley device
 * answers fixed numbers to the two MEAS queries, and the Yokogawa device answers item queries from
 * a table that one flag alters, so initialization first passes and then fails.
 */
using System;
using System.Collections;
using GPIBBus;
using Tools.General.IOAdapter;
using TORDAVAN.ZensaVik.Tests.Peers;
using Xunit;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>Multimeters: Keithley 2000 (direct and through a shunt factor), Yokogawa WT3000.</summary>
    public class MultimeterTests : IDisposable
    {
        private readonly Bus m_Bus = new Bus();
        private readonly Queue m_In = new Queue(), m_Out = new Queue();
        private readonly Server m_Server;

        public MultimeterTests()
        {
            m_Server = new Server(m_Bus, m_Out, m_In);
        }

        public void Dispose() => m_Server.Dispose();

        private GPIBAdapter Adapter(short pad, IGPIBDevice device)
        {
            m_Bus.Attach(pad, device);
            GPIBAdapter adapter = new GPIBAdapter(new QIOController(m_In, m_Out), pad, 0, 13, 1);
            Assert.True(adapter._Open());
            return adapter;
        }

        [Fact]
        public void KeithleyReadsVoltageAndCurrent()
        {
            // Any other command yields null, that is no answer.
            TextDevice dmm = new TextDevice(c => c == "MEAS:VOLT?" ? "+5.000000E-02\n" : c == "MEAS:CURR?" ? "+2.500000E-02\n" : null);
            GPIBAdapter adapter = Adapter(11, dmm);
            // With factor 0 the readings come back unchanged: 0.05 V and 0.025 A.
            MultiMeter_KeithleyMM2K direct = new MultiMeter_KeithleyMM2K(adapter, 0);
            Assert.Equal(0.05f, direct._MeasureU(), 5);
            Assert.Equal(0.025f, direct._MeasureI(), 5);
            // above 1 the shunt is a resistance: the current is the voltage across it divided by it
            MultiMeter_KeithleyMM2K shunt = new MultiMeter_KeithleyMM2K(adapter, 100);
            // With 100 the current is 0.05 V / 100 = 0.0005 A, checked to six decimals.
            Assert.Equal(0.0005f, shunt._MeasureI(), 6);
        }

        [Fact]
        public void YokogawaChecksItsItemsAndReadsTheActiveElement()
        {
            string[] items = { "U", "I", "P", "LAMBDA" };
            bool swapped = false;
            TextDevice wt = new TextDevice(c =>
            {
                if (c == "*IDN?") return "YOKOGAWA,WT3000,91K,F1.01\n";
                // Eight values, four for each element; element 2 holds 12, 2, 24 and 1, which the
                // checks below expect.
                if (c == ":NUMERIC:NORMAL:VALUE?") return "230.1,0.5,115.0,0.99,12.0,2.0,24.0,1.0\n";
                if (c.StartsWith(":NUMERIC:NORMAL:ITEM") && c.EndsWith("?"))
                {
                    // The number sits between the 20-character prefix and the trailing "?", so
                    // ITEM6? gives 6 and index 5.
                    int n = int.Parse(c.Substring(20, c.Length - 21)) - 1;
                    string name = items[n % 4];
                    if (swapped && n == 5) name = "P";
                    return name + "," + (1 + n / 4) + "\n";
                }
                return null;
            });
            m_Bus.Attach(12, wt);
            // an adapter nobody opened yet: _Open opens it, as for every multimeter
            Multimeter_YokogawaWT3000 meter = new Multimeter_YokogawaWT3000(new GPIBAdapter(new QIOController(m_In, m_Out), 12, 0, 13, 1), 0, 2, 2);
            Assert.True(meter._Open());
            Assert.True(meter._Initialize());
            Assert.Contains(":NUMERIC:NORMAL:ITEM1 U,1; ITEM2 I,1; ITEM3 P,1; ITEM4 LAMBDA,1; ITEM5 U,2; ITEM6 I,2; ITEM7 P,2; ITEM8 LAMBDA,2", wt.Received);
            Assert.Equal(12f, meter._MeasureU(), 3);
            Assert.Equal(2f, meter._MeasureI(), 3);
            Assert.Equal(24f, meter._MeasureP(0), 3);
            Assert.Equal(1f, meter._MeasurePF(0), 3);

            swapped = true;                               // item 6 is not the current of element 2
            Assert.True(meter._Open());                   // not initialized any more
            Assert.False(meter._Initialize());
            // After the failed check, the voltage reads as NaN instead of a number.
            Assert.True(float.IsNaN(meter._MeasureU()));
        }
    }
}
