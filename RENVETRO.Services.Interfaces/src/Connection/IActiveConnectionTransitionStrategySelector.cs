using ModbusWrapper.Abstractions;

namespace RENVETRO.Services.Interfaces.Connection;

/// <summary>
/// Picks the transition strategy from the outgoing descriptor, never from the written values.
/// </summary>
public interface IActiveConnectionTransitionStrategySelector
{
    /// <summary>
    /// Selects the transition policy keyed on the current (outgoing) descriptor.
    /// </summary>
    IActiveConnectionTransitionStrategy Select(ConnectionDescriptor old);
}
