/*
 * Dispatch interface for adding rows to a table, either from an object array or from up to nine
 * separate column values.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of DataTable.
    /// </summary>
    [ComVisible(true)]
    [Guid("D9A019B9-9DFD-4E1E-A7E7-7FADCAA9BE0D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataTable
    {
        void AddRowArray(ref System.Object[] cols);
        /// <summary>
        /// Only c1 is required; c2 to c9 default to null, so a COM client can leave out trailing
        /// columns.
        /// </summary>
        void AddRow(Object c1, Object c2 = null, Object c3 = null, Object c4 = null, Object c5 = null,
                   Object c6 = null, Object c7 = null, Object c8 = null, Object c9 = null);
    }
}
