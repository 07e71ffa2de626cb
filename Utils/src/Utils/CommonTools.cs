/*
 * Static helpers that convert IPv4 addresses to and from unsigned integers and decimal strings,
 * test whether two addresses share a subnet, and format an exception chain as indented text. They
 * also pack a major and minor version into one ushort and back, and locate a log file next to the
 * running executable. Two integer layouts are in use. StringNumber2Ip and Ip2StringNumber put the
 * first octet in the low byte. IpV4AddressToUInt and UInt32ToIpV4 put it in the high byte, so the
 * numbers sort in dotted order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Utils
{
    public static class CommonTools
    {
        public static string CreateVarName(this string literal)
        {
            // Title-cases each word and then removes every non-word character, so "phase a-b"
            // becomes "Phase A-B" and then "PhaseAB"; words already in all capitals keep their
            // case.
            return Regex.Replace(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(literal), @"[\W]", "");
        }
        public static string? StringNumber2Ip(object number)
        {
            if (number is string str && uint.TryParse(str, out var ipNumber))
                return new IPAddress(ipNumber).ToString();
            
            return null;
        }
        public static string? Ip2StringNumber(object? ipAddressStr)
        {
            try
            {
                if (ipAddressStr is string ipAddressText)
                {
                    var ipNumber = BitConverter.ToUInt32(IPAddress.Parse(ipAddressText).GetAddressBytes(),0);

                    return ipNumber.ToString();
                }
            }
            catch (FormatException)
            {

            }
            
            return null;
        }

        public static IPAddress? String2Ipv4(string ip)
        {
            if (!(ip.Count(c => c == '.') == 3 && IPAddress.TryParse(ip, out var address) && address.AddressFamily is AddressFamily.InterNetwork or AddressFamily.InterNetworkV6))
                return null;

            return address;
        }

        public static uint IpV4AddressToUInt(IPAddress ip)
        {
            if (ip.AddressFamily != AddressFamily.InterNetwork)
            {
                // Any non-IPv4 address maps to 0, the same value as 0.0.0.0.
                return 0;
            }

            Span<byte> address = stackalloc byte[4];
            ip.TryWriteBytes(address, out _);
            address.Reverse();
            return BitConverter.ToUInt32(address);
        }

        public static IPAddress? UInt32ToIpV4(uint address)
        {
            Span<byte> ipNumber = stackalloc byte[4];
            if (!BitConverter.TryWriteBytes(ipNumber, address))
            {
                return null;
            }

            // Undoes the reversal in IpV4AddressToUInt, so 0xC0A80001 gives back 192.168.0.1.
            ipNumber.Reverse();
            return new IPAddress(ipNumber);
        }

        public static bool AreIpsInSameSubnet(IPAddress ip1, IPAddress ip2, IPAddress subnetMask)
        {
            var ip1Bytes = ip1.GetAddressBytes();
            var ip2Bytes = ip2.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            var lenIp = ip1Bytes.Length;
            var lenSubnetMask = subnetMaskBytes.Length;

            for (var i = 0; i < lenIp && i < lenSubnetMask; i++)
            {
                if ((ip1Bytes[i] & subnetMaskBytes[i]) != (ip2Bytes[i] & subnetMaskBytes[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static string PrintException(Exception e, int level = 6, bool stack = true, bool reversed = true)
        {
            var list = new List<Exception>();
            // Walks from the outermost exception to the innermost, so the stack trace taken
            // afterwards belongs to the innermost exception alone.
            while (e.InnerException != null)
            {
                list.Add(e);
                e = e.InnerException;
            }
            list.Add(e);
            var stackTrace = e.StackTrace;
            if (reversed) list.Reverse();
            var sb = new StringBuilder();
            for (var i = 0; i < list.Count; i++)
            {
                // Entry i is indented by level times i spaces, so with reversal the innermost
                // exception is flush left, and its message line gets the indent twice.
                var indent = new string(' ', level * i);
                sb.Append(indent).AppendLine(list[i].GetType().Name).Append(indent).AppendLine("Message:").Append(indent)
                    .Append(indent).AppendLine(list[i].Message);
                sb.AppendLine("\n");
            }

            if (stack && stackTrace != null)
            {
                sb.AppendLine("Stack:").AppendLine(stackTrace);
            }
            return sb.ToString();
        }

        public static (ushort Major, ushort Minor) Int2Version(string value)
        {
            var (major, minor) = ((ushort)0, (ushort)0);
            if (value is not null && ushort.TryParse(value, out var v))
            {
                (minor, major) = ((ushort)(v % 100), (ushort)(v / 100));
            }
            return (major, minor);
        }

        /// <summary>
        /// Round-trips with Int2Version only when minor is below 100, and products above 65535
        /// wrap: major 700 yields 4464.
        /// </summary>
        public static ushort Version2Int(ushort major, ushort minor) => (ushort)(major * 100 + minor);

        public static string? GetAssemblyVersion()
            => Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
        public static string ShapeLogFilePath()
            => Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName)??Directory.GetCurrentDirectory(), "IEEE519.log");

        public static void Terminate() => Environment.Exit(0);
    }
}
