/*
 * Scan settings for TCP devices, where the subnet and port range must be given at construction,
 * the timeout is optional and Attempts defaults to one.
 */
using System.Diagnostics.CodeAnalysis;

namespace RENVETRO.Services.Interfaces.Connection;

public sealed record TcpScanConfig : IScanConfig
{
    public required string Subnet { get; init; }
    public required string PortRange { get; init; }
    public uint? TimeoutMs { get; init; }
    public byte Attempts { get; init; } = 1;
    public bool ExtendedSearch { get; init; }
}
