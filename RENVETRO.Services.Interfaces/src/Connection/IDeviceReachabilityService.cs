using ModbusWrapper.Abstractions;

namespace RENVETRO.Services.Interfaces.Connection;

/// <summary>
/// Provides device reachability check per transport type. The implementation picks the cheapest,
/// *non-mutating* probe that the wire protocol supports:
/// <list type="bullet">
///   <item><description>TCP / Ethernet — raw 3-way handshake via <c>TcpClient.ConnectAsync</c>;
///         cannot disturb the meter's Modbus exchange.</description></item>
///   <item><description>Serial — <c>SerialClient.Ping()</c>, which is a passive <c>port.IsOpen</c>
///         query. Modbus has no zero-permission probe, so a successful open + passive check is
///         the strongest non-mutating signal on a half-duplex bus.</description></item>
/// </list>
/// </summary>
public interface IDeviceReachabilityService
{
    /// <summary>
    /// Returns true when <paramref name="descriptor"/> refers to a reachable meter, false when
    /// the host/port (TCP) or COM port (Serial) cannot be validated. Cancellation is a
    /// function-level exception, not a state.
    /// </summary>
    Task<bool> IsReachableAsync(ConnectionDescriptor descriptor, CancellationToken token = default);

    /// <summary>
    /// Drops the cached pooled <c>IModbusMaster</c> for <paramref name="descriptor"/> so the
    /// next reachability probe opens a fresh transport instead of reusing the dead pooled
    /// instance. Called by the view-side text-commit re-probe (on text change and as a single
    /// retry after a read failure) when the user re-types an AddressField / ComPortSelector
    /// value: DevicePollingService's 5s <c>IModbusClientRecreator.Recreate</c> closes the
    /// pooled meter but leaves it in the pool, and every reachability probe afterwards would
    /// reuse the dead pooled instance instead of dialing the new descriptor. The view caller
    /// calls <see cref="IsReachableAsync"/> once more after this method returns so the override
    /// cause is classified inside the text commit. The cache key is the same descriptor
    /// <see cref="IsReachableAsync"/> used — TCP/Ethernet keys on <c>Address:Port:DeviceId</c>,
    /// Serial keys on <c>Serial:<i>port</i>:BaudRate:DeviceId</c> — security + descriptor recomputed downstream.
    /// </summary>
    void InvalidateConnection(ConnectionDescriptor descriptor);
}
