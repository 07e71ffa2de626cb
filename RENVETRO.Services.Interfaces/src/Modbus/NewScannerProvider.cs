using Microsoft.Extensions.Logging;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.Modbus.Dto;
using Renvetro.Utils.Attributes;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RENVETRO.Services.Interfaces.Modbus;

/// <summary>
/// As a base type, I declare the progress reporting contract and provide
/// a protected helper for raising progress events from derived classes.
/// Derived classes fire OnProgressReported from their own background pumps.
/// </summary>
public abstract class NewScannerProvider : INewScannerProvider
{
    /// <inheritdoc/>
    public abstract Task DiscoverDevicesAsync(IScanConfig scanConfig, CancellationToken token = default);

    /// <inheritdoc/>
    public event EventHandler<DeviceScanInfo>? ProgressReported;

    /// <summary>
    /// Raises the ProgressReported event.
    /// Derived classes call this method rather than firing the event directly,
    /// keeping event invocation logic consistent across all implementations.
    /// </summary>
    /// <param name="deviceScanInfo">The progress information to report.</param>
    protected void OnProgressReported(DeviceScanInfo deviceScanInfo)
    {
        // The handler is copied before invoking, so a subscriber detaching on another thread
        // cannot cause a null call.
        ProgressReported?.Invoke(this, deviceScanInfo);
    }

    /// <summary>Property resolved externally via injection.</summary>
    [Injectable]
    internal IConfigProvider ConfigProvider { get; init; }

    /// <summary>Property resolved externally via injection.</summary>
    [Injectable]
    internal ILogger Logger { get; init; }

    /// <summary>Property resolved externally via injection to be identified in the modbus provider.</summary>
    [Injectable]
    internal IParameterProvider ModbusProvider { get; init; }

    /// <summary>Keeps track of how many devices have been processed so far.</summary>
    protected int ProcessedDevicesCounter = 0;

    /// <summary>Determines the overall count of devices to be operated on.</summary>
    protected int TotalDevicesToProcess = 0;
}
