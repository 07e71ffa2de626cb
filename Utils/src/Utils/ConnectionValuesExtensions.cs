/*
 * Validates host names and parses range text typed as "start-end". Port and device-id ranges come
 * from TryParsePortRange as whole numbers, and value ranges are parsed as doubles that may be
 * negative. The validators ignore the parse result and rely on a failed parse leaving zero values
 * that fail their bounds checks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Utils
{
    public static class ConnectionValuesExtensions
    {
        public static bool ValidateHostName(this string? hostname)
        {
            // Uri.CheckHostName reports Unknown for null, empty or malformed names, so only those
            // fail.
            return Uri.CheckHostName(hostname) is not UriHostNameType.Unknown; 
        }
        public static bool ValidateDeviceIdRange(this string? portRange)
        {
            TryParsePortRange(portRange, out var port);
            // A failed parse leaves (0, 0), which fails the start check; "3-60" parses but fails
            // because 60 exceeds 50.
            return port.PortStart >= 1 && port.PortEnd <= 50;
        }
        public static bool ValidatePortRange(this string? portRange)
        {
            TryParsePortRange(portRange, out var port);
            return port.PortStart >= 1;
        }

        public static bool TryParsePortRange([NotNullWhen(true)] this string? portRange, out (ushort PortStart, ushort PortEnd) port)
        {
            port = new(0, 0);
            if (!string.IsNullOrEmpty(portRange))
            {
                var separated = portRange.Split('-');

                var len = separated.Length;
                // Parts that fail to parse or equal zero become 0 and are dropped, so the length
                // check below rejects them: "5-0" leaves one port for two parts and fails.
                var ports = separated.Select(str => ushort.TryParse(str.Trim(), out var number) ? number : (ushort)0)
                    .Where(i => i != 0).ToArray();
                if (ports.Length == len)
                {
                    // One part gives a single-port range, so "80" gives (80, 80). Two ascending
                    // parts are accepted, "10-5" fails, and three or more parts match no case.
                    switch (ports.Length)
                    {
                        case 1:
                            {
                                port = (ports[0], ports[0]);
                                return true;
                            }
                        case 2:
                            {
                                if (ports[0] <= ports[1])
                                {
                                    port = (ports[0], ports[1]);
                                    return true;
                                }

                                break;
                            }
                    }
                }
            }

            return false;
        }
        public static bool TryParseValueAsRange([NotNullWhen(true)] this string? value, out (double min, double max) minMax)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Starting at index 1 keeps a leading minus with the minimum. Each dash is tried
                // until one splits the text into two numbers with min below max: "-10--5" splits
                // at the third character into -10 and -5.
                for (var i = 1; i < value.Length; i++)
                {
                    if (value[i] == '-')
                    {
                        var minStr = value[..i].Trim();
                        var maxStr = value[(i + 1)..].Trim();
                        if (double.TryParse(minStr, out var min) && double.TryParse(maxStr, out var max) && min < max)
                        {
                            minMax = (min, max);
                            return true;
                        }
                    }
                }
            }
            // Failure, including equal bounds such as "3-3", yields negative infinity for both
            // bounds.
            minMax = (double.NegativeInfinity, double.NegativeInfinity);
            return false;
        }
    }
}
