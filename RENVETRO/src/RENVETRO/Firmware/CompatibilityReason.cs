namespace RENVETRO.Firmware;

/// <summary>
/// Why a firmware-vs-device compatibility check produced the verdict it did.
/// </summary>
public enum CompatibilityReason
{
    /// <summary>The firmware model matches the connected drive's reported model.</summary>
    Ok = 0,

    /// <summary>The firmware filename announces a different model than the connected drive.</summary>
    ModelMismatch = 1,

    /// <summary>The filename did not carry a recognisable model token; we can't tell either way.</summary>
    UnknownFile = 2,
}
