using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.Modbus;

/// <summary>
/// Scales of parameter units (codes such as "U1", powers of ten such as "0.1", compound units such as
/// "0.1kWh"), with the device values they depend on (PT ratio, energy decimal places) cached per device.
/// </summary>
public interface IUnitScaleProvider
{
    /// <summary>
    /// The device's PT ratio, read from it when not cached; 1.0 when it cannot be read.
    /// </summary>
    Task<double> GetPtRatioAsync(ConnectionDescriptor descriptor, string modelName, CancellationToken token = default);

    /// <summary>
    /// The device's number of energy decimal places (0..3), read from it when not cached; 0 when it cannot be read.
    /// </summary>
    Task<int> GetEnergyDecimalPlacesAsync(ConnectionDescriptor descriptor, string modelName, CancellationToken token = default);

    /// <summary>
    /// The multiplier from the raw register value to the shown value of the parameter's unit, with the
    /// device's values; resolved is false for a unit without a scale.
    /// </summary>
    Task<(bool resolved, double scale)> ResolveScaleAsync(ConnectionDescriptor descriptor, string modelName, Parameter parameter, CancellationToken token = default);

    /// <inheritdoc cref="ResolveScaleAsync(ConnectionDescriptor, string, Parameter, CancellationToken)"/>
    Task<(bool resolved, double scale)> ResolveScaleAsync(ConnectionDescriptor descriptor, string modelName, string unit, CancellationToken token = default);

    /// <summary>
    /// The scale without reading the device: PT ratio 1, no energy decimals.
    /// </summary>
    (bool resolved, double scale) ResolveScaleLocal(Parameter parameter);

    /// <inheritdoc cref="ResolveScaleLocal(Parameter)"/>
    (bool resolved, double scale) ResolveScaleLocal(string unit);

    /// <summary>
    /// The unit to show beside a value of this unit ("V", "kWh", ...).
    /// </summary>
    string GetDisplayUnit(string unit);

    /// <summary>
    /// Drops the cached device values of one device.
    /// </summary>
    void Invalidate(ConnectionDescriptor descriptor);

    /// <summary>
    /// Drops the cached device values of every device.
    /// </summary>
    void InvalidateAll();
}
