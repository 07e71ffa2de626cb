namespace RENVETRO.DataModels.Config;

/// <summary>
/// Access of a parameter's registers.
/// </summary>
public enum ReadWrite
{
    ReadWrite,
    ReadOnly,
    WriteOnly
}
