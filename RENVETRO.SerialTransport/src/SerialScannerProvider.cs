/*
 * Scans serial ports for responding devices by pushing one parameter set through a three-stage
 * dataflow pipeline. A single-threaded stage expands it into every port × baud rate × data format
 * × device id endpoint. A parallel stage probes each endpoint under a per-port semaphore, and a
 * single-threaded stage counts each result and raises progress. Per-scan state (port dictionaries,
 * port locks, the processed counter and the linked cancellation source) is reset at the start of
 * every scan and shared by all stages. A port that throws an access or I/O error is added to the
 * discovered set, so its remaining endpoints are skipped.
 */
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.Modbus.Dto;
using RENVETRO.SerialTransport.PortEnumeration;
using Utils;


namespace RENVETRO.SerialTransport;

/// <summary>
/// Scans serial ports for devices over every combination of port, baud rate, data format and device id.
/// </summary>
public sealed partial class SerialScannerProvider : NewScannerProvider, ISerialScannerProvider
{
    // ── Fields ─────────────────────────────────────────────────────────────────

    /// <summary>Ports that already responded or faulted during the current scan</summary>
    private readonly ConcurrentDictionary<string, byte> _discoveredPorts = new();

    private readonly ConcurrentDictionary<string, byte> _bfmPorts = new();

    /// <summary>Per-port semaphores for concurrency control</summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _portLocks = new();

    /// <summary>CTS for the current scan</summary>
    private CancellationTokenSource _scanCts;

    /// <summary>Lists the serial port names available on this machine.</summary>
    public IEnumerable<string> GetExistingSerialPorts()
    {
        // A new enumerator is built on each call, so every source is queried again each time.
        return new SerialPortEnumeratorBuilder()
            .WithLogger(Logger)
            .AddDefaultSources()
            .Build()
            .GetPortNames();
    }
    /// <summary>Cancel the current scan</summary>
    public void StopScan()
    {
        // Cancelling the linked source cancels all three pipeline blocks and any pending lock
        // wait. Nulling it makes a second StopScan do nothing.
        _scanCts?.Cancel();
        _scanCts?.Dispose();
        _scanCts = null;
    }

    // ── ISerialScannerProvider ─────────────────────────────────────────────────

    public override async Task DiscoverDevicesAsync(IScanConfig scanConfig,
        CancellationToken token = default)
    {
        // Any other config type is rejected with ArgumentException.
        if (scanConfig is not SerialScanConfig serialScanConfig)
        {
            throw new ArgumentException($"Expected {nameof(SerialScanConfig)}, got {scanConfig.GetType().Name}", nameof(scanConfig));
        }

        // DeviceIdRange travels as the Subnet string, which ParseDeviceIdRange later reads as
        // "start-end"; DeviceConnectionId is not set here.
        var communicationParameters = new CommunicationParameters
        {
            PortName = serialScanConfig.PortName,
            BaudRate = serialScanConfig.BaudRate,
            DataFormat = serialScanConfig.DataFormat,
            Subnet = serialScanConfig.DeviceIdRange
        };

        var attempts = serialScanConfig.Attempts;

        await DiscoverDevicesAsyncCore(
                communicationParameters,
                attempts,
                extendedSearch: false,
                cancellationToken: token)
            .ConfigureAwait(false);
    }

    // ── Core scan pipeline ─────────────────────────────────────────────────────

