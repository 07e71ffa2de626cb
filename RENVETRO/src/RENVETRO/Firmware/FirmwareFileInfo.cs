namespace RENVETRO.Firmware;

/// <summary>
/// Metadata derived from a firmware image filename. The vendor ships
/// files such as <c>EUR30008_05.31.64_BC130F3B.hex</c> — the model token,
/// dotted version, and a hex checksum tail. We surface the parsed components
/// so the compatibility check can compare against the connected drive.
/// </summary>
/// <param name="FullPath">Absolute file path of the image.</param>
/// <param name="FileName">Just the filename component (e.g. <c>EUR30008_05.31.64_BC130F3B.hex</c>).</param>
/// <param name="Model">Vendor model token, e.g. <c>EUR30008</c> — <c>null</c> when the filename doesn't follow the convention.</param>
/// <param name="Version">Vendor version, e.g. <c>05.31.64</c> — <c>null</c> if not present.</param>
/// <param name="Checksum">Hex checksum, e.g. <c>BC130F3B</c> — <c>null</c> if not present.</param>
public sealed record FirmwareFileInfo(
    string FullPath,
    string FileName,
    string? Model = null,
    string? Version = null,
    string? Checksum = null);
