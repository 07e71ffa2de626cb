/*
 * Tests how CommunicationParameters converts to a transport descriptor and back for TCP, serial
 * and USB links. The descriptor carries the device id, the timeout in milliseconds and a transport
 * object, and the link type is recovered from the transport's runtime type. ToDescriptor throws on
 * missing required fields, TryToDescriptor answers false in the same cases, and a transport of an
 * unknown type makes both reverse conversions throw.
 */
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.Connection;
using Utils;

namespace RENVETRO.Tests.Contracts;

public class ConnectionTests
{
    /// <summary>
    /// One complete sample per link; the default arm serves USB and any undefined enum value.
    /// </summary>
    private static CommunicationParameters Parameters(CommunicationTypes type) => type switch
    {
        CommunicationTypes.Tcp => new() { TcpAddress = "127.0.0.1", Port = "1502", DeviceConnectionId = 3, ReceiveTimeout = 2, ModelName = "PM130P" },
        CommunicationTypes.Serial => new() { PortName = "/dev/ttyS9", BaudRate = BaudRates.B19200, DataFormat = DataFormats.EightN, CtsMode = false, RtsMode = true, DeviceConnectionId = 7, ReceiveTimeout = 4, ModelName = "EM235" },
        _ => new() { UsbProductId = 0x11, DeviceConnectionId = 1, ReceiveTimeout = 5, ModelName = "PM130P" },
    };

    [Theory]
    [InlineData(CommunicationTypes.Tcp)]
    [InlineData(CommunicationTypes.Serial)]
    [InlineData(CommunicationTypes.Usb)]
    public void ParametersBecomeADescriptorAndComeBackUnchanged(CommunicationTypes type)
    {
        var cp = Parameters(type);

        var descriptor = cp.ToDescriptor(type);

        Assert.Equal(cp.DeviceConnectionId, descriptor.DeviceId);
        // ReceiveTimeout is in seconds and the descriptor is in milliseconds: 2 becomes 2000.
        Assert.Equal(cp.ReceiveTimeout * 1000, descriptor.TimeoutMs);
        Assert.Equal(type, descriptor.GetCommunicationType());
        // Record equality compares every field, so the round trip must keep ModelName and every
        // link setting.
        Assert.Equal(cp, descriptor.ToCommunicationParameters());
    }

    [Fact]
    public void SerialLinkWithoutBaudRateIsRefused()
    {
        var cp = Parameters(CommunicationTypes.Serial) with { BaudRate = null };

        var error = Assert.Throws<ArgumentException>(() => cp.ToDescriptor(CommunicationTypes.Serial));
        Assert.Equal("BaudRate required", error.Message);
    }

    [Theory]
    [InlineData(CommunicationTypes.Tcp, "Port", "x")]
    [InlineData(CommunicationTypes.Tcp, "DeviceConnectionId", null)]
    [InlineData((CommunicationTypes)9, null, null)]
    public void TryToDescriptorAnswersFalseInsteadOfThrowing(CommunicationTypes type, string? field, string? value)
    {
        var cp = Parameters(CommunicationTypes.Tcp);
        cp = field switch
        {
            "Port" => cp with { Port = value },
            "DeviceConnectionId" => cp with { DeviceConnectionId = null },
            _ => cp
        };

        Assert.False(cp.TryToDescriptor(type, out var descriptor));
        Assert.Null(descriptor);
    }

    private sealed record OtherTransport : ITransportConfig;

    [Fact]
    public void UnknownTransportIsNamedInTheError()
    {
        // The `with` copy swaps in a transport type that the conversions do not know.
        var descriptor = Parameters(CommunicationTypes.Usb).ToDescriptor(CommunicationTypes.Usb) with { Transport = new OtherTransport() };

        var error = Assert.Throws<InvalidOperationException>(() => descriptor.GetCommunicationType());
        Assert.Contains(nameof(OtherTransport), error.Message);
        Assert.Throws<InvalidOperationException>(() => descriptor.ToCommunicationParameters());
    }
}
