/*
 * Resolves scale factors for parameter units and feeds device values into the strategy registry
 * when a unit's strategy needs them. For U1, U3 and U4 it supplies the PT ratio, and for U5 the
 * energy decimal places. Each value is read over a pooled Modbus connection and cached per
 * descriptor until the TTL from options passes. A cache miss goes through a lock-free check, a
 * per-device, per-value semaphore and a second check, so concurrent callers trigger one device
 * read. The local methods and GetDisplayUnit never touch the device and use a neutral context.
 */
using System.Collections.Concurrent;
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using Microsoft.Extensions.Logging;
using RENVETRO.DataModels.DB;
using RENVETRO.ModbusService.Strategies;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.ModbusService;

/// <summary>
/// Central service for unit scale resolution.
///
/// Scale values are cached per device (connection descriptor key) with configurable TTL.
/// Thread-safe via per-device semaphore locking.
/// </summary>
public sealed class UnitScaleProvider : IUnitScaleProvider
{
    private readonly IConfigProvider _configService;
    private readonly IModbusConnectionPool _connectionPool;
    private readonly IOptionsProvider _optionsProvider;
    private readonly ILogger _logger;

    private const string CacheTtlOptionKey = "ScalingParameterCacheTtlMinutes";
    private const int DefaultTtlMinutes = 5;

    /// <summary>
    /// Read on every access, so a changed option applies at the next expiry check; an unset option
    /// means 5 minutes.
    /// </summary>
    private TimeSpan CacheTtl => TimeSpan.FromMinutes(
        _optionsProvider.GetOption<int>(CacheTtlOptionKey) ?? DefaultTtlMinutes);

    /// <summary>
    /// Per-device scale cache keyed by ConnectionDescriptor.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeviceScaleCache> _caches = new();

    /// <summary>
    /// Per-device semaphore locks for thread-safe cold-cache reads.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();
    /// <summary>
    /// Each provider owns its own registry, so strategy discovery runs once per provider on its
    /// first lookup.
    /// </summary>
    private readonly UnitScaleStrategyRegistry _registry;

    public UnitScaleProvider(
        IConfigProvider configService,
        IModbusConnectionPool connectionPool,
        IOptionsProvider optionsProvider,
        ILogger logger)
    {
        _configService = configService;
        _connectionPool = connectionPool;
        _optionsProvider = optionsProvider;
        _logger = logger;
        _registry = new UnitScaleStrategyRegistry();
    }

    /// <inheritdoc />
    public async Task<double> GetPtRatioAsync(ConnectionDescriptor descriptor, string modelName, CancellationToken token = default)
    {
        var cache = GetOrCreateCache(descriptor);

        // Fast path without locking; the null-forgiving read below assumes a non-expired entry
        // holds a value.
        if (!cache.IsPtRatioExpired(CacheTtl))
        {
            return cache.PtRatio!.Value;
        }

        var sem = GetLock(descriptor, "pt");
        // Waiting before the try means a cancelled wait throws without calling Release on a
        // semaphore it never acquired.
        await sem.WaitAsync(token).ConfigureAwait(false);
        try
        {
            // Double-check: another thread may have refreshed while we waited
            if (!cache.IsPtRatioExpired(CacheTtl))
            {
                return cache.PtRatio!.Value;
            }

            // Any exception the read lets through leaves the cache unchanged, so the next call
            // tries the device again.
            var value = await ReadPtRatioFromDeviceAsync(descriptor, modelName, token).ConfigureAwait(false);
            // Fallback values are cached too, such as 1.0 for an unreachable device, and last
            // until the TTL passes or Invalidate runs.
            cache.SetPtRatio(value);
            return value;
        }
        finally
        {
            sem.Release();
        }
    }

    /// <inheritdoc />
    public async Task<int> GetEnergyDecimalPlacesAsync(ConnectionDescriptor descriptor, string modelName, CancellationToken token = default)
    {
        var cache = GetOrCreateCache(descriptor);

        if (!cache.IsEnergyDecimalPlacesExpired(CacheTtl))
        {
            return cache.EnergyDecimalPlaces!.Value;
        }

        // A separate "edp" lock lets an energy read and a PT read for the same device run at the
        // same time.
        var sem = GetLock(descriptor, "edp");
        await sem.WaitAsync(token).ConfigureAwait(false);
        try
        {
            if (!cache.IsEnergyDecimalPlacesExpired(CacheTtl))
            {
                return cache.EnergyDecimalPlaces!.Value;
            }

            var value = await ReadEnergyDecimalPlacesFromDeviceAsync(descriptor, modelName, token).ConfigureAwait(false);
            cache.SetEnergyDecimalPlaces(value);
            return value;
        }
        finally
        {
            sem.Release();
        }
    }

