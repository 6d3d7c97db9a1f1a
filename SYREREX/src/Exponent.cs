/*
 * Exponent display modes: the low value gives the digit count and adding 16 asks for a sign, so 17
 * means one signed digit.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
	/// <summary>
	/// Summary description for Exponent.
	/// </summary>
    [ComVisible(true)]
    [Guid("8DC26E5A-5176-432E-B9DF-82A133AC50F8")]
	public enum Exponent
	{
        None = 0,
        OneDigit = 1,
        OneDigitWithSign = 17,  //1 + 16
        TwoDigits = 2,
        TwoDigitsWithSign = 18, //2 + 16
	}
}
