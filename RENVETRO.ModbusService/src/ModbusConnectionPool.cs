using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using Microsoft.Extensions.Logging;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.ModbusService.Factories;
using RENVETRO.SerialTransport;
using RENVETRO.TcpTransport;
using Utils;

namespace RENVETRO.ModbusService;

/// <summary>
/// Connection pool that provides reference-counted Modbus connections.
/// 
/// Pool Contract:
/// - CreateConnection: Returns or creates a healthy connection but does NOT increment ref count.
///   Used by polling services that manage their own connection lifecycle.
/// - AcquireConnection: Returns or creates a connection and INCREMENTS ref count.
///   Used by command operations that must not have their connection evicted mid-flight.
/// - ReleaseConnection: Decrements ref count. When count reaches zero:
///   - If dispose=false: connection stays alive for reuse (just unreferenced)
///   - If dispose=true: connection is closed and removed from pool
/// - DisposeConnection: Closes and removes a connection unless it still has references.
/// - EvictConnection: Forcefully closes and removes a connection regardless of ref count.
///
/// Thread Safety:
/// - All public methods are thread-safe
/// - One bad connection does not block other threads
/// </summary>
public sealed class ModbusConnectionPool : IModbusConnectionPool, IDisposable, IModbusConnectionInvalidator
{
    /// <summary>
    /// Only these three transports can be created; any other communication type finds no factory,
    /// so CreateConnection returns null without throwing.
    /// </summary>
    private static Dictionary<CommunicationTypes, IModbusConnectionFactory> ConnectionFactories = new()
    {
        [CommunicationTypes.Tcp] = new TcpModbusConnectionFactory(),
        [CommunicationTypes.Serial] = new SerialModbusConnectionFactory(),
        [CommunicationTypes.Usb] = new UsbModbusConnectionFactory()
    }; 

    private readonly ILogger _loggingService;
    private readonly ConcurrentHashSet<IModbusConnection> _connections = new();

    // Reference counts are keyed by the connection instance itself (reference-equality), NOT by
    // the device descriptor, so two pooled connections that share a descriptor never share a count.
    private readonly Dictionary<IModbusConnection, int> _refCounts = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Guards _refCounts and every add to or removal from _connections; _connections is a concurrent
    /// set, so lookups read it outside this lock.
    /// </summary>
    private readonly object _refLock = new();

    public ModbusConnectionPool(ILogger loggingService)
    {
        _loggingService = loggingService;
    }

