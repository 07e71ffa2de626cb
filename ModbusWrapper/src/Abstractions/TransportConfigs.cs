using RENVETRO.DataModels.Config;

namespace ModbusWrapper.Abstractions
{
    /// <summary>
    /// The transport part of a <see cref="ConnectionDescriptor"/>: where and how the device is reached.
    /// </summary>
    public interface ITransportConfig
    {
    }

    /// <summary>
    /// Modbus TCP to an address and port.
    /// </summary>
    public sealed record TcpTransportConfig : ITransportConfig
    {
        public string Address { get; init; }
        public int Port { get; init; }

        public override string ToString()
        {
            return $"{Address}:{Port}";
        }
    }

    /// <summary>
    /// Modbus RTU on a serial port.
    /// </summary>
    public sealed record SerialTransportConfig : ITransportConfig
    {
        public string PortName { get; init; }
        public BaudRates BaudRate { get; init; }
        public DataFormats DataFormat { get; init; }
        public bool CtsMode { get; init; }
        public bool RtsMode { get; init; }

        public override string ToString()
        {
            return $"Serial:{PortName}:{BaudRate}";
        }
    }

    /// <summary>
    /// Modbus RTU over the USB host process, to the device with this USB product id.
    /// </summary>
    public sealed record UsbTransportConfig : ITransportConfig
    {
        public int ProductId { get; init; }

        public override string ToString()
        {
            return $"Usb:0x{ProductId:X4}";
        }
    }
}
