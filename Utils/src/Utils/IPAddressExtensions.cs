using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Utils
{
    public static class IPAddressExtensions
    {

        public static int CompareTo(this IPAddress first, IPAddress second)
        {
            // Any non-IPv4 address converts to 0, so it compares equal to 0.0.0.0.
            var firstNumber = CommonTools.IpV4AddressToUInt(first);
            var secondNumber = CommonTools.IpV4AddressToUInt(second);
            return firstNumber.CompareTo(secondNumber);
        }

        public static bool TryParseIpRange([NotNullWhen(true)]this string ipRange, out (IPAddress? FirstIp, IPAddress? SecondIp) ip)
        {
            ip = new(null, null);
            if (!string.IsNullOrEmpty(ipRange))
            {
                var separated = ipRange.Split('-');

                var len = separated.Length;
                // A part that is not strict IPv4 becomes null and is filtered out, and the length
                // check then rejects the whole range.
                var addresses = separated.Select(str => str.Trim().TryParseIpV4(out var address) ? address : null)
                    .Where(i => i is not null).ToArray();
                if (addresses.Length == len)
                {
                    switch (addresses.Length)
                    {
                        case 1:
                            {
                                ip = (addresses[0], addresses[0]);
                                return true;
                            }
                        case 2:
                            {
                                if (CompareTo(addresses[0]!, addresses[1]!) <= 0)
                                {
                                    ip = (addresses[0], addresses[1]);
                                    return true;
                                }

                                break;
                            }
                    }
                }
            }

            return false;
        }

        public static bool TryParseIpV4(this string value, out IPAddress? ip)
        {
            var octets = value.Split('.');
            var result = IPAddress.TryParse(value, out ip);
            // Requires four dot-separated parts that each parse as a byte. This refuses short
            // forms that IPAddress.TryParse accepts, such as "10.1", which it reads as 10.0.0.1.
            return octets.Length == 4 && octets.All(o => byte.TryParse(o, out _)) && result;
        }

        private static readonly IPAddress SubnetMask = IPAddress.Parse(@"255.255.0.0");

        public static bool ValidateRangeLength(this string ipRange)
        {
            TryParseIpRange(ipRange, out var ip);
            return ip.SecondIp is not null && ip.FirstIp is not null && CommonTools.AreIpsInSameSubnet(ip.FirstIp, ip.SecondIp, SubnetMask);
        }
        public static bool ValidateIpRange(this string ipRange)
        {
            return TryParseIpRange(ipRange, out _);
        }
    }
}
