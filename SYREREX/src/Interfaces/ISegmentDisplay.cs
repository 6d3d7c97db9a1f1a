/*
 * Dispatch interface of a segment display whose value and every display setting can be both read
 * and set; Unit and ShowSign use types of ZALDEDEX.WinForms.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of SegmentDisplay.
    /// </summary>
    [ComVisible(true)]
    [Guid("79B5C1A5-2689-4607-B909-ACC43E0DC737")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISegmentDisplay
    {
        float Value { get; set; }
        ColorScheme ColorScheme { get; set; }
        int Digits { get; set; }
        int FixedDecimal { get; set; }
        ZALDEDEX.WinForms.Units Unit { get; set; }
        Exponent ShowExponent { get; set; }
        ZALDEDEX.WinForms.SignDrawing ShowSign { get; set; }
    }
}
