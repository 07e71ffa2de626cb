/*
 * Turns a connection descriptor into display text: endpoint, device name, transport badge,
 * communication chapter, related config values and a sort key.
 */
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.ConfigService;

namespace RENVETRO.Services.Interfaces.Connection;

public interface IConnectionDisplayService
{
    string FormatEndpoint(ConnectionDescriptor descriptor);

    /// <summary>
    /// Endpoint overload that also takes a nullable resolved host name and a serial number; host
    /// names are off by default.
    /// </summary>
    string FormatEndpoint(ConnectionDescriptor descriptor, string? resolvedHostName, string serialNumber, bool showHostNames = false);

    string GetDeviceCommunicationChapter(ConnectionDescriptor descriptor);

    string GetTransportBadge(ConnectionDescriptor descriptor);

    IEnumerable<ConfigValue> GetConnectionConfigValues(
        ConnectionDescriptor descriptor, IConfigProvider configProvider, string modelName, string viewName);

    string FormatDeviceName(ConnectionDescriptor descriptor, string? modelName = null);

    IComparable GetSortKey(ConnectionDescriptor descriptor);
}
