using ModbusWrapper.Abstractions;

namespace RENVETRO.Services.Interfaces.Connection;

/// <summary>
/// App-boundary abstraction for tearing down the cached <c>IModbusMaster</c> for a connection
/// descriptor. Services with their own write paths call this on failure so the next call
/// re-opens a fresh transport instead of reusing whatever the cached master is now stuck on
/// (the scanner's per-attempt timeout override would otherwise persist on a cached master via
/// <c>Client.ModifyEndpoint</c> only swapping the endpoint, never the existing client instance).
///
/// <para>
/// Lives in the boundary tier so services don't reach into
/// <c>ModbusWrapper.IModbusClientRecreator</c> directly — that interface is owned by the
/// Modbus wrapper layer and is wired up by the host's DI on the App-side <c>ModbusManager</c>.
/// </para>
/// </summary>
public interface IModbusConnectionInvalidator
{
    /// <summary>
    /// Remove the cached connection for <paramref name="descriptor"/> so the next request
    /// creates a fresh master. Cheap no-op when the entry is already missing.
    /// </summary>
    void EvictConnection(ConnectionDescriptor descriptor);
}
