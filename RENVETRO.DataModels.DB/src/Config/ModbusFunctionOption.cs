namespace RENVETRO.DataModels.Config;

/// <summary>
/// One choice of a meter function: the number the meter stores and the text shown for it.
/// </summary>
public class ModbusFunctionOption
{
    /// <summary>
    /// The number the meter stores for this choice.
    /// </summary>
    public long FunctionItemIndex { get; init; }

    public string Value { get; init; } = string.Empty;

    public override string ToString() => $"{FunctionItemIndex} | {Value}";
}
