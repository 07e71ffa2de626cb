using Microsoft.Extensions.Logging;
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.Modbus.Dto;
using Utils;

namespace RENVETRO.SerialTransport;

/// <summary>
/// Probing one endpoint: the device's model name and serial number are read through the Modbus provider.
/// </summary>
public sealed partial class SerialScannerProvider
{
    /// <summary>
    /// Asks the device at the endpoint for its model name and serial number, up to <paramref name="attempts"/>
    /// times. A device that answers marks its port as found. No answer, or a garbled one, gives null; a port
    /// that cannot be opened, or is gone, throws <see cref="IOException"/> or <see cref="UnauthorizedAccessException"/>.
    /// </summary>
    private async Task<DeviceScanInfo> ProbeEndpointCoreAsync(SerialScanEndpoint endpoint, byte attempts, CancellationToken token)
    {
        // The port may have been found while this probe waited for it.
        if (_discoveredPorts.ContainsKey(endpoint.PortName)) return null;

        var descriptor = new ConnectionDescriptor
        {
            DeviceId  = endpoint.DeviceId,
            TimeoutMs = SerialConstants.DefaultTimeoutSeconds * SerialConstants.TimeoutMultiplierMs,
            Transport = new SerialTransportConfig
            {
                PortName   = endpoint.PortName,
                BaudRate   = endpoint.BaudRate,
                DataFormat = endpoint.DataFormat
            }
        };

        for (var attempt = 0; attempt < Math.Max((int)attempts, 1); attempt++)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                var (modelName, serialNumber) = await ModbusProvider.GetNameAndSerialNumberAsync(descriptor, token)
                    .ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(modelName)) continue;

                _discoveredPorts.TryAdd(endpoint.PortName, 0);
                return new DeviceScanInfo
                {
                    CommunicationParameters = new CommunicationParameters
                    {
                        PortName           = endpoint.PortName,
                        BaudRate           = endpoint.BaudRate,
                        DataFormat         = endpoint.DataFormat,
                        DeviceConnectionId = endpoint.DeviceId,
                        ModelName          = modelName.CleanModelName(out _)
                    },
                    SerialNumber = serialNumber
                };
            }
            catch (Exception ex) when (ex is not (OperationCanceledException or UnauthorizedAccessException)
                                       && (ex is not IOException || PortExists(endpoint.PortName)))
            {
                // Silence, a refusal or a reply garbled by other settings: no device at this endpoint.
                Logger.LogTrace(ex, "No device at {Endpoint}", endpoint);
            }
        }

        return null;
    }

    /// <summary>
    /// The baud rates a scan tries when none is given: every rate, lowest first.
    /// </summary>
    private static BaudRates[] GetConfigBaudRates() => Enum.GetValues<BaudRates>();

    private bool PortExists(string portName) =>
        File.Exists(portName) || GetExistingSerialPorts().Contains(portName, StringComparer.OrdinalIgnoreCase);
}
