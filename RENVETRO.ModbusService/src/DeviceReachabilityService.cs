using ModbusWrapper.Abstractions;
using RENVETRO.Services.Interfaces.Connection;

namespace RENVETRO.ModbusService;

/// <summary>
/// Diagnostic "is the device reachable?" probe. Acquires a connection from the pool and reports
/// true only if an open connection was obtained. The reference taken for the probe is released
/// again without disposing the connection.
/// </summary>
public sealed class DeviceReachabilityService : IDeviceReachabilityService
{
    private readonly IModbusConnectionPool _connectionPool;

    public DeviceReachabilityService(IModbusConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
    }

    public async Task<bool> IsReachableAsync(ConnectionDescriptor descriptor, CancellationToken token = default)
    {
        ModbusWrapper.Interfaces.IModbusConnection? conn = null;
        try
        {
            conn = await _connectionPool.AcquireConnection(descriptor, token).ConfigureAwait(false);
            // A connection returned in a closed state still counts as a failed probe, and the
            // finally block releases it anyway.
            return conn != null && !conn.IsClosed;
        }
        catch
        {
            // Any failure while creating the connection, including cancellation or wrapped socket
            // and timeout errors, reports the device as unreachable instead of propagating.
            return false;
        }
        finally
        {
            if (conn != null)
            {
                // Released with dispose false so the probe leaves the pooled connection open for
                // other callers; only the reference it added is dropped.
                _connectionPool.ReleaseConnection(conn, dispose: false);
            }
        }
    }

    public void InvalidateConnection(ConnectionDescriptor descriptor)
    {
        _connectionPool.EvictConnection(descriptor);
    }
}
