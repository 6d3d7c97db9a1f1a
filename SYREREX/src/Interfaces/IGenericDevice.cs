/*
 * Dispatch interface of four parameterless commands without a return value; a failure reaches a
 * COM client only as an error HRESULT.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of GenericDevice.
    /// </summary>
    [ComVisible(true)]
    [Guid("352D89FF-02CE-4857-B06F-9AB6CA537042")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGenericDevice
    {
        void Trigger();
        void Clear();
        void Local();
        void Remote();
    }
}
