/*
 * Scanning contract for Modbus devices. It raises events for each discovered device's parameters,
 * for progress as elaborated and total endpoint counts, for stop requests and for scan end.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Utils;
using System.Threading.Tasks;
using RENVETRO.DataModels.Config;

namespace RENVETRO.Services.Interfaces.Modbus;

public interface IScannerProvider
{
    public const int ModbusTimeOut = 5;
    event Action<CommunicationParameters> DeviceDiscovered;
    event Action ScanCalledToStop;
    event Action ScanEnded;
    event Action<(uint endpointsElaborated, uint endpointCount)> ProgressTimerTick;
    void StopScan();

    Task<string> GetModelNameFromDevice(CommunicationParameters commParams);

    /// <summary>
    /// Unit ids from startId to endId are bytes. attempts is optional.
    /// </summary>
    Task DiscoverDevices(CommunicationParameters commParams, byte startId, byte endId, byte? attempts,bool extendedSearch);
}
