using System;
using System.Windows.Forms;
using Tools.General;

namespace TORDAVAN.ZensaVik
{
    public class JoyStick
    {
        #region JoyStick Declarers

        /// <summary>
        ///  represents the method that will handle the <see cref="JoyStick.PositionChanged" /> event.
        /// </summary>
        public delegate void PositionChangedHandler(int X, int Y, bool BtnPressed);
        /// <summary>
        ///  represents the method that will handle the <see cref="JoyStick.DoubleClick" /> event.
        /// </summary>
        public delegate void DoubleClickHandler();
        /// <summary>
        ///  represents the method that will handle the <see cref="JoyStick.DeviceChanged" /> event.
        /// </summary>
        public delegate void DeviceChangedHandler(bool active);

        /// <summary>
        /// The “PositionChanged” event occurs if the position of the joystick changes.
        /// </summary>
        public event PositionChangedHandler PositionChanged;
        /// <summary>
        /// The “DoubleClick” event occurs if the button is double-clicked.
        /// </summary>
        public event DoubleClickHandler DoubleClick;
        /// <summary>
        /// The “DeviceChanged” event occurs if the device changes its status.
        /// </summary>
        public event DeviceChangedHandler DeviceChanged;

        #endregion JoyStick Declarers

        #region JoyStick Members

        private Joystick m_JoyStick;
        private IntPtr m_WHandle;
        private int m_DblClickIntervallMsec;

        #endregion JoyStick Members

        #region JoyStick Constructor

        /// <summary>
        /// Keeps the main window handle; the device itself is only created by _Initialize, so
        /// events are not raised before that.
        /// </summary>
        public JoyStick(Form mainwindow, int dblcklickintervall)
        {
            m_WHandle = mainwindow.Handle;
            m_DblClickIntervallMsec = dblcklickintervall;
        }

        #endregion JoyStick Constructor

        #region JoyStick Methods

        /// <summary>
        /// Initialisiert das <see cref="Joystick"/>-Objekt.
        /// </summary>
        public void _Initialize()
        {
            m_JoyStick = new Joystick(m_WHandle, m_DblClickIntervallMsec);
            m_JoyStick.PositionChanged += new Joystick.PositionChangedHandler(_m_JoyStick_PositionChanged);
            m_JoyStick.DoubleClick += new Joystick.DoubleClickHandler(_m_JoyStick_DoubleClick);
            m_JoyStick.DeviceChanged += new Joystick.DeviceChangedHandler(_m_JoyStick_DeviceChanged);
        }

        /// <summary>
        /// ruft <see cref="PositionChangedHandler"/>
        /// </summary>
        private void _m_JoyStick_PositionChanged(int X, int Y, bool BtnPressed)
        {
            if (PositionChanged != null)
            {
                PositionChanged(X, Y, BtnPressed);
            }
        }

        private void _m_JoyStick_DoubleClick()
        {
            if (DoubleClick != null)
            {
                DoubleClick();
            }
        }

        private void _m_JoyStick_DeviceChanged(bool active)
        {
            if (DeviceChanged != null)
            {
                DeviceChanged(active);
            }
        }

        /// <summary>
        /// Before _Initialize this does nothing.
        /// </summary>
        public void _Enable(bool enable)
        {
            if (m_JoyStick != null)
            {
                m_JoyStick._Enable(enable);
            }
        }

        #endregion JoyStick Methods
    }
}
