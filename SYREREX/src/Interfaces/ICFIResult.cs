/*
 * Read-only dispatch interface of a result: two float scalars, Rf and Rg, and six float arrays; no
 * member takes an argument.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of CFIResult.
    /// </summary>
    [ComVisible(true)]
    [Guid("EEDCA42D-00F6-41B7-B0D6-CD64C93579CD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICFIResult
    {
        float[] BinDeltaA { get; }
        float[] BinDeltaB { get; }
        float[] BinRfi { get; }
        float[] DeltaA { get; }
        float[] DeltaB { get; }
        float Rf { get; }
        float[] Rfi { get; }
        float Rg { get; }
    }
}
