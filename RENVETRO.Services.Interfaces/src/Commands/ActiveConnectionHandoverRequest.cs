/*
 * Carries the target connection descriptor and settle time for a transport handover.
 */
using ModbusWrapper.Abstractions;

namespace RENVETRO.Services.Interfaces.Commands;

public sealed record ActiveConnectionHandoverRequest
{
    public required ConnectionDescriptor NewDescriptor { get; init; }
    public required TimeSpan SettleDuration { get; init; }
}
