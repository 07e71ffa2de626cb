/*
 * Translates between the flat CommunicationParameters config and a ConnectionDescriptor that holds
 * a typed transport config. ToDescriptor picks the transport from the given type and throws
 * ArgumentException when a required field is missing. TryToDescriptor turns those failures into a
 * false return. ToCommunicationParameters goes back the other way by matching the transport's
 * runtime type. The timeout is kept in seconds on one side and in milliseconds on the other.
 */
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.Config;
using Utils;

namespace RENVETRO.Services.Interfaces.Connection;

public static class CommunicationParametersBridge
{
    public static ConnectionDescriptor ToDescriptor(this CommunicationParameters cp, CommunicationTypes type)
    {
        // Tcp needs an address and a numeric port string, and a non-numeric port makes int.Parse
        // throw FormatException. Serial needs a port name, baud rate and data format, with CTS and
        // RTS off when unset. Usb falls back to a product id of 16.
        ITransportConfig transport = type switch
        {
            CommunicationTypes.Tcp => new TcpTransportConfig
            {
                Address = cp.TcpAddress ?? throw new ArgumentException("TcpAddress required"),
                Port = int.Parse(cp.Port ?? throw new ArgumentException("Port required"))
            },
            CommunicationTypes.Serial => new SerialTransportConfig
            {
                PortName = cp.PortName ?? throw new ArgumentException("PortName required"),
                BaudRate = cp.BaudRate ?? throw new ArgumentException("BaudRate required"),
                DataFormat = cp.DataFormat ?? throw new ArgumentException("DataFormat required"),
                CtsMode = cp.CtsMode ?? false,
                RtsMode = cp.RtsMode ?? false
            },
            CommunicationTypes.Usb => new UsbTransportConfig
            {
                ProductId = cp.UsbProductId ?? 16
            },
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };

        // Every transport requires the device id. ReceiveTimeout is in seconds and defaults to 5,
        // so an unset value gives 5000 ms and a value of 3 gives 3000 ms.
        return new ConnectionDescriptor
        {
            DeviceId = cp.DeviceConnectionId ?? throw new ArgumentException("DeviceConnectionId required"),
            TimeoutMs = (cp.ReceiveTimeout ?? 5) * 1000,
            Transport = transport,
            ModelName = cp.ModelName
        };
    }

    public static bool TryToDescriptor(this CommunicationParameters cp, CommunicationTypes type, out ConnectionDescriptor? descriptor)
    {
        descriptor = null;
        // The ArgumentOutOfRangeException thrown for an unknown type derives from
        // ArgumentException, so it also ends in the false return.
        try
        {
            descriptor = cp.ToDescriptor(type);
            return true;
        }
        catch (ArgumentException) { return false; }
        catch (FormatException) { return false; }
    }

    /// <summary>
    /// Integer division turns milliseconds back into seconds, so 2500 ms becomes 2 and a round trip
    /// drops any fraction of a second. Fields that belong to the other transports stay unset.
    /// </summary>
    public static CommunicationParameters ToCommunicationParameters(this ConnectionDescriptor descriptor) =>
        descriptor.Transport switch
        {
            TcpTransportConfig tcp => new CommunicationParameters
            {
                TcpAddress = tcp.Address,
                Port = tcp.Port.ToString(),
                DeviceConnectionId = descriptor.DeviceId,
                ReceiveTimeout = descriptor.TimeoutMs / 1000,
                ModelName = descriptor.ModelName
            },
            SerialTransportConfig serial => new CommunicationParameters
            {
                PortName = serial.PortName,
                BaudRate = serial.BaudRate,
                DataFormat = serial.DataFormat,
                CtsMode = serial.CtsMode,
                RtsMode = serial.RtsMode,
                DeviceConnectionId = descriptor.DeviceId,
                ReceiveTimeout = descriptor.TimeoutMs / 1000,
                ModelName = descriptor.ModelName
            },
            UsbTransportConfig usb => new CommunicationParameters
            {
                UsbProductId = usb.ProductId,
                DeviceConnectionId = descriptor.DeviceId,
                ReceiveTimeout = descriptor.TimeoutMs / 1000,
                ModelName = descriptor.ModelName
            },
            _ => throw new InvalidOperationException()
        };
}
