/*
 * Carries one device's scan progress and results. Callers set the communication parameters, while
 * the endpoint counts, host name, serial number and failed or verified flags are settable only
 * inside the declaring assembly.
 */
using System.Net;
using Utils;

namespace RENVETRO.Services.Interfaces.Modbus.Dto;

public sealed class DeviceScanInfo
{
    /// <summary>
    /// default! only silences the nullable warning; the value stays null until assigned.
    /// </summary>
    public CommunicationParameters CommunicationParameters { get; set; } = default!;
    public int ProcessedEndpoints { get; internal set; }
    public string? ResolvedHostName { get; internal set; }
    public string? SerialNumber { get; internal set; }
    public int TotalEndpoints { get; internal set; }
    
    internal IPEndPoint  IpEndPoint { get; set; } = default!;
    internal bool IsFailed { get; set; }
    internal bool IsVerified { get; set; }
}
