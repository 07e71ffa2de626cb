using System.Collections.Concurrent;
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using Microsoft.Extensions.Logging;
using RENVETRO.DataModels.Config;
using RENVETRO.ModbusService.Factories;
using RENVETRO.Services.Interfaces.Connection;
using Utils;

namespace RENVETRO.ModbusService;

/// <summary>
/// Provides a pool of reusable Modbus connections to avoid expensive disposal and recreation.
/// Thread-safe connection management with reference counting.
/// </summary>
public interface IModbusConnectionPool : IDisposable
{
    /// <summary>
    /// Acquires a connection from the pool based on communication parameters.
    /// </summary>
    /// <param name="descriptor">Connection descriptor (new API).</param>
    /// <param name="token">Optional cancellation token.</param>
    /// <returns>A connection instance, or null if creation failed.</returns>
    Task<IModbusConnection?> CreateConnection(ConnectionDescriptor descriptor, CancellationToken token);

    /// <summary>
    /// Acquires a connection from the pool (legacy overload — prefer ConnectionDescriptor version).
    /// </summary>
    Task<IModbusConnection?> CreateConnection(CommunicationParameters? cp, CommunicationTypes communicationType, CancellationToken token);

    /// <summary>
    /// Acquires a connection from the pool using a connection descriptor.
    /// Reuses existing connections when available and healthy.
    /// </summary>
    /// <param name="descriptor">Connection descriptor identifying the transport and device.</param>
    /// <param name="token">Optional cancellation token.</param>
    /// <returns>A connection instance, or null if creation failed.</returns>
    Task<IModbusConnection?> AcquireConnection(ConnectionDescriptor descriptor, CancellationToken token);

    /// <summary>
    /// Returns a connection to the pool. The connection may be disposed if the pool is full
    /// or if <paramref name="dispose"/> is true.
    /// </summary>
    /// <param name="connection">The connection AcquireConnection returned.</param>
    /// <param name="dispose">Force disposal rather than pooling.</param>
    void ReleaseConnection(IModbusConnection connection, bool dispose = false);

    /// <summary>
    /// Checks whether a healthy pooled connection exists for the given descriptor
    /// without acquiring (no reference count change).
    /// </summary>
    bool HasHealthyConnection(ConnectionDescriptor descriptor);

    /// <summary>
    /// Safely disposes a connection, suppressing all exceptions.
    /// </summary>
    void DisposeConnection(IModbusConnection conn);

    /// <summary>
    /// Gets the current reference count for a descriptor (for diagnostics/testing).
    /// </summary>
    int GetReferenceCount(ConnectionDescriptor descriptor);

    /// <summary>
    /// Removes a stale pooled connection for the given descriptor, suppressing
    /// ObjectDisposedException and all other disposal exceptions.
    /// </summary>
    void EvictConnection(ConnectionDescriptor descriptor);
}
