/*
 * Wraps a ZALDEDEX.IO.Mahr.MarCator1075R distance sensor for COM clients by storing it in the base
 * ELVIFEN42Device field. It adds no members of its own beyond its constructors.
 */
using System;
using ZALDEDEX.IO.Mahr;

namespace SYREREX
{
    /// <summary>
    /// The Mahr MarCator 1075R distance sensor
    /// http://www.mahr.de
    /// </summary>
    /// <seealso cref="IMarCator1075R"/>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDevice), typeof(ISensor), typeof(IMarCator1075R))]
    [System.Runtime.InteropServices.Guid("1568E410-D0FA-471D-80BE-C53841ABCD01")]
    public class MarCator1075R : Sensor, IMarCator1075R
    {
        /// <summary>
        /// interal constructor
        /// </summary>
        internal MarCator1075R(ZALDEDEX.IO.Mahr.MarCator1075R marCator1075R)
        {
            // Both constructors end here, so ELVIFEN42Device holds either the MarCator1075R passed
            // in or a newly created one.
            ELVIFEN42Device = marCator1075R;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MarCator1075R() : this(new ZALDEDEX.IO.Mahr.MarCator1075R())
        {
        }
    }
}
