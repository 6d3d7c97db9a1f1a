/*
 * Runs the goniometer worker with two control units against simulated instruments on an in-process
 * GPIB bus, with an S1000 head measuring. The Server and the QIOController get the same two queues
 * in opposite order, and every adapter is opened on that controller. The head sits at address 1,
 * whose device answers each read with 1.250E+02, so every measured value is 125 wherever the axes
 * stand. Each test checks where the peer's axes ended up, what the head read and, for the robot,
 * the exact command text, then closes the goniometer in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GPIBBus;
using Tools.General.IOAdapter;
using TORDAVAN.General;
using TORDAVAN.ZensaVik.Tests.Peers;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>
    /// Other control units: the goniometer worker with ControlUnit_G1 (one axis active at a
    /// time) and with ControlUnit_Roboter (commands and positions on separate adapters); an S1000
    /// head measures.
    /// </summary>
    public class ControlUnitTests : IDisposable
    {
        private readonly Bus m_Bus = new Bus();
        /// <summary>
        /// These two queues are the only link between the adapters' controller and the server
        /// attached to the bus.
        /// </summary>
        private readonly Queue m_In = new Queue(), m_Out = new Queue();
        private readonly Server m_Server;
        private readonly QIOController m_Controller;

        public ControlUnitTests()
        {
            m_Server = new Server(m_Bus, m_Out, m_In);
            m_Controller = new QIOController(m_In, m_Out);
            // The command handler returns null for every command, and the read handler always
            // returns the same number.
            m_Bus.Attach(1, new TextDevice(c => null, () => "1.250E+02\r\n"));
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own bus and server.
        /// </summary>
        public void Dispose() => m_Server.Dispose();

        private GPIBAdapter Adapter(short pad)
        {
            // Every adapter differs only in its primary address, and a failed open ends the test
            // at once.
            GPIBAdapter adapter = new GPIBAdapter(m_Controller, pad, 0, 13, 1);
            Assert.True(adapter._Open());
            return adapter;
        }

        private PhotometerUnit_S1000 Head()
        {
            PhotometerUnit_S1000 head = new PhotometerUnit_S1000(Adapter(1));
            head._SetDistance(25, 25, 25, 1);
            return head;
        }

        [Fact]
        public void G1MovesOneAxisAfterTheOther()
        {
            G1Goniometer g1 = new G1Goniometer();
            m_Bus.Attach(17, g1.Device);
            PhotometerUnit_S1000 head = Head();
            // One step table serves both axes; H is limited to -180..180 and V to -90..90.
            float[] diff = { 0.1f, 0.5f, 3f };
            ControlUnit_G1 cu = new ControlUnit_G1(Adapter(17), head, diff, -180, 180, diff, -90, 90);
            Goniometer gonio = new Goniometer(cu, head, null, 10, false);
            Assert.True(gonio._Initialize());
            try
            {
                Assert.Equal(1, gonio._GoTo(6f, -4f));
                Assert.InRange(g1.H, 5.8, 6.2);
                Assert.InRange(g1.V, -4.2, -3.8);   // sent as 356 degrees
                ResultPoint p = (ResultPoint)gonio._ReadXYM();
                // E is the constant 125 from address 1, compared to one decimal place.
                Assert.Equal(125f, p.E, 1);
                Assert.InRange(p.Y, -4.2f, -3.8f);
                // line scan H 0 .. 3 at V 0 in steps of 1 with no scan device (the unit's photometer): one value per point
                Assert.Equal(1, gonio._Scan(0f, 0f, 3f, 1f, false, 2, null));
                // The points H 0, 1, 2 and 3 give four values, all 125 because the device reading
                // does not depend on position.
                Assert.Equal(new[] { 125f, 125f, 125f, 125f }, (List<float>)((ResultData)gonio._GetElist()).Data);
            }
            finally
            {
                gonio._Close();
            }
        }

        [Fact]
        public void RobotDrivesToThePosition()
        {
            RobotGoniometer robot = new RobotGoniometer();
            // The robot peer takes commands at 20 and reports positions at 21, so the unit gets
            // two adapters.
            m_Bus.Attach(20, robot.Commands);
            m_Bus.Attach(21, robot.Position);
            PhotometerUnit_S1000 head = Head();
            ControlUnit_Roboter cu = new ControlUnit_Roboter(Adapter(20), Adapter(21), head);
            Goniometer gonio = new Goniometer(cu, head, null, 10, false);
            Assert.True(gonio._Initialize());
            try
            {
                Assert.Equal(1, gonio._GoTo(3f, -2f));
                Assert.Equal(3.0, robot.C, 2);
                Assert.Equal(-2.0, robot.G, 2);
                // The move carries the target with two decimals followed by 6.00 and 1.00, and the
                // match includes the newline.
                Assert.Contains("moveCGamma 3.00 -2.00 6.00 1.00\n", robot.Commands.Received);
                ResultPoint p = (ResultPoint)gonio._ReadXYM();
                Assert.Equal(new[] { 3f, -2f, 125f }, new[] { p.X, p.Y, p.E });
                Assert.Equal(1, gonio._GoTo(1f, 1f));     // a second move keeps the ramp
                Assert.Contains("moveCGamma 1.00 1.00 6.00 1.00\n", robot.Commands.Received);
            }
            finally
            {
                gonio._Close();
            }
        }
    }
}
