namespace RENVETRO.Firmware;

/// <summary>
/// Outcome of a firmware-vs-device compatibility check.
/// </summary>
/// <param name="IsCompatible">True only when the firmware model matches the connected drive.</param>
/// <param name="Reason">Why the verdict was reached; see <see cref="CompatibilityReason"/>.</param>
public sealed record CompatibilityResult(bool IsCompatible, CompatibilityReason Reason);
