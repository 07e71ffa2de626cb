/*
 * Finds the IPv4 address ranges of this machine's local networks and returns each as a
 * "first-last" string. GetLocalNetworkRanges walks the Ethernet and Wi-Fi interfaces and reads
 * each IPv4 unicast address with its mask. The two private helpers then derive the range ends
 * bitwise. All results go into one set, so the order of the returned ranges is not defined.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Utils
{
    public static class NetworkRangeFinder
    {
        public static IEnumerable<string> GetLocalNetworkRanges()
        {
            var networkRanges = new HashSet<string>();
            // The loopback range is always included, even with no usable interface.
            networkRanges.Add("127.0.0.0-127.255.255.255");
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkInterface in networkInterfaces)
            {
                // Only wired and Wi-Fi adapters are scanned; others are skipped.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {


                    var unicastAddresses = networkInterface.GetIPProperties().UnicastAddresses;

                    foreach (var unicastAddress in unicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // IPv4Mask is read only for InterNetwork addresses, so address and
                            // mask both have four bytes for the helpers.
                            var subnetMask = unicastAddress.IPv4Mask;
                            var ipAddress = unicastAddress.Address;
                            var addressBytes = ipAddress.GetAddressBytes();

                            // Skips link-local 169.254.x.x addresses.
                            if (addressBytes[0] == 169 && addressBytes[1] == 254)
                            {
                                continue;
                            }

                            var networkAddress = GetNetworkAddress(ipAddress, subnetMask);
                            var broadcastAddress = GetBroadcastAddress(ipAddress, subnetMask);

                            // The set drops duplicates when several addresses share a network.
                            networkRanges.Add($"{networkAddress}-{broadcastAddress}");
                        }
                    }
                }
            }
            return networkRanges;
        }

        private static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            var ip = address.GetAddressBytes();
            var subnet = subnetMask.GetAddressBytes();

            byte[] networkAddressBytes = new byte[ip.Length];
            for (int i = 0; i < networkAddressBytes.Length; i++)
            {
                // ANDing with the mask keeps the network bits and clears the host bits: an address
                // byte of 37 with a mask byte of 240 gives 32.
                networkAddressBytes[i] = (byte)(ip[i] & subnet[i]);
            }

            return new IPAddress(networkAddressBytes);
        }

        private static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            var ip = address.GetAddressBytes();
            var subnet = subnetMask.GetAddressBytes();

            byte[] broadcastAddressBytes = new byte[ip.Length];
            for (int i = 0; i < broadcastAddressBytes.Length; i++)
            {
                // XOR with 255 inverts the mask byte, so the OR sets every host bit to 1: 37 |
                // (240 ^ 255) = 37 | 15 = 47.
                broadcastAddressBytes[i] = (byte)(ip[i] | (subnet[i] ^ 255));
            }

            return new IPAddress(broadcastAddressBytes);
        }
    }
}
