/*
 * Tests drive a three-axis moving table and a joystick wrapper only through their public calls and
 * check what comes back. The table test shows that moves are refused with status 95 and no
 * InitDone until a reference run has been made, then checks an absolute move, one step move and a
 * move outside Y's travel. The joystick test fetches the private device object by reflection,
 * feeds it position and button reports, and compares the whole ordered list of raised events in
 * one assert.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Tools.General;
using TORDAVAN.General;
using Xunit;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>The moving table over MotionControl axes, and the joystick's events.</summary>
    public class TableAndJoystickTests
    {
        [Fact]
        public void MovingTableSearchesReferenceAndMoves()
        {
            MotionControl x = new MotionControl("X", 0, 100, 400), y = new MotionControl("Y", 0, 50, 400), z = new MotionControl("Z", 0, 20, 400);
            // The 0.5 and 5 are the step levels the step move uses: after one increase a step of 1
            // in X moves by 5, so X goes from 10 to 15.
            MovingTable table = new MovingTable(x, y, z, 0.5f, 5f, 1);
            Assert.True(table._Initialize());

            ResultTable before = (ResultTable)table._GoTo(10, 20, 5);       // no reference yet
            Assert.Equal(95, before.Status);
            Assert.False(before.InitDone);

            table._GotoInit(0, false, 0, false, 3, true);                    // Z takes 3 as it stands
            // After the reference run the same target is accepted and the reported X, Y and Z
            // equal the request.
            ResultTable at = (ResultTable)table._GoTo(10, 20, 5);
            Assert.True(at.InitDone);
            Assert.Equal(new[] { 10f, 20f, 5f }, new[] { at.X, at.Y, at.Z });
            table._IncreaseStepSize(1);                                      // level count 1 means two levels: 0.5, then 5
            table._MoveXYZstep('X', 1);
            Assert.Equal(15f, ((ResultTable)table._GetXYZ()).X);
            Assert.Equal(95, table._GoTo(10, 60, 5).Status);                // Y beyond its travel
            table._Close();
        }

        [Fact]
        public void JoystickRaisesPositionDoubleClickAndDevice()
        {
            using (Form form = new Form())
            {
                JoyStick stick = new JoyStick(form, 500);
                stick._Initialize();
                List<string> events = new List<string>();
                // Each handler records a string, so both order and content are checked by the
                // single comparison at the end.
                stick.PositionChanged += (px, py, b) => events.Add($"{px},{py},{b}");
                stick.DoubleClick += () => events.Add("double");
                stick.DeviceChanged += a => events.Add("active " + a);
                // the device reports come in through the winmm stand-in
                Joystick device = (Joystick)typeof(JoyStick).GetField("m_JoyStick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stick);
                // Enabling raises the first event in the expected list, "active True".
                stick._Enable(true);
                device.Report(10, 0, false);
                device.Report(10, 0, false);             // no change, no event
                device.Report(10, 0, true);
                device.Report(10, 0, false);
                device.Report(10, 0, true);              // second press: double click
                // After disabling, the report that follows adds nothing, while the device removal
                // still raises "active False".
                stick._Enable(false);
                device.Report(0, 0, false);
                device.Removed();
                Assert.Equal(new[] { "active True", "10,0,False", "10,0,True", "10,0,False", "10,0,True", "double", "active False" }, events);
            }
        }
    }
}