    /// <inheritdoc />
    public async Task<(bool resolved, double scale)> ResolveScaleAsync(
        ConnectionDescriptor descriptor, string modelName, Parameter parameter, CancellationToken token = default)
    {
        return await ResolveScaleAsync(descriptor, modelName, parameter.Unit, token).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<(bool resolved, double scale)> ResolveScaleAsync(
        ConnectionDescriptor descriptor, string modelName, string unit, CancellationToken token = default)
    {
        // This may await a device read for U1, U3, U4 or U5; every other unit gets the neutral
        // context and no I/O.
        var context = await BuildContextAsync(descriptor, modelName, unit, token).ConfigureAwait(false);
        // When no strategy matches, the registry falls back to numeric and number-prefixed units;
        // if none of these apply, resolved is false and the scale is 1.0.
        var resolved = _registry.TryResolveScale(unit, context, out var scale);
        return (resolved, scale);
    }

    /// <inheritdoc />
    public (bool resolved, double scale) ResolveScaleLocal(Parameter parameter)
    {
        return ResolveScaleLocal(parameter.Unit);
    }

    /// <inheritdoc />
    public (bool resolved, double scale) ResolveScaleLocal(string unit)
    {
        // The neutral context has PT ratio 1.0 and no decimals, so U1 gives 0.1, U3 gives 1000.0
        // and U5 gives 1.0 whatever the device is.
        var context = new UnitScaleContext(PtRatio: 1.0, EnergyDecimalPlaces: 0);
        var resolved = _registry.TryResolveScale(unit, context, out var scale);
        return (resolved, scale);
    }

    /// <inheritdoc />
    public string GetDisplayUnit(string unit)
    {
        // With the neutral context U3 always displays as W here, even for a device whose PT ratio
        // exceeds 1.0.
        return _registry.GetDisplayUnit(unit, new UnitScaleContext(PtRatio: 1.0, EnergyDecimalPlaces: 0));
    }

    /// <inheritdoc />
    public void Invalidate(ConnectionDescriptor descriptor)
    {
        var key = GetKey(descriptor);
        // Only the cached values are removed; the semaphores in _locks stay, and the next call
        // creates an empty cache entry and reads the device again.
        _caches.TryRemove(key, out _);
    }

    /// <inheritdoc />
    public void InvalidateAll()
    {
        _caches.Clear();
    }

    #region Private

    private async Task<UnitScaleContext> BuildContextAsync(
        ConnectionDescriptor descriptor,
        string? modelName,
        string? unit,
        CancellationToken token)
    {
        // Blank units never resolve in the registry, so no device value is fetched for them.
        if (string.IsNullOrWhiteSpace(unit))
        {
            return new UnitScaleContext(PtRatio: 1.0, EnergyDecimalPlaces: 0);
        }

        // Units without a strategy, such as "10" or "10kW", resolve without any context, so no
        // device read is made for them.
        if (!_registry.HasStrategy(unit))
        {
            return new UnitScaleContext(PtRatio: 1.0, EnergyDecimalPlaces: 0);
        }

        var ptRatio = 1.0;
        var energyDecimalPlaces = 0;

        // U2 has a strategy but needs neither value, so it keeps the defaults.
        switch (unit)
        {
            case "U1" or "U3" or "U4":
                // modelName can still be null here; the read method treats a null or blank model
                // as PT ratio 1.0.
                ptRatio = await GetPtRatioAsync(descriptor, modelName!, token).ConfigureAwait(false);
                break;

            case "U5":
                energyDecimalPlaces = await GetEnergyDecimalPlacesAsync(descriptor, modelName!, token).ConfigureAwait(false);
                break;
        }

        return new UnitScaleContext(PtRatio: ptRatio, EnergyDecimalPlaces: energyDecimalPlaces);
    }

    /// <summary>
    /// Reads PT ratio from device via Modbus.
    /// </summary>
    private async Task<double> ReadPtRatioFromDeviceAsync(
        ConnectionDescriptor descriptor, string modelName, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(modelName))
        {
            return 1.0;
        }

        // The register is found by this exact parameter name in the model's configuration. If
        // there is no match or no start register, the ratio is 1.0 and the device is not touched.
        var ptRatioParam = _configService.GetParameterByName(modelName, "PT ratio (primary to secondary ratio)");
        if (ptRatioParam is null || ptRatioParam.StartRegister is null)
        {
            return 1.0;
        }

        IModbusConnection? conn = null;
        try
        {
            conn = await _connectionPool.CreateConnection(descriptor, token).ConfigureAwait(false);
            // True when the pool returned null or a closed connection.
            if (conn?.IsClosed != false)
            {
                _logger.LogWarning(
                    "UnitScaleProvider: Cannot read PT ratio — no connection to {Descriptor}.",
                    descriptor);
                return 1.0;
            }

            // Reads one unsigned 16-bit value, so the raw ratio is between 0 and 65535 before
            // scaling.
            var ptRaw = await conn.ReadValueAsync<ushort>(
                (ushort)ptRatioParam.StartRegister!.Value,
                token).ConfigureAwait(false);

            // Apply the PT ratio unit's own scale factor
            if (_registry.TryResolveScale(ptRatioParam.Unit, new UnitScaleContext(1.0, 0), out var ptScale))
            {
                // Example: with the unit "10", raw 12 becomes 120. A neutral context is used
                // because the ratio itself is what is being read.
                return ptRaw * ptScale;
            }

            // Fallback: no valid scale — return raw value (unscaled)
            return ptRaw;
        }
        catch (ModbusWrapperException)
        {
            // Device doesn't support this register — that's OK, use default
            _logger.LogDebug(
                "UnitScaleProvider: PT ratio register not supported on {Model}. Using default 1.0.",
                modelName);
            // Only ModbusWrapperException is absorbed; any other exception type reaches the
            // caller.
            return 1.0;
        }
    }

