/*
 * Scan settings for serial devices, where port, baud rate and data format are nullable and may be
 * left unset, and Attempts defaults to one.
 */
using RENVETRO.DataModels.Config;

namespace RENVETRO.Services.Interfaces.Connection;

public sealed record SerialScanConfig : IScanConfig
{
    public string? PortName { get; init; }
    public BaudRates? BaudRate { get; init; }
    public DataFormats? DataFormat { get; init; }
    public byte Attempts { get; init; } = 1;
    public string? DeviceIdRange { get; init; }
}
