/*
 * USB scan settings that hold only an attempt count, which defaults to one.
 */
namespace RENVETRO.Services.Interfaces.Connection;

public sealed record UsbScanConfig : IScanConfig
{
    public byte Attempts { get; init; } = 1;
}
