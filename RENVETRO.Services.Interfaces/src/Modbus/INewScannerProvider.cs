/*
 * Discovers devices under a scan configuration, raising ProgressReported with DeviceScanInfo
 * updates.
 */
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.Modbus.Dto;

namespace RENVETRO.Services.Interfaces.Modbus;

public interface INewScannerProvider
{
    event EventHandler<DeviceScanInfo>? ProgressReported;

    Task DiscoverDevicesAsync(IScanConfig scanConfig, CancellationToken token = default);
}
