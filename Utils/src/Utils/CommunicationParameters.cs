/*
 * Holds the settings for one device connection, network or serial, and renders them as a single
 * readable line. Each property is nullable, and ToString tests each one in a fixed order, so only
 * the fields that are set show up. Serial baud rate and data format go through SerialPortMapping
 * to become text.
 */
using RENVETRO.DataModels.Config;
using Renvetro.Utils;
using System.Linq;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Connection settings for network or serial links; any field may be unset.
    /// </summary>
    public record CommunicationParameters
    {
        /// <summary>
        /// ModelName, TcpAddress, ReceiveTimeout and PortDirection have setters and can change
        /// after construction. All other properties are init-only.
        /// </summary>
        public string? ModelName { get; set; }
        public string? TcpAddress { get; set; }
        public string? Port { get; init; }
        public string? PortName { get; init; }
        public BaudRates? BaudRate { get; init; }
        public DataFormats? DataFormat { get; init; }
        public byte? DeviceConnectionId { get; init; }
        public string? PortRange { get; init; }
        public string? Subnet { get; init; }
        public bool? CtsMode { get; init; }
        public bool? RtsMode { get; init; }
        /// <summary>
        /// ReceiveTimeout is the only property that ToString never prints.
        /// </summary>
        public uint? ReceiveTimeout { get; set; }
        public ushort? MinimumDelayBeforeSending { get; init; }
        public bool? PortDirection { get; set; }
        public int? UsbProductId { get; init; }

        /// <summary>
        /// Builds a one-line summary skipping unset fields, joined by " | " except the port, which
        /// follows the address as ":port".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(ModelName))
                sb.Append(ModelName);
            if (!string.IsNullOrWhiteSpace(TcpAddress))
                sb.Append(" | ").Append(TcpAddress);
            // Port is appended even when there is no address, so ":502" lands straight after
            // whatever text came before it.
            if (!string.IsNullOrWhiteSpace(Port))
                sb.Append(':').Append(Port);
            if (!string.IsNullOrWhiteSpace(PortName))
                sb.Append(" | ").Append(PortName);
            if (BaudRate.HasValue)
                sb.Append(" | ").Append("BaudRate: ").Append(SerialPortMapping.ConvertBaudRateToNumber(BaudRate));
            if (DataFormat.HasValue)
                sb.Append(" | ").Append("DataFormat: ").Append(SerialPortMapping.GetSerialPortDataFormatDescription(DataFormat.Value));
            if (DeviceConnectionId.HasValue)
                sb.Append(" | ").Append("ID: ").Append(DeviceConnectionId.Value);
            if (!string.IsNullOrWhiteSpace(PortRange))
                sb.Append(" | ").Append("PortRange: ").Append(PortRange);
            if (!string.IsNullOrWhiteSpace(Subnet))
                sb.Append(" | ").Append("Subnet: ").Append(Subnet);
            if (CtsMode.HasValue)
                sb.Append(" | ").Append("CtsMode: ").Append(CtsMode.Value);
            if (RtsMode.HasValue)
                sb.Append(" | ").Append("RtsMode: ").Append(RtsMode.Value);
            if (MinimumDelayBeforeSending.HasValue)
                sb.Append(" | ").Append("MinDelay: ").Append(MinimumDelayBeforeSending.Value);
            if (PortDirection.HasValue)
                sb.Append(" | ").Append("PortDirection: ").Append(PortDirection.Value);
            // The X4 format pads to four upper-case hex digits, so 4660 prints as "USB PID:
            // 0x1234".
            if (UsbProductId.HasValue)
                sb.Append(" | ").Append("USB PID: 0x").Append(UsbProductId.Value.ToString("X4"));
            return sb.ToString();
        }
    }
}
