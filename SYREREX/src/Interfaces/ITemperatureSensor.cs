/*
 * COM dispatch interface through which clients read one temperature value, as a double, from
 * TemperatureSensor.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of TemperatureSensor.
    /// </summary>
    [ComVisible(true)]
    [Guid("A70CBDAF-5DF2-486D-8747-BB170FECD929")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITemperatureSensor
    {
        double GetTemperature();
    }
}
