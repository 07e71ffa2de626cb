/*
 * Recovers the CommunicationTypes value from the runtime type of a descriptor's transport config,
 * which mirrors the type argument that ToDescriptor takes. An unrecognised transport throws
 * InvalidOperationException naming the transport class.
 */
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.Config;
using Utils;

namespace RENVETRO.Services.Interfaces.Connection;

public static class ConnectionDescriptorExtensions
{
    public static CommunicationTypes GetCommunicationType(this ConnectionDescriptor descriptor) =>
        descriptor.Transport switch
        {
            TcpTransportConfig    => CommunicationTypes.Tcp,
            SerialTransportConfig => CommunicationTypes.Serial,
            UsbTransportConfig    => CommunicationTypes.Usb,
            _ => throw new InvalidOperationException(
                     $"Unknown transport: {descriptor.Transport.GetType().Name}")
        };
}
