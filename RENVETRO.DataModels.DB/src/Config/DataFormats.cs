namespace RENVETRO.DataModels.Config;

/// <summary>
/// Serial character formats: data bits and parity.
/// </summary>
public enum DataFormats
{
    SevenP,
    EightN,
    EightP
}
