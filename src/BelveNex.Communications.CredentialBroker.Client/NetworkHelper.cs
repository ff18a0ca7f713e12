using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace BelveNex.Communications.CredentialBroker.Client
{
    /// <summary>
    /// Network checks used to find the credential broker
    /// </summary>
    public class NetworkHelper
    {
        /// <summary>
        /// whether a host name or address names this machine (empty names it too)
        /// </summary>
        public bool IsLocalHost(string HostName)
        {
            if (String.IsNullOrWhiteSpace(HostName) || String.Equals(HostName, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                IPAddress[] aLocalAddresses = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(anInterface => anInterface.GetIPProperties().UnicastAddresses)
                    .Select(anAddress => anAddress.Address).ToArray();
                return Dns.GetHostAddresses(HostName).Any(anAddress => IPAddress.IsLoopback(anAddress) || aLocalAddresses.Contains(anAddress));
            }
            catch (Exception)
            {
                // a name that does not resolve is not this machine
                return false;
            }
        }
    }
}
