/*
 * Holds the settings for one device connection, TCP or serial, with every field optional so a
 * caller fills only those its link type uses. ToString turns whatever is set into a single display
 * line. It skips null and blank fields and uses SerialPortMapping to show the baud rate and data
 * format as readable text. Being a record, two instances compare equal when all their properties
 * match.
 */
using RENVETRO.DataModels.Config;
using System.Text;

namespace Renvetro.Utils;

/// <summary>
/// Parameters of a device connection
/// </summary>

public record CommunicationParameters
{
    public string? ModelName { get; set; }
    public string? TcpAddress { get; init; }
    public string? Port { get; init; }
    public string? PortName { get; init; }
    public BaudRates? BaudRate { get; init; }
    public DataFormats? DataFormat { get; init; }
    public byte? DeviceConnectionId { get; init; }
    public string? PortRange { get; init; }
    public string? Subnet { get; init; }
    public bool? CtsMode { get; init; }
    public bool? RtsMode { get; init; }
    public uint? ReceiveTimeout { get; set; } = null;
    public ushort? MinimumDelayBeforeSending { get; init; } = null;
    public bool? PortDirection { get; set; } = null;

    public override string ToString()
    {
        StringBuilder result = new();

        // Begin with the model name, if available
        if (!string.IsNullOrWhiteSpace(ModelName))
        {
            result.Append(ModelName);
        }

        if (!string.IsNullOrWhiteSpace(TcpAddress))
        {
            result.Append($" | {TcpAddress}");
        }

        if (!string.IsNullOrWhiteSpace(Port))
        {
            result.Append($":{Port}");
        }


        if (!string.IsNullOrWhiteSpace(PortName))
        {
            result.Append($" | {PortName}");
        }

        if (BaudRate.HasValue)
        {
            // The boxed nullable arrives as a plain BaudRates, so it hits the enum case of the
            // converter; a member absent from its table prints as an empty value.
            result.Append($" | {nameof(BaudRate)}: {SerialPortMapping.ConvertBaudRateToNumber(BaudRate)}");
        }

        if (DataFormat.HasValue)
        {
            result.Append($" | {nameof(DataFormat)}: {SerialPortMapping.GetSerialPortDataFormatDescription(DataFormat)}");
        }

        if (DeviceConnectionId.HasValue)
        {
            result.Append($" | ID: {DeviceConnectionId}");
        }

        if (!string.IsNullOrWhiteSpace(PortRange))
        {
            result.Append($" | {nameof(PortRange)}: {PortRange}");
        }

        if (!string.IsNullOrWhiteSpace(Subnet))
        {
            result.Append($" | {nameof(Subnet)}: {Subnet}");
        }

        if (CtsMode.HasValue)
        {
            result.Append($" | {nameof(CtsMode)}: {CtsMode}");
        }

        if (RtsMode.HasValue)
        {
            result.Append($" | {nameof(RtsMode)}: {RtsMode}");
        }

        if (MinimumDelayBeforeSending.HasValue)
        {
            result.Append($" | {nameof(MinimumDelayBeforeSending)}: {MinimumDelayBeforeSending}");
        }

        if (PortDirection.HasValue)
        {
            result.Append($" | {nameof(PortDirection)}: {PortDirection}");
        }

        return result.ToString();
    }
}
