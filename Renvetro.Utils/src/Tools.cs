using RENVETRO.DataModels.DB;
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

namespace Renvetro.Utils;

/// <summary>
/// Tools
/// </summary>
public static class Tools
{    
    /// <summary>
    /// Create a valid typescript name from literal
    /// </summary>
    /// <param name="literal"></param>
    /// <returns>Variable name as string</returns>
    public static string CreateVarName(this string literal)
    {
        // Title-casing first, then removing non-word characters, turns "phase a voltage" into
        // "PhaseAVoltage".
        var textInfo = CultureInfo.InvariantCulture.TextInfo;

        return Regex.Replace(textInfo.ToTitleCase(literal), @"[\W]", "");
    }
    /// <summary>
    /// StringNumber2Ip
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    public static string? StringNumber2Ip(object? number)
    {
        // The IPAddress(long) constructor takes the number in network byte order as laid out in
        // memory. On little-endian hosts, "16777343" becomes 127.0.0.1.
        return number is string numberText && uint.TryParse(numberText, out var value)
            ? new IPAddress(value).ToString()
            : null;
    }
    /// <summary>
    /// Ip to string number
    /// </summary>
    /// <param name="ipAddressStr"></param>
    /// <returns></returns>
    public static string? Ip2StringNumber(object? ipAddressStr)
    {
        try
        {
            if(ipAddressStr is string ipAddressText)
            {
                // This reads the bytes in host order, mirroring StringNumber2Ip. An invalid
                // address gives null instead of throwing.
                var ipInt = BitConverter.ToUInt32(IPAddress.Parse(ipAddressText).GetAddressBytes(), 0);
                return ipInt.ToString();
            }                
        }
        catch(FormatException)
        {            
        }

        return null;
    }

    /// <summary>
    /// Convert String to IPV4
    /// </summary>
    /// <param name="ip"></param>
    /// <returns></returns>
    public static IPAddress String2Ipv4(string ip)
    {
        // Requiring exactly three dots keeps short forms like "10.1" from parsing as IPv4.
        if(ip.Count(c => c == '.') == 3 && IPAddress.TryParse(ip, out IPAddress addr) && (addr.AddressFamily == AddressFamily.InterNetwork ||
           addr.AddressFamily == AddressFamily.InterNetworkV6))
        {
            return addr;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Ip ip4 address to int
    /// </summary>
    /// <param name="ip"></param>
    /// <returns></returns>
    public static uint IpV4AddressToInt(IPAddress ip)
    {
        return BitConverter.ToUInt32(ip.GetAddressBytes().AsEnumerable().Reverse().ToArray(), 0);        
    }

    /// <summary>
    /// Are ips in same sub net
    /// </summary>
    /// <param name="ip1"></param>
    /// <param name="ip2"></param>
    /// <param name="subnetMask"></param>
    /// <returns></returns>
    public static bool AreIpsInSameSubnet(IPAddress ip1, IPAddress ip2, IPAddress subnetMask)
    {
        var bytes1 = ip1.GetAddressBytes();
        var bytes2 = ip2.GetAddressBytes();
        var maskBytes = subnetMask.GetAddressBytes();

        // Only the shorter of the address and mask lengths is compared.
        for (var i = 0; i < bytes1.Length && i < maskBytes.Length; i++)
        {
            if ((bytes1[i] & maskBytes[i]) != (bytes2[i] & maskBytes[i]))
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Print Exception to string
    /// </summary>
    /// <param name="e"></param>
    /// <param name="level"></param>
    /// <param name="stack"></param>
    /// <param name="reversed"></param>
    /// <returns></returns>
    public static string PrintException(Exception e, int level = 6, bool stack = true, bool reversed = true)
    {
        var list = new List<Exception>();

        // The list runs from outermost to innermost. Only the innermost exception's stack trace is
        // kept.
        while(e.InnerException is Exception inner)
        {
            list.Add(e);
            e = inner;
        }

        list.Add(e);
        
        var stackTrace = e.StackTrace;
        if(reversed)
        {
            list.Reverse();
        }
        
        var sb = new StringBuilder();
        for(var i = 0; i < list.Count; i++)
        {
            // The indent grows by level spaces per depth. The message gets a doubled indent.
            var space = new string(' ', (level * i));
            sb.Append(space).AppendLine(list[i].GetType().Name)
            .Append(space).AppendLine("Message:")
            .Append(space).Append(space).AppendLine(list[i].Message);

            sb.AppendLine("\n");
        }

        if(stack && stackTrace != null)
        {
            sb.AppendLine("Stack:").AppendLine(stackTrace);
        }            

        return sb.ToString();
    }
    /// <summary>
    /// Convert int version to array of 2 bytes
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static (ushort majorVersion, ushort servicePackVersion) Int2Version(string value)
    {
        ushort low = 0;
        ushort high = 0;

        // Text outside 0-65535 is left as (0, 0). For example, "1203" gives major 12 and service
        // pack 3.
        if(value is not null && ushort.TryParse(value, out var number))
        {
            low = (ushort)(number % 100);
            high = (ushort)(number / 100);
        }

        return (high, low);
    }

    /// <summary>
    /// Create message about limits based on parameter
    /// </summary>
    /// <param name="value"></param>
    /// <param name="parameter"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    public static string GetValidationMessage(double? value, Parameter? parameter, Func<double?, double?, string> message)
    {
        // When the scale does not parse, whatever TryParseScale leaves in scale is still used.
        _ = ConfigValue.TryParseScale(parameter, out var scale);
        double? min = parameter?.RangeMin * scale;
        double? max = parameter?.RangeMax * scale;

        // A null value or bound makes the comparison false, so no message is produced.
        if(value < min || max < value)
        {
            return message(min, max);
        }

        return string.Empty;
    }
    /// <summary>
    /// Get Assembly version
    /// </summary>
    /// <returns></returns>
    public static string? GetAssemblyVersion()
    {
        return Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
    }

    public static string ShapeLogFilePath()
    {
        // This falls back to the working directory when the main module path is unavailable.
        string? runningPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName) ?? Directory.GetCurrentDirectory();
        return Path.Combine(runningPath, "IEEE519.log");
    }

    /// <summary>
    /// Terminate application
    /// </summary>
    public static void Terminate()
    {         
        // This exits the process immediately with a success code.
        Environment.Exit(0);                
    }        
}
