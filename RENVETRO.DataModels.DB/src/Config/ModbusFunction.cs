namespace RENVETRO.DataModels.Config;

/// <summary>
/// A meter function: a named list of choices that an enumerated parameter takes, found by its
/// designator (a parameter's DataMetaType names it).
/// </summary>
public class ModbusFunction
{
    public string Designator { get; init; } = string.Empty;

    public IReadOnlyList<ModbusFunctionOption> ModbusFunctionOptions { get; init; } = [];

    /// <summary>
    /// The choice stored under the given number, or null when there is none.
    /// </summary>
    public ModbusFunctionOption? this[int functionItemIndex] =>
        ModbusFunctionOptions.FirstOrDefault(o => o.FunctionItemIndex == functionItemIndex);

    public override string ToString() => Designator;
}