    private async Task DiscoverDevicesAsyncCore(
        CommunicationParameters communicationParameters,
        byte attempts,
        bool extendedSearch,
        CancellationToken cancellationToken)
    {
        // Reset per-scan state
        _discoveredPorts.Clear();
        _bfmPorts.Clear();
        // Semaphores from the previous scan are disposed before clearing, so each scan starts with
        // fresh per-port locks.
        foreach (var kvp in _portLocks)
        {
            kvp.Value.Dispose();
        }

        _portLocks.Clear();
        // Restarting the counter makes ProcessedEndpoints count from 1 again for this scan.
        ProcessedDevicesCounter = 0;

        _scanCts?.Dispose();
        // Linking to the caller's token lets either the caller or StopScan cancel this scan.
        _scanCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var token = _scanCts.Token;

        // PropagateCompletion carries completion, faults and cancellation from the first block to
        // the last, which the final await on reportProgressBlock.Completion relies on.
        var linkOptions = new DataflowLinkOptions { Append = true, PropagateCompletion = true };

        // ── Pipeline blocks ────────────────────────────────────────────────────

        var generateEndpointsBlock = new TransformManyBlock<CommunicationParameters, SerialScanEndpoint>(
            communicationParameters => GenerateEndpoints(communicationParameters),
            new ExecutionDataflowBlockOptions
            {
                CancellationToken = token,
                MaxDegreeOfParallelism = 1,
                EnsureOrdered = false,
                TaskScheduler = TaskScheduler.Default
            });

        // BoundedCapacity caps the probe block at ten held endpoints, and the rest wait upstream.
        // Up to ProcessorCount probes run together, but probes on the same port still queue on
        // that port's lock.
        var probeBlock = new TransformBlock<SerialScanEndpoint, DeviceScanInfo>(
            endpoint => ProbeEndpointAsync(endpoint, attempts, token),
            new ExecutionDataflowBlockOptions
            {
                CancellationToken = token,
                MaxDegreeOfParallelism = Environment.ProcessorCount,
                BoundedCapacity = 10,
                EnsureOrdered = false,
                TaskScheduler = TaskScheduler.Default
            });

        // Null results from skipped endpoints reach this block too, and ReportProgress counts them
        // as failed.
        var reportProgressBlock = new ActionBlock<DeviceScanInfo>(
            scanInfo => ReportProgress(scanInfo),
            new ExecutionDataflowBlockOptions
            {
                CancellationToken = token,
                MaxDegreeOfParallelism = 1,
                EnsureOrdered = false,
                TaskScheduler = TaskScheduler.Default
            });

        // ── Link blocks ────────────────────────────────────────────────────────────

        generateEndpointsBlock.LinkTo(probeBlock, linkOptions);
        // The chain runs generator, then probe, then report.
        probeBlock.LinkTo(reportProgressBlock, linkOptions);

        // Report an initial empty progress before any endpoint is generated.
        OnProgressReported(new DeviceScanInfo { TotalEndpoints = 0 });

        // Complete sits in finally so that, even when SendAsync is cancelled, the pipeline still
        // completes and the await below returns or throws instead of waiting forever.
        try
        {
            // SendAsync only hands over the single parameter set and returns once it is accepted,
            // not when the scan ends.
            await generateEndpointsBlock.SendAsync(communicationParameters, token).ConfigureAwait(false);
        }
        finally
        {
            generateEndpointsBlock.Complete();
        }

        // Awaiting the last block covers the whole scan. If a probe throws an exception not caught
        // below, the block faults, the fault propagates here and the await throws.
        await reportProgressBlock.Completion.ConfigureAwait(false);
    }

    // ── Endpoint generation ────────────────────────────────────────────────────

    private IEnumerable<SerialScanEndpoint> GenerateEndpoints(CommunicationParameters commParams)
    {
        // ── Port names ───────────────────────────────────────────────────────
        var portNames = !string.IsNullOrWhiteSpace(commParams.PortName)
            ? [commParams.PortName]
            : GetExistingSerialPorts().ToArray();

        // With no ports the total is zero and nothing is yielded, so the scan ends after only the
        // initial zero progress report.
        if (portNames.Length == 0)
        {
            TotalDevicesToProcess = 0;
            yield break;
        }

        // ── Baud rates ───────────────────────────────────────────────────────
        var baudRates = commParams.BaudRate.HasValue
            ? [commParams.BaudRate.Value]
            : GetConfigBaudRates();

        // ── Data formats ─────────────────────────────────────────────────────
        var dataFormats = commParams.DataFormat.HasValue
            ? [commParams.DataFormat.Value]
            : GetOrderedDataFormats();

        // ── Device ID range ──────────────────────────────────────────────────
        var (startId, endId) = ParseDeviceIdRange(commParams);

        // ── Total endpoint count ─────────────────────────────────────────────
        TotalDevicesToProcess = portNames.Length
                                * baudRates.Length
                                * dataFormats.Length
                                * (endId - startId + 1);

        // The total is set before the first endpoint is yielded, so ReportProgress can read it;
        // e.g. two ports, a fixed baud rate and format and the default ids 1–50 give 2 × 1 × 1 ×
        // 50 = 100.
        OnProgressReported(new DeviceScanInfo { TotalEndpoints = TotalDevicesToProcess });

        // ── Cartesian product ──────────────────────────────────────────────────
        foreach (var portName in portNames)
        {
            // Device id varies fastest, then data format, then baud rate, then port, so every id
            // is tried at the popular format before the next format.
            foreach (var baudRate in baudRates)
            {
                foreach (var dataFormat in dataFormats)
                {
                    // An int counter is used because endId can be 255: a byte counter would wrap
                    // to 0 and never exceed endId, while the int stops at 256.
                    for (int deviceId = startId; deviceId <= endId; deviceId++)
                    {
                        yield return new SerialScanEndpoint(portName, baudRate, dataFormat, (byte)deviceId);
                    }
                }
            }
        }
    }

    // ── Endpoint probing ───────────────────────────────────────────────────────

