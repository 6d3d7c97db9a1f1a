// Stand-in for the Windows joystick driver wrapper (winmm joystick capture, whose position and
// button messages go to a window). There is no joystick here: the device's reports are handed
// in through Report, and the wrapper's own work - change detection, double-click timing,
// enabling and device presence - is done on them.
using System;

namespace Tools.General
{
    public class Joystick
    {
        public delegate void PositionChangedHandler(int X, int Y, bool BtnPressed);
        public delegate void DoubleClickHandler();
        public delegate void DeviceChangedHandler(bool active);

        public event PositionChangedHandler PositionChanged;
        public event DoubleClickHandler DoubleClick;
        public event DeviceChangedHandler DeviceChanged;

        private readonly IntPtr m_WindowHandle;
        private readonly int m_DblClickMsec;
        private bool m_Enabled = true;
        private bool m_Active;
        private int m_X;
        private int m_Y;
        private bool m_Button;
        private DateTime m_LastPress = DateTime.MinValue;

        public Joystick(IntPtr windowHandle, int dblClickIntervallMsec)
        {
            m_WindowHandle = windowHandle;
            m_DblClickMsec = dblClickIntervallMsec;
        }

        /// <summary>While disabled, reports raise no position or click events.</summary>
        public void _Enable(bool enable)
        {
            m_Enabled = enable;
        }

        /// <summary>
        /// One report of the device: stick position and button. The first report makes the device
        /// active (DeviceChanged true); changes raise PositionChanged; two presses within the
        /// double-click interval raise DoubleClick.
        /// </summary>
        public void Report(int x, int y, bool button)
        {
            if (!m_Active)
            {
                m_Active = true;
                DeviceChanged?.Invoke(true);
            }
            bool changed = x != m_X || y != m_Y || button != m_Button;
            bool pressed = button && !m_Button;
            m_X = x;
            m_Y = y;
            m_Button = button;
            if (!m_Enabled)
                return;
            if (changed)
                PositionChanged?.Invoke(x, y, button);
            if (pressed)
            {
                DateTime now = DateTime.Now;
                if ((now - m_LastPress).TotalMilliseconds <= m_DblClickMsec)
                {
                    DoubleClick?.Invoke();
                    now = DateTime.MinValue;
                }
                m_LastPress = now;
            }
        }

        /// <summary>The device was unplugged.</summary>
        public void Removed()
        {
            if (!m_Active)
                return;
            m_Active = false;
            DeviceChanged?.Invoke(false);
        }
    }
}
