/*
 * Lists the IPv4 address ranges of the machine's own networks as "first-last" strings.
 * GetLocalNetworkRanges walks the Ethernet and WiFi adapters and masks each IPv4 address with its
 * subnet mask twice. One pass clears the host bits to get the network address, and the other sets
 * them to get the broadcast address. The class holds no state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;

namespace Renvetro.Utils;

/// <summary>
/// NetworkRangeFinder a static class that can be used get the local network range
/// </summary>
public static class NetworkRangeFinder
{
    /// <summary>
    /// Get all local network ranges for all ethernet and WiFi interfaces.
    /// </summary>
    /// <returns>IEnumerable<string> locals network ranges.</string></returns>
    public static IEnumerable<string> GetLocalNetworkRanges()
    {
        // A set, because several addresses or adapters on one subnet yield the same range string.
        var networkRanges = new HashSet<string>();

        // The loopback block is always present, even on a machine with no usable adapter.
        networkRanges.Add("127.0.0.0-127.255.255.255");

        foreach(var ni in NetworkInterface.GetAllNetworkInterfaces())
        {
            if((ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet || ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
            {
                foreach(UnicastIPAddressInformation ipInfo in ni.GetIPProperties().UnicastAddresses)
                {
                    if(ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        IPAddress subnetMask = ipInfo.IPv4Mask;
                        IPAddress ipAddress = ipInfo.Address;

                        // Link-local 169.254.x.x addresses are left out.
                        if(!ipAddress.ToString().StartsWith("169.254"))
                        {
                            IPAddress networkAddress = GetNetworkAddress(ipAddress, subnetMask);
                            IPAddress broadcastAddress = GetBroadcastAddress(ipAddress, subnetMask);
                            networkRanges.Add($"{networkAddress}-{broadcastAddress}");
                        }
                    }
                }
            }
        }

        return networkRanges;
    }

    private static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
    {
        var ipAddressBytes = address.GetAddressBytes();
        var subnetMaskBytes = subnetMask.GetAddressBytes();

        var networkAddress = new byte[ipAddressBytes.Length];

        for(var i = 0; i < networkAddress.Length; i++)
        {
            networkAddress[i] = (byte)(ipAddressBytes[i] & subnetMaskBytes[i]);
        }

        return new IPAddress(networkAddress);
    }

    private static IPAddress GetBroadcastAddress(IPAddress address,IPAddress subnetMask)
    {
        var ipAddressBytes = address.GetAddressBytes();
        var subnetMaskBytes = subnetMask.GetAddressBytes();

        var broadcastAddress = new byte[ipAddressBytes.Length];

        for(var i = 0; i < broadcastAddress.Length; i++)
        {
            broadcastAddress[i] = (byte)(ipAddressBytes[i] | (subnetMaskBytes[i] ^ 255));
        }

        return new IPAddress(broadcastAddress);
    }
}
