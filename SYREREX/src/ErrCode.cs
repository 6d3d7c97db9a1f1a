/*
 * Packs an error into a short flag set, where bits from 32 upward name a category and the small
 * values 1 and 2 add a detail.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    [ComVisible(true)]
    [Guid("DCF7C26F-AE6D-4DB7-A505-E4AA5ED0C091")]
    [Flags()]
    public enum ErrCode : short
    {
        NoError = 0,
        UnknownError = 32,
        FileIO      = 64,
        Arg         = 128,
        DeviceIO    = 256,
        NA9         = 512,
        NA10        = 1024,
        NA11        = 2048,
        NA12        = 4096,
        NA13        = 8192,
        NA14        = 16384,

        /// <summary>
        /// The sum of every category bit from 32 through 16384, so masking a code with it drops the
        /// detail bits.
        /// </summary>
        CategoryMask= 32736,


        Timeout     = 1,
        Socket      = 2,

        /// <summary>
        /// A category ORed with a detail, here 256 | 1 = 257.
        /// </summary>
        DeviceTimeout = DeviceIO | Timeout,
        DeviceSocket = DeviceIO | Socket
    }
}
