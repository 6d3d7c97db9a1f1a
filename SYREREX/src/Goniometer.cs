/*
 * Wraps a ZALDEDEX GOH1200 goniometer for COM clients: the constructor creates the device and
 * stores it as AOBase's wrapped object, and Connect, Disconnect and MoveTo pass their arguments
 * straight through to it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZALDEDEX.Quantities;
using ZALDEDEX.IO;
using ZALDEDEX.IO.ELVIFEN;
using ZALDEDEX;

namespace SYREREX
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IAOBase), typeof(IGoniometer))]
    [Guid("7293A84C-33CC-4098-8A44-E831909BED3E")]
    public class Goniometer : AOBase, IGoniometer
    {
        protected ZALDEDEX.IO.ELVIFEN.Goniometer goniometer { get => (ZALDEDEX.IO.ELVIFEN.Goniometer)m_WrappedObject; set => m_WrappedObject = value; }

        public Goniometer() : base()
        {
            goniometer = new ZALDEDEX.IO.ELVIFEN.Goniometer(ZALDEDEX.IO.ELVIFEN.Goniometer.GoniType.GOH1200);
        }

        public void Connect(string GoniometerUnitUri, string ControlUnitUri)
            => goniometer.Connect(GoniometerUnitUri, ControlUnitUri);

        public void Disconnect()
           => goniometer.Disconnect();

        /// <summary>
        /// The defaults of two attempts per axis, speed 0 and no stop are handed on unchanged;
        /// their meaning lies with the wrapped goniometer.
        /// </summary>
        public bool MoveTo(float A1, float A2, int attemptsA1 = 2, int attemptsA2 = 2, int maxSpeed1 = 0,
            int maxSpeed2 = 0, bool stopA1 = false, bool stopA2 = false)
            => goniometer.MoveTo(A1, A2, attemptsA1, attemptsA2, maxSpeed1, maxSpeed2, stopA1, stopA2);
    }
}