    private async Task<DeviceScanInfo> ProbeEndpointAsync(
        SerialScanEndpoint endpoint,
        byte attempts,
        CancellationToken token)
    {
        // Discard subsequent combos for a port that already responded.
        if (_discoveredPorts.ContainsKey(endpoint.PortName))
        {
            // The null result is still counted by ReportProgress, so the processed count can reach
            // the total even when a port's remaining endpoints are skipped.
            return null;
        }

        // A cancelled scan returns here without waiting on the port lock.
        if (token.IsCancellationRequested)
        {
            return null;
        }

        // Ensures one open/close per port at a time across concurrent probes
        var portLock = _portLocks.GetOrAdd(endpoint.PortName, _ => new SemaphoreSlim(1, 1));
        // The flag guards Release: if WaitAsync throws on cancellation, the semaphore was never
        // taken and must not be released.
        var acquired = false;

        try
        {
            await portLock.WaitAsync(token).ConfigureAwait(false);
            acquired = true;

            // Holding the port lock here means two endpoints on the same port never probe at the
            // same time.
            return await ProbeEndpointCoreAsync(endpoint, attempts, token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            // Only access-denied and I/O errors are treated as a port fault; other exceptions
            // fault the probe block and end the scan.
            Logger.LogWarning(ex, "Port {PortName} faulted during scan (possible hot-unplug), skipping", endpoint.PortName);
            SerialPortManager.Instance.HandlePortFault(endpoint.PortName);

            // skip the remaining combinations for this port
            _discoveredPorts.TryAdd(endpoint.PortName, 0);

            // This result is counted and reported as a failure.
            return new DeviceScanInfo { IsFailed = true };
        }
        finally
        {
            if (acquired)
            {
                portLock.Release();
            }
        }
    }

    // ── Helpers ────────────────────────────────────────────────────────────────

    /// <summary>Increment the counter and report progress</summary>
    private void ReportProgress(DeviceScanInfo scanInfo)
    {
        // Every item that reaches this block increments the counter, including nulls and failures,
        // so across a scan processed runs from 1 up to TotalDevicesToProcess.
        var processed = Interlocked.Increment(ref ProcessedDevicesCounter);

        // The pattern is false for null as well as for failures; e.g. a skipped endpoint arriving
        // as the 7th item of 100 is reported as failed with 7 of 100.
        if (scanInfo is { IsFailed: false })
        {
            scanInfo.ProcessedEndpoints = processed;
            scanInfo.TotalEndpoints = TotalDevicesToProcess;
            OnProgressReported(scanInfo);
        }
        else
        {
            OnProgressReported(new DeviceScanInfo
            {
                ProcessedEndpoints = processed,
                TotalEndpoints = TotalDevicesToProcess,
                IsFailed = true
            });
        }
    }

    /// <summary>
    /// All data formats, with the most popular one first.
    /// </summary>
    /// <returns>Supported formats ordered by priority</returns>
    private static DataFormats[] GetOrderedDataFormats()
    {
        // most popular format first
        const DataFormats popularFormat = DataFormats.EightN;

        // EightN comes first, followed by every other value in the order Enum.GetValues returns
        // them, so each format appears exactly once.
        return [popularFormat, .. Enum.GetValues<DataFormats>().Where(x => x != popularFormat)];
    }
    // ── (start, end) inclusive ─────────────────────────────────────────────────

    private static (byte start, byte end) ParseDeviceIdRange(CommunicationParameters commParams)
    {
        // Explicit single device
        if (commParams.DeviceConnectionId.HasValue)
        {
            // An explicit device id gives a one-id range, so each port, baud rate and format pair
            // yields a single endpoint.
            return (commParams.DeviceConnectionId.Value, commParams.DeviceConnectionId.Value);
        }

        // Subnet formatted as "start-end"
        if (!string.IsNullOrWhiteSpace(commParams.Subnet))
        {
            var match = DeviceIdRangeRegex().Match(commParams.Subnet);
            // For example, "10-20" gives (10, 20). "20-10" fails the order check, "0-300" fails
            // because 300 does not fit in a byte, and "5" fails the regex. All three fall through
            // to the default 1–50.
            if (match.Success
                && byte.TryParse(match.Groups[1].Value, out var s)
                && byte.TryParse(match.Groups[2].Value, out var e)
                && s <= e)
            {
                return (s, e);
            }
        }

        // Default range
        return (1, 50);
    }

    /// <summary>Endpoint combination to probe: port × baud × data format × device id.</summary>
    private record SerialScanEndpoint(
        string PortName,
        BaudRates BaudRate,
        DataFormats DataFormat,
        byte DeviceId);

    // ── Regex source generators (AOT / trim safe) ──────────────────────────────

    [GeneratedRegex(@"\D")]
    private static partial Regex NotDigitCharactersRegex();

    /// <summary>
    /// The pattern is anchored at both ends, so surrounding spaces or extra text make the match
    /// fail and the default range is used.
    /// </summary>
    [GeneratedRegex(@"^(\d+)-(\d+)$")]
    private static partial Regex DeviceIdRangeRegex();

}
