/*
 * Lists the string data of each value under the HKLM SERIALCOMM device map, skipping non-string
 * and blank entries; a missing key yields nothing.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace RENVETRO.SerialTransport.PortEnumeration;

/// <summary>
/// Reads serial port names from the Windows registry SERIALCOMM key.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class WindowsRegistrySerialPortSource : ISerialPortSource
{
    private const string SerialCommKeyPath = @"HARDWARE\DEVICEMAP\SERIALCOMM";

    public string Name => @"HKLM\" + SerialCommKeyPath;

    public IEnumerable<string> GetPortNames()
    {
        // Because this is an iterator, the key is opened on first enumeration and closed when
        // enumeration ends or is abandoned, not when the method is called.
        using var serialCommKey = Registry.LocalMachine.OpenSubKey(SerialCommKeyPath);
        if (serialCommKey is null) yield break;

        foreach (var valueName in serialCommKey.GetValueNames())
        {
            if (serialCommKey.GetValue(valueName) is string portName && !string.IsNullOrWhiteSpace(portName))
            {
                yield return portName;
            }
        }
    }
}
