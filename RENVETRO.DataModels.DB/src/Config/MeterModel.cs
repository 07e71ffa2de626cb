namespace RENVETRO.DataModels.Config;

/// <summary>
/// One meter model of the catalogue: its views, functions, forbidden registers and data logs.
/// </summary>
public class MeterModel
{
    public string Name { get; init; } = string.Empty;

    public IReadOnlyList<ViewFieldsCollection> Views { get; init; } = [];

    public IReadOnlyList<ModbusFunction> Functions { get; init; } = [];

    /// <summary>
    /// Registers the meter refuses to read; a read range must not span them.
    /// </summary>
    public IReadOnlySet<ushort> ForbiddenRegisters { get; init; } = new HashSet<ushort>();

    /// <summary>
    /// Data-log names by data-log number.
    /// </summary>
    public IReadOnlyDictionary<string, string> DataLogNames { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// Register indexes of the data-log file operations, by operation name.
    /// </summary>
    public IReadOnlyDictionary<string, string> LogOperationIndexes { get; init; } = new Dictionary<string, string>();

    public override string ToString() => Name;
}
