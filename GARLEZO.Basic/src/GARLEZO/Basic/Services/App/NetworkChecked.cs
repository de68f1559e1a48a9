using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GARLEZO.Basic.Services.App
{
    /// <summary>
    /// How this machine is connected, read from its network interfaces.
    /// </summary>
    public static class NetworkChecked
    {
        /// <summary>
        /// NoConnected when no interface other than loopback is up; LinkLocalOnly when the ones
        /// that are up hold only link-local addresses (169.254.x.x, fe80::), so no route leads
        /// out; otherwise Lan, or Modem when a dial-up (PPP) interface is among them.
        /// </summary>
        public static NetworkConnectType GetConnectType()
        {
            var up = NetworkInterface.GetAllNetworkInterfaces()
                .Where(m => m.OperationalStatus == OperationalStatus.Up
                    && m.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && m.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .ToList();
            if (up.Count == 0)
            {
                return NetworkConnectType.NoConnected;
            }
            var addresses = up.SelectMany(m => m.GetIPProperties().UnicastAddresses.Select(a => a.Address)).ToList();
            if (!addresses.Any(m => !IsLinkLocal(m)))
            {
                return NetworkConnectType.LinkLocalOnly;
            }
            return up.Any(m => m.NetworkInterfaceType == NetworkInterfaceType.Ppp) ? NetworkConnectType.Modem : NetworkConnectType.Lan;
        }

        private static bool IsLinkLocal(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return address.IsIPv6LinkLocal;
            }
            var bytes = address.GetAddressBytes();
            return bytes[0] == 169 && bytes[1] == 254;
        }
    }
}
