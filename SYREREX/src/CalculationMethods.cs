/*
 * Lists four calculation choices visible to COM; only the first has an explicit value of 0, so the
 * others take 1, 2 and 3 in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// Summary description for CalculationMethods.
    /// </summary>
    [ComVisible(true)]
    [Guid("B1538AD5-4582-407D-BD31-703226FCF7B6")]
    public enum CalculationMethods
    {
        Use1nmValues = 0,
        Use5nmValues,
        InterpolateColorMatchingFunction1nmValues,
        InterpolateColorMatchingFunction5nmValues
    }
}
