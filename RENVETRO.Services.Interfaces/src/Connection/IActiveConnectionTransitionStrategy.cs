using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.Connection;

/// <summary>
/// Per-(current transport) policy for transitions away from the live transport. Selected by
/// <see cref="IActiveConnectionTransitionStrategySelector"/> from the current descriptor type,
/// so the outgoing transport decides the trigger mechanics — a serial meter entering
/// TCP/Ethernet mode renumbers its device-id, an ethernet meter that writes the shared-bus
/// fields renumbers around the bus, and timeouts change between both. A type branch on the
/// written parameters is forbidden inside a strategy.
/// </summary>
public interface IActiveConnectionTransitionStrategy
{
    /// <summary>Whether this strategy handles the transition away from the current descriptor.</summary>
    bool AppliesTo(ConnectionDescriptor old);

    /// <summary>Whether the application-level TCP/serial handover is mandatory after a successful
    /// write of <paramref name="written"/> on the current transport.</summary>
    bool RequiresHandover(ConnectionDescriptor old, IReadOnlyList<ConfigValue> written);

    /// <summary>The session descriptor expected AFTER a successful write begins, or
    /// <paramref name="old"/> unchanged when nothing post-write is expected.</summary>
    ConnectionDescriptor ComputePostWriteDescriptor(ConnectionDescriptor old, IReadOnlyList<ConfigValue> written);

    /// <summary>Returns the quiet-settle time, or <see cref="TimeSpan.Zero"/>.</summary>
    TimeSpan ComputeSettleDuration(ConnectionDescriptor old, ConnectionDescriptor neu, IReadOnlyList<ConfigValue> written);
}
