/*
 * Dispatch interface of two read-only short values; SensorConnected stays on it under the Obsolete
 * attribute.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of Sensor.
    /// </summary>
    [ComVisible(true)]
    [Guid("79A7CD18-8ABD-421B-8877-F23D57D5E60B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISensor
    {
        /// <summary>
        /// The attribute only warns .NET callers at compile time, and COM clients still see the
        /// member.
        /// </summary>
        [Obsolete("Use (inverse!) OpenCircuit property")]
        short SensorConnected { get; }
        short OpenCircuit { get; }
    }
}
