using System;
using ZALDEDEX.IO.ELVIFEN;

namespace SYREREX
{
    /// <summary>
    /// Implements the SYREREX IS1000MuxDataReading interface
    /// </summary>
    /// IS1000MuxReading
    /// IReading
    /// IAOBase
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IReading), typeof(IS1000MuxReading))]
    [System.Runtime.InteropServices.Guid("8B5C2DEF-8FBC-447E-AC65-0BB8EF6088C8")]
    public class S1000MuxReading : Reading, IS1000MuxReading
    {
        /// <summary>
        /// Casts the base reading each time; instances made with the parameterless constructor may
        /// not hold S1000 data, and the cast then fails.
        /// </summary>
        private ZALDEDEX.IO.ELVIFEN.S1000Mux.Data S1000Reading
        {
            get {
                // The base class stores the value as a general response, so the subtype has to be
                // recovered here.
                return (ZALDEDEX.IO.ELVIFEN.S1000Mux.Data)reading;
            }
        }

        /// <summary>
        /// Internal constructor that catches ZALDEDEX objects
        /// </summary>
        internal S1000MuxReading(ZALDEDEX.IO.ELVIFEN.S1000Mux.Data reading): base((ZALDEDEX.IO.Response)reading)
        {
        }

        /// <summary>
        /// Protected constructor for Java Clients only
        /// </summary>
        protected S1000MuxReading()
        {
        }

        /// <summary>
        /// float Value
        /// </summary>
        public float Value
        {
            // Each getter reads from the stored reading object, so the values stay fixed for this
            // instance.
            get
            {
                return S1000Reading.Value;
            }
        }

        /// <summary>
        /// int Status
        /// </summary>
        public int Status
        {
            get
            {
                // Status is passed on unchanged; its codes are defined by the device library.
                return S1000Reading.Status;
            }
        }

        /// <summary>
        /// int Group
        /// </summary>
        public int Group
        {
            get
            {
                // Group and Input report where the value was taken, which can be compared with
                // what was set on S1000Mux.
                return S1000Reading.Group;
            }
        }

        /// <summary>
        /// int Input
        /// </summary>
        public int Input
        {
            get
            {
                return S1000Reading.Input;
            }
        }
    }

}