    /// <summary>
    /// Returns an existing healthy connection for the descriptor or creates a new one.
    /// The reference count is not changed.
    /// </summary>
    public async Task<IModbusConnection?> CreateConnection(ConnectionDescriptor descriptor, CancellationToken token)
    {
        if (token.IsCancellationRequested)
            return null;

        var communicationType = descriptor.GetCommunicationType();

        // An existing connection that is closed or unhealthy is disposed here, so the caller gets
        // a freshly created one.
        var modbusConnection = FindExistingConnection(descriptor);
        if (modbusConnection == null)
        {
            try
            {
                if (ConnectionFactories.TryGetValue(communicationType, out var factory))
                {
                    modbusConnection = await factory.CreateAsync(descriptor, token).ConfigureAwait(false);
                }

                if (modbusConnection != null)
                {
                    modbusConnection = AddOrGetPooled(modbusConnection);
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // modbusConnection is still null at this point unless the add itself threw, so
                // this disposes nothing in the usual case.
                ForceDisposeConnection(modbusConnection);
                // Socket and timeout failures are rewrapped with the descriptor so the caller sees
                // which device failed; other exceptions propagate unchanged.
                throw new ModbusWrapperException(
                    $"Cannot create {communicationType} modbus connection with descriptor:\n{descriptor}.\n\n{e.SocketErrorCode}.",
                    e);
            }
            catch (TimeoutException e)
            {
                ForceDisposeConnection(modbusConnection);
                throw new ModbusWrapperException(
                    $"Cannot create {communicationType} modbus connection with descriptor:\n{descriptor}.\n\n{e.Message}.",
                    e);
            }
        }

        return modbusConnection;
    }

    /// <summary>
    /// Returns an open connection matching the communication parameters or creates a new one.
    /// The reference count is not changed.
    /// </summary>
    public async Task<IModbusConnection?> CreateConnection(CommunicationParameters cp, CommunicationTypes communicationType, CancellationToken token)
    {
        if (token.IsCancellationRequested)
            return null;

        // Matches by communication parameters rather than descriptor, and checks only IsClosed,
        // not transport health.
        var modbusConnection = _connections.FirstOrDefault(c => c.Equals(cp));
        if (modbusConnection is { IsClosed: false })
             return modbusConnection;

        // A closed match is removed from the pool before a replacement is created, so the set
        // never holds two connections for the same parameters.
        ForceDisposeConnection(modbusConnection);
        modbusConnection = null;

        try
        {
            var descriptor = CommunicationParametersBridge.ToDescriptor(cp, communicationType);

            if (ConnectionFactories.TryGetValue(communicationType, out var factory))
            {
                modbusConnection = await factory.CreateAsync(descriptor, token).ConfigureAwait(false);
            }

            if (modbusConnection != null)
            {
                modbusConnection = AddOrGetPooled(modbusConnection);
            }
        }
        catch (System.Net.Sockets.SocketException e)
        {
            ForceDisposeConnection(modbusConnection);
            throw new ModbusWrapperException(
                $"Cannot create {communicationType} modbus connection with parameters:\n{cp}.\n\n{e.SocketErrorCode}.",
                e);
        }
        catch (TimeoutException e)
        {
            ForceDisposeConnection(modbusConnection);
            throw new ModbusWrapperException(
                $"Cannot create {communicationType} modbus connection with parameters:\n{cp}.\n\n{e.Message}.",
                e);
        }

        return modbusConnection;
    }

    /// <summary>
    /// Acquires a connection and increments its reference count.
    /// Use for command operations that must not have their connection evicted mid-flight.
    /// </summary>
    public async Task<IModbusConnection?> AcquireConnection(ConnectionDescriptor descriptor, CancellationToken token)
    {
        // Ref counting happens after creation; a connection evicted or disposed between these two
        // steps is no longer pooled, so it is neither counted nor handed out.
        var modbusConnection = await CreateConnection(descriptor, token).ConfigureAwait(false);
        if (modbusConnection != null)
        {
            lock (_refLock)
            {
                if (!IsPooled(modbusConnection))
                    return null;
                if (_refCounts.TryGetValue(modbusConnection, out int refs))
                {
                    // checked makes an overflowing count throw instead of wrapping to a negative
                    // value.
                    _refCounts[modbusConnection] = checked(refs + 1);
                }
                else
                {
                    _refCounts[modbusConnection] = 1;
                }
            }
        }

        return modbusConnection;
    }

    /// <summary>
    /// Decrements the reference count for a connection.
    /// When zero, the connection is marked as no longer referenced.
    /// If dispose=true and no more references, the connection is closed and removed.
    /// If dispose=false, the connection stays alive for future reuse.
    /// </summary>
    public void ReleaseConnection(IModbusConnection modbusConnection, bool dispose = false)
    {
        // Released by the instance acquired, so releasing a connection evicted meanwhile finds no
        // count and leaves a recreated connection for the same device alone.
        if (modbusConnection == null)
            return;

        bool shouldDispose;
        lock (_refLock)
        {
            // A release without a matching acquire is ignored, so the count never goes below zero.
            if (!_refCounts.TryGetValue(modbusConnection, out int refs) || refs <= 0)
                return;

            int newRefs = checked(refs - 1);
            if (newRefs <= 0)
            {
                _refCounts.Remove(modbusConnection);
                // Reaching zero with dispose false leaves the connection pooled but unreferenced,
                // where DisposeConnection or a health check may later close it.
                shouldDispose = dispose;
            }
            else
            {
                _refCounts[modbusConnection] = newRefs;
                shouldDispose = false;
            }
        }

        if (shouldDispose)
        {
            // Disposed outside the lock so a slow close does not block other threads' ref-count
            // updates.
            ForceDisposeConnection(modbusConnection);
        }
    }

    /// <summary>
    /// Closes and removes a specific connection unless it still has active references.
    /// </summary>
    public void DisposeConnection(IModbusConnection conn)
    {
        if (conn == null)
            return;

        lock (_refLock)
        {
            // Only a positive count blocks disposal; a connection never acquired is closed
            // immediately.
            if (_refCounts.TryGetValue(conn, out int refs) && refs > 0)
                return; // Has active references, don't force dispose
            // Unpooled under the same lock as the check, so no acquire can count it before it is
            // disposed.
            Unpool(conn);
        }

        ForceDisposeConnection(conn);
    }

    /// <summary>
    /// Returns true if a healthy connection exists for the descriptor without creating one.
    /// Used by polling services to check health before acquiring connections.
    /// </summary>
    public bool HasHealthyConnection(ConnectionDescriptor descriptor)
    {
        var modbusConnection = _connections.FirstOrDefault(c => c.Equals(descriptor));
        // Reports only; unlike FindExistingConnection it never disposes an unhealthy connection.
        return modbusConnection is { IsClosed: false } && IsConnectionHealthy(modbusConnection);
    }

    /// <summary>
    /// Returns the current reference count for a connection.
    /// </summary>
    public int GetReferenceCount(ConnectionDescriptor descriptor)
    {
        var modbusConnection = _connections.FirstOrDefault(c => c.Equals(descriptor));
        if (modbusConnection == null)
            return 0;

        lock (_refLock)
        {
            return _refCounts.TryGetValue(modbusConnection, out int refs) ? refs : 0;
        }
    }

    /// <summary>
    /// Disposes all connections in the pool.
    /// </summary>
    public void Dispose()
    {
        lock (_refLock)
        {
            // Counts are dropped first, so references still held by callers point at disposed
            // connections once this returns.
            _refCounts.Clear();
        }

        // Iterates a snapshot so concurrent adds or removes do not break the loop; per-connection
        // dispose errors are swallowed so one failure does not stop the rest.
        foreach (var conn in _connections.ToArray())
        {
            try
            {
                conn.Dispose();
            }
            catch
            {
            }
        }

        _connections.Clear();
    }

    /// <summary>
    /// Evicts a pooled connection (clears ref count, disposes) regardless of its references.
    /// </summary>
    public void EvictConnection(ConnectionDescriptor descriptor)
    {
        var modbusConnection = _connections.FirstOrDefault(c => c.Equals(descriptor));
        if (modbusConnection != null)
        {
            _loggingService.LogInformation("Evicting pooled {Transport} connection to {Address}:{Port} (force, ignoring refs).",
                descriptor.GetCommunicationType(), modbusConnection.GetAddress(), modbusConnection.GetPort());
            // Holders of a reference keep a disposed connection; their later release finds no
            // count and returns.
            ForceDisposeConnection(modbusConnection);
        }
    }

    /// <summary>
    /// Finds an existing healthy connection for the given descriptor.
    /// </summary>
    private IModbusConnection? FindExistingConnection(ConnectionDescriptor descriptor)
    {
        var modbusConnection = _connections.FirstOrDefault(c => c.Equals(descriptor));
        // Only the first match is checked; if it is unhealthy it is disposed even when another
        // matching entry exists.
        if (modbusConnection is {IsClosed: false} && IsConnectionHealthy(modbusConnection))
            return modbusConnection;

        ForceDisposeConnection(modbusConnection);
        return null;
    }

    /// <summary>
    /// Pools a newly created connection. When another caller pooled one for the same device meanwhile,
    /// the new one is disposed and the pooled one returned, so a device never has two connections.
    /// </summary>
    private IModbusConnection AddOrGetPooled(IModbusConnection created)
    {
        IModbusConnection pooled;
        lock (_refLock)
        {
            if (_connections.Add(created))
                return created;
            pooled = _connections.First(c => c.Equals(created));
        }

        created.Dispose();
        return pooled;
    }

    /// <summary>
    /// Forcefully removes and disposes a connection from the pool.
    /// </summary>
    private void ForceDisposeConnection(IModbusConnection? conn)
    {
        if (conn == null)
            return;

        lock (_refLock)
        {
            // The count is dropped and the connection unpooled before disposal so no later acquire
            // or release can act on a connection that is being closed.
            _refCounts.Remove(conn);
            Unpool(conn);
        }

        conn.Dispose();
    }

    /// <summary>
    /// True while this very instance is pooled; the set itself matches connections by device.
    /// </summary>
    private bool IsPooled(IModbusConnection conn) => _connections.Any(c => ReferenceEquals(c, conn));

    /// <summary>
    /// Removes this very instance from the pool, never another pooled connection to the same device.
    /// Called under _refLock.
    /// </summary>
    private void Unpool(IModbusConnection conn)
    {
        if (IsPooled(conn))
            _connections.Remove(conn);
    }

    /// <summary>
    /// Checks if a connection is healthy based on transport-level state.
    /// TCP and serial connections report their own health; any other connection is treated as healthy.
    /// </summary>
    private static bool IsConnectionHealthy(IModbusConnection conn)
    {
        return conn switch
        {
            TcpModbusConnection tcp => tcp.IsHealthy,
            SerialModbusConnection serial => serial.IsHealthy,
            _ => true
        };
    }
}
