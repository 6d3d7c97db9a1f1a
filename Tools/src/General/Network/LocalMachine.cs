using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace Tools.General.Network
{
    /// <summary>
    /// Network facts of this machine.
    /// </summary>
    public static class LocalMachine
    {
        /// <summary>
        /// The unicast IP addresses (IPv4 and IPv6, loopback included) of all network interfaces
        /// that are up.
        /// </summary>
        public static List<IPAddress> UnicastAddresses
        {
            get
            {
                var result = new List<IPAddress>();
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up
                        && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        continue;
                    foreach (var address in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (!result.Contains(address.Address))
                            result.Add(address.Address);
                    }
                }
                return result;
            }
        }
    }
}
