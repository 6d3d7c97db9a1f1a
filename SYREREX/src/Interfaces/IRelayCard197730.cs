/*
 * Dispatch interface reporting how many boards there are and switching a single relay, chosen by
 * an int number, on or off.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of RelayCard197730.
    /// </summary>
    [ComVisible(true)]
    [Guid("36CF13CC-28EF-44CA-AE96-4E40AD2861FF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRelayCard197730
    {
        int NumberOfBoards { get; }
        void SetRelay(int relayNo, bool on);
    }
}
