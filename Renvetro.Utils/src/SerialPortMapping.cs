/*
 * Translates serial-port settings between enum members, display text and plain numbers. Data
 * formats go from an enum or raw byte to a description, and from a description back to the enum.
 * Baud rates go from an int to the enum, and through a private table from the enum or a ushort
 * back to the int. Every public method takes object?, so callers such as
 * CommunicationParameters.ToString can pass boxed nullable values; an unmatched type or value
 * comes back as null.
 */
using RENVETRO.DataModels.Config;
using System;

namespace Renvetro.Utils;

/// <summary>
/// Serial Port Mapping
/// </summary>
public class SerialPortMapping
{
    /// <summary>
    /// These three strings serve both directions, so editing one changes both the displayed text
    /// and the only text GetSerialPortDataFormatByDescription accepts back.
    /// </summary>
    private const string SevenP = "7 bits / even parity";
    private const string EightN= "8 bits / no parity";
    private const string EightP = "8 bits / even parity";

    /// <summary>
    /// Get serial port data format description
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string? GetSerialPortDataFormatDescription(object? value)
    {
        // A byte is cast to DataFormats, so a byte equal to a member's underlying value maps like
        // that member; an int, a string or null matches no case and gives null.
        return value switch
        {
            DataFormats format => format switch
            {
                DataFormats.SevenP => SevenP,
                DataFormats.EightN => EightN,
                DataFormats.EightP => EightP,
                _ => null
            },
            byte dataFormat => (DataFormats)dataFormat switch
            {
                DataFormats.SevenP => SevenP,
                DataFormats.EightN => EightN,
                DataFormats.EightP => EightP,
                _ => null
            },
            _ => null
        };
    }
    /// <summary>
    /// Get serial port data format by description
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static DataFormats? GetSerialPortDataFormatByDescription(object? value)
    {
        // Matching is exact and case-sensitive: "8 bits / no parity" gives EightN, while "8
        // bits/no parity" or a non-string gives null.
        return value is string description                 
            ? description switch
            {                
                SevenP => DataFormats.SevenP,                
                EightN => DataFormats.EightN,
                EightP => DataFormats.EightP,
                _ => (DataFormats?)null,
            } : default;
    }
    /// <summary>
    /// Convert typical rates
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static BaudRates? ConvertNumberToBaudRate(object? value)
    {
        // Only a boxed int matches; 9600 gives B9600, while 14400, a long or the text "9600" gives
        // null.
        return value is int number
            ?  number switch
            {
                    300    => BaudRates.B300,
                    600    => BaudRates.B600,
                    1200   => BaudRates.B1200,
                    2400   => BaudRates.B2400,
                    4800   => BaudRates.B4800,
                    9600   => BaudRates.B9600,
                    19200  => BaudRates.B19200,
                    38400  => BaudRates.B38400,
                    57600  => BaudRates.B57600,
                    115200 => BaudRates.B115200,
                    _      => (BaudRates?)null,
            }
            : null;
    }
    /// <summary>
    /// Convert baud rates to int
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static int? ConvertBaudRateToNumber(object? baudRateObject)
    {
        // Retrieve the BaudRates enum
        return baudRateObject switch
        {
            ushort baudRateValue when Enum.IsDefined(typeof(BaudRates), (int)baudRateValue) => MapBaudRateToNumber((BaudRates)baudRateValue),
            BaudRates baudRate => MapBaudRateToNumber(baudRate),
            _ => null,
        };
    }

    /// <summary>
    /// Maps BaudRates enum to its numerical equivalent.
    /// </summary>
    /// <param name="rate">The BaudRates value.</param>
    /// <returns>The numerical value of the BaudRate.</returns>
    private static int? MapBaudRateToNumber(BaudRates rate)
    {
        // Inverse of ConvertNumberToBaudRate, fed by ConvertBaudRateToNumber with either a
        // BaudRates value or a ushort naming a defined member; a member outside this table gives
        // null.
        return rate switch
        {
            BaudRates.B300 => 300,
            BaudRates.B600 => 600,
            BaudRates.B1200 => 1200,
            BaudRates.B2400 => 2400,
            BaudRates.B4800 => 4800,
            BaudRates.B9600 => 9600,
            BaudRates.B19200 => 19200,
            BaudRates.B38400 => 38400,
            BaudRates.B57600 => 57600,
            BaudRates.B115200 => 115200,
            _ => null,
        };
    }

}
