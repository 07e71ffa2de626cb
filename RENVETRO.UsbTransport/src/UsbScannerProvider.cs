/*
 * Finds ALDELIA devices on USB by trying each known product ID in turn and asking the Modbus layer
 * for the model name and serial number of whatever answers. DiscoverDevicesAsync checks the scan
 * configuration's type and then runs the probe loop. The loop reports progress through
 * OnProgressReported, once at the start with the total and then once for each newly found device.
 * GetAttachedDeviceCount is a separate count taken from the USB host process manager.
 */
using Microsoft.Extensions.Logging;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.Modbus.Dto;
using RENVETRO.UsbTransport;
using Utils;

namespace RENVETRO.UsbTransport;

/// <summary>
/// USB scanner provider for ALDELIA devices.
/// Probes known ALDELIA product IDs and reads identification.
/// </summary>
public sealed class UsbScannerProvider : NewScannerProvider, IUsbScannerProvider
{
    public UsbScannerProvider(ILogger logger)
    {
        Logger = logger;
    }

    /// <summary>
    /// Any failure during enumeration is logged and returned as 0, so a caller cannot tell an error
    /// from an empty bus.
    /// </summary>
    public int GetAttachedDeviceCount()
    {
        try
        {
            var devices = UsbHostProcessManager.Instance.ScanForDevices();
            return devices.Length;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "USB device enumeration failed.");
            return 0;
        }
    }

    public override async Task DiscoverDevicesAsync(IScanConfig scanConfig, CancellationToken token = default)
    {
        // Only the config's type is checked here; a wrong type throws ArgumentException before any
        // probing starts.
        if (scanConfig is not UsbScanConfig usbConfig)
            throw new ArgumentException($"Expected UsbScanConfig, got {scanConfig.GetType().Name}", nameof(scanConfig));

        await ProbeKnownProductIds(token).ConfigureAwait(false);
    }

    private async Task ProbeKnownProductIds(CancellationToken cancellationToken)
    {
        // Known ALDELIA USB product IDs
        int[] knownProductIds =
        {
            AldeliaUsbConstants.DefaultProductId,   // 0x0010
            AldeliaUsbConstants.Sa300ProductId,      // 0x0300
        };

        // Progress counts product IDs tried, not devices found: with two known IDs the total is 2.
        TotalDevicesToProcess = knownProductIds.Length;
        ProcessedDevicesCounter = 0;
        // Track what we've already found to avoid duplicates
        var foundSerials = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        OnProgressReported(new DeviceScanInfo
        {
            TotalEndpoints = TotalDevicesToProcess,
        });

        foreach (var productId in knownProductIds)
        {
            // Cancellation seen between probes ends the loop quietly; cancellation during a probe
            // surfaces as OperationCanceledException and is rethrown below.
            if (cancellationToken.IsCancellationRequested)
                break;

            // The counter is raised before the probe, so IDs that fail or return nothing still
            // advance ProcessedEndpoints.
            ProcessedDevicesCounter++;

            try
            {
                var connectionDescriptor = new ModbusWrapper.Abstractions.ConnectionDescriptor
                {
                    DeviceId = 1,
                    TimeoutMs = 5000,
                    Transport = new ModbusWrapper.Abstractions.UsbTransportConfig
                    {
                        ProductId = productId
                    }
                };

                var (modelName, serialNumber) = await ModbusProvider.GetNameAndSerialNumberAsync(
                    connectionDescriptor, cancellationToken).ConfigureAwait(false);

                // A blank model name means no usable device answered, so nothing is reported for
                // this ID.
                if (string.IsNullOrWhiteSpace(modelName))
                    continue;

                // Deduplicate by serial number + model name
                string dedupKey = $"{serialNumber}_{modelName}";
                // Add returns false for a key already seen, so the same unit answering under both
                // IDs is reported once; the comparison ignores case.
                if (!foundSerials.Add(dedupKey))
                    continue;

                var communicationParameters = new CommunicationParameters
                {
                    UsbProductId = (ushort)productId,
                    DeviceConnectionId = 1,
                    ModelName = modelName.CleanModelName(out _),
                };

                var deviceInfo = new DeviceScanInfo
                {
                    CommunicationParameters = communicationParameters,
                    SerialNumber = serialNumber,
                    TotalEndpoints = TotalDevicesToProcess,
                    ProcessedEndpoints = ProcessedDevicesCounter,
                };

                OnProgressReported(deviceInfo);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other error is taken to mean this ID has no device; it is logged at trace
                // level and the remaining IDs are still tried.
                Logger.LogTrace(ex, "No USB device found with product ID 0x{ProductId:X4}", productId);
            }
        }
    }

    /// <summary>
    /// Example: 0x0300 gives "ALDELIA SA300", and an unlisted ID such as 0x1234 gives "ALDELIA USB
    /// (0x1234)".
    /// </summary>
    private static string ResolveModelName(ushort productId) => productId switch
    {
        AldeliaUsbConstants.DefaultProductId => "ALDELIA PM",
        AldeliaUsbConstants.Sa300ProductId => "ALDELIA SA300",
        _ => $"ALDELIA USB (0x{productId:X4})",
    };
}
