/*
 * Wraps a ZALDEDEX.Data.Table for COM clients. The table is kept in m_WrappedObject behind the
 * protected _Table property, so derived classes can reach it too.
 */
using System;

namespace SYREREX
{
    /// <summary>
    /// Implements an interface for ZALDEDEX.Data.Table objects
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDataTable), typeof(IAOBase))]
    [System.Runtime.InteropServices.Guid("1E8DBF0C-595D-48A5-B4D7-E1D10D49FEA1")]
    public class DataTable : AOBase, IDataTable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal DataTable(ZALDEDEX.Data.Table table)
        {
            // Goes through the _Table setter, which stores the table in the base class field.
            _Table = table;
        }

        /// <summary>
        /// Table wrapped here
        /// </summary>
        protected ZALDEDEX.Data.Table _Table
        {
            // Cast on every read, so an m_WrappedObject of another type throws
            // InvalidCastException here.
            get
            {
                return (ZALDEDEX.Data.Table)m_WrappedObject;
            }
            set
            {
                m_WrappedObject = value;
            }
        }

        public void AddRowArray(ref System.Object[] cols)
        {
        }

        public void AddRow(Object c1, Object c2 = null, Object c3 = null, Object c4 = null, Object c5 = null,
                   Object c6 = null, Object c7 = null, Object c8 = null, Object c9 = null)
        {
        }
    }
}
