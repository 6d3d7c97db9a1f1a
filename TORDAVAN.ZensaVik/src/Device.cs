using System;
using Tools.General.IOAdapter;
using TORDAVAN.ZensaVik;
using System.Reflection;
using log4net;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Class that serves as the basis of measure device and control unit classes.
    /// Sub classes may override the methods _Open() and _Close().
    /// </summary>
    public abstract class Device:IDevice
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Public and Protected Fields and Properties

        /// <summary>
        /// Clients communication instance that holds a socket or a GPIB client interface.
        /// </summary>
        protected IOAdapter m_Adapter;

        #endregion Public fields and properties

        #region Public and Protected Methods

        /// <summary>
        /// Open communication to controller. 
        /// </summary>
        /// <returns>True if the adapter is open.</returns>
        public virtual Boolean _Open()
        {
            // With no adapter there is nothing to open, so false is returned instead of throwing.
            if (m_Adapter == null)
                return false;
            // An adapter that is already open is not opened again.
            if (!m_Adapter.IsOpen)
                m_Adapter._Open();

            // Reports the adapter's own state after the attempt, so a failed open returns false.
            return m_Adapter.IsOpen;
        }   //_Open

        /// <summary>
        /// Default must be over written by specific devices.
        /// </summary>
        /// <returns>True by default.</returns>
        public virtual bool _Initialize()
        {
            return true;
        } // _Initialize()

        /// <summary>
        /// Only GPIB adapters take a test log controller. Other adapters ignore the call.
        /// </summary>
        public virtual void _SetTestLogfileController(object controller)
        {
            (m_Adapter as GPIBAdapter)?._SetTestLogfileController(controller);
        }

        public virtual void _SetAbort(bool abort)
        {

        }

        /// <summary>
        /// Close communication to controller.
        /// </summary>
        public virtual void _Close()
        {

            Log.Info("Closing device.");

            // Null safe, so closing a device without an adapter only logs.
            m_Adapter?._Close();
        }   //_Close
        #endregion Public and Protected Methods

    }   //Device
}