    /// <summary>
    /// Reads energy decimal places from device via Modbus.
    /// </summary>
    private async Task<int> ReadEnergyDecimalPlacesFromDeviceAsync(
        ConnectionDescriptor descriptor, string modelName, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(modelName))
        {
            return 0;
        }

        var energyDecParam = _configService.GetParameterByName(
            modelName, "Number of energy decimal places");
        // Same lookup by exact name as for the PT ratio; a missing parameter or register yields 0
        // decimal places.
        if (energyDecParam is null || energyDecParam.StartRegister is null)
        {
            return 0;
        }

        IModbusConnection? conn = null;
        try
        {
            conn = await _connectionPool.CreateConnection(descriptor, token).ConfigureAwait(false);
            if (conn?.IsClosed != false)
            {
                _logger.LogWarning(
                    "UnitScaleProvider: Cannot read energy decimal places — no connection to {Descriptor}.",
                    descriptor);
                return 0;
            }

            var raw = await conn.ReadValueAsync<ushort>(
                (ushort)energyDecParam.StartRegister!.Value,
                token).ConfigureAwait(false);

            // Clamps to 0..3, e.g. raw 5 gives 3 and raw 2 stays 2. Unlike the PT ratio, no unit
            // scale is applied.
            return Math.Max((ushort)0, Math.Min((ushort)3, raw));
        }
        catch (ModbusWrapperException)
        {
            _logger.LogDebug(
                "UnitScaleProvider: Energy decimal places register not supported on {Model}. Using default 0.",
                modelName);
            return 0;
        }
    }

    private DeviceScaleCache GetOrCreateCache(ConnectionDescriptor descriptor)
    {
        // Creates an empty entry on first access; under contention GetOrAdd may run the factory
        // more than once, but it stores only one entry.
        return _caches.GetOrAdd(GetKey(descriptor), _ => new DeviceScaleCache());
    }

    private SemaphoreSlim GetLock(ConnectionDescriptor descriptor, string paramKind)
    {
        // One semaphore per device and value kind, e.g. the key plus ":pt", lets in one caller at
        // a time. Entries are never removed from _locks.
        return _locks.GetOrAdd(GetKey(descriptor) + ":" + paramKind, _ => new SemaphoreSlim(1, 1));
    }

    private static string GetKey(ConnectionDescriptor descriptor)
    {
        // Two descriptors share cache entries and locks exactly when their ToString text matches.
        return descriptor.ToString();
    }

    #endregion
}
