/*
 * Wraps a ZALDEDEX.Data.StringTransformer in m_WrappedObject for COM clients. It is created once
 * in the constructor and reached through the protected _StringTransformer property.
 */
using System;

namespace SYREREX
{
    /// <summary>
    /// Interface for a StringTransformer
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IStringTransformer), typeof(IAOBase))]
    [System.Runtime.InteropServices.Guid("BC048415-44AB-468D-A1CD-B6773E46BC08")]
    public class StringTransformer : AOBase, IStringTransformer
    {
        protected ZALDEDEX.Data.StringTransformer _StringTransformer
        {
            get
            {
                return (ZALDEDEX.Data.StringTransformer)m_WrappedObject;
            }
            set
            {
                m_WrappedObject = value;
            }
        }

        public StringTransformer()
        {
            // default(...) gives the zero or null value of Format, so every instance starts with
            // that same format.
            _StringTransformer = new ZALDEDEX.Data.StringTransformer(default(ZALDEDEX.Data.StringTransformer.Format));
        }
    }
}
