/*
 * Wraps a ZALDEDEX.IO.Response for COM, so its properties are reachable through AOBase's
 * name-based access.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SYREREX
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IAOBase), typeof(IResponse))]
    [Guid("27E03E29-76C9-4E26-963A-6CFCD5A35022")]
    public class Response:AOBase,IResponse
    {
        /// <summary>
        /// Cast on each read; it is null when the protected constructor was used.
        /// </summary>
        protected ZALDEDEX.IO.Response Response42 => (ZALDEDEX.IO.Response)m_WrappedObject;

        protected Response() : base() { }

        internal Response(ZALDEDEX.IO.Response response) : base() { m_WrappedObject = response; }

    }
}
