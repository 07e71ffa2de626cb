/*
 * Shared base for device scanners. It holds the Modbus and config services, a 500 ms timer that
 * publishes progress, and a cancellation source that scan start and scan stop both use. A derived
 * scanner calls InitiateProcessMonitoring to start the timer and obtain a token. It then advances
 * _endpointCount and _endpointsElaborated while scanning. StopScan halts the timer, cancels the
 * token and announces the stop.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using Utils;

namespace RENVETRO.Services.Interfaces.Modbus;

public abstract class ScannerProvider : IScannerProvider
{
    protected CancellationTokenSource _stopScanTokenSource = new();
    protected System.Timers.Timer _timer;
    protected IModbusProvider _modbusProvider;
    protected IConfigProvider _configService;

    protected uint _endpointCount;
    protected uint _endpointsElaborated;
    public byte Progress { get; set; }

    public event Action ScanCalledToStop;
    public event Action<(uint endpointsElaborated, uint endpointCount)> ProgressTimerTick;

    protected ScannerProvider(IModbusProvider modbusProvider, IConfigProvider configService, IOptionsProvider optionsProvider)
    {
        _modbusProvider = modbusProvider;
        _configService = configService;
        _timer = new System.Timers.Timer(500);
        // While the timer runs, every tick passes the current elaborated and total counts to
        // ProgressTimerTick subscribers.
        _timer.Elapsed += (_, _) => ProgressTimerTick?.Invoke((_endpointsElaborated, _endpointCount));
    }

    public abstract event Action<CommunicationParameters> DeviceDiscovered;
    public abstract event Action ScanEnded;

    public virtual void StopScan()
    {
        _timer.Stop();

        // Both this method and InitiateProcessMonitoring lock on _timer, so swapping the source
        // cannot interleave with handing out its token.
        lock (_timer)
        {
            _stopScanTokenSource?.Cancel();
            _stopScanTokenSource?.Dispose();
            // Clearing the field makes the next InitiateProcessMonitoring build a fresh source,
            // because a cancelled source cannot be reset.
            _stopScanTokenSource = null;
        }

        ScanCalledToStop?.Invoke();
    }

    public abstract Task<string> GetModelNameFromDevice(CommunicationParameters commParams);

    public abstract Task DiscoverDevices(CommunicationParameters commParams, byte startId, byte endId, byte? attempts, bool extendedSearch);

    protected CancellationToken InitiateProcessMonitoring()
    {
        _timer.Start();
        lock (_timer)
        {
            // A live, uncancelled source is reused, so repeated calls share one token. After
            // StopScan the field is null, and a new source is created.
            if (_stopScanTokenSource is null or { IsCancellationRequested: true })
            {
                _stopScanTokenSource?.Dispose();

                _stopScanTokenSource = new CancellationTokenSource();
            }

            return _stopScanTokenSource.Token;
        }
    }
}
