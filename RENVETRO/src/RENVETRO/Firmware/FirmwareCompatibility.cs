namespace RENVETRO.Firmware;

/// <summary>
/// Best-effort compatibility check between a firmware image and a connected
/// drive. The filename embeds the model token (e.g.
/// <c>EUR30008_05.31.64_BC130F3B.hex</c> → <c>EUR30008</c>); we surface
/// mismatch as a soft warning so the caller can confirm before committing.
/// </summary>
public static class FirmwareCompatibility
{
    /// <summary>
    /// Builds a compatibility verdict for <paramref name="file"/> against the
    /// connected drive's model name. Comparison is case-insensitive and
    /// trims the drive's value — the drive may report lowercase or with stray
    /// whitespace.
    /// </summary>
    /// <param name="file">Filename-derived firmware info.</param>
    /// <param name="connectedModelName">The drive's self-reported model name (e.g. <c>"EUR30008"</c>).</param>
    /// <returns>
    /// <see cref="CompatibilityReason.Ok"/> when present and matching,
    /// <see cref="CompatibilityReason.UnknownFile"/> when the filename didn't
    /// carry a model token, <see cref="CompatibilityReason.ModelMismatch"/>
    /// otherwise.
    /// </returns>
    public static CompatibilityResult Validate(FirmwareFileInfo file, string connectedModelName)
    {
        // Null file is a caller bug and throws; a file with no model token instead yields
        // UnknownFile.
        if (file is null)
        {
            throw new ArgumentNullException(nameof(file));
        }

        // An empty or whitespace drive model would never match anything, so it is rejected rather
        // than reported as a mismatch.
        if (string.IsNullOrWhiteSpace(connectedModelName))
        {
            throw new ArgumentException("Connected model name must not be empty.", nameof(connectedModelName));
        }

        // UnknownFile is checked before comparing, so a filename without a model is never reported
        // as ModelMismatch.
        if (file.Model is null)
        {
            return new CompatibilityResult(IsCompatible: false, Reason: CompatibilityReason.UnknownFile);
        }

        var trimmed = connectedModelName.Trim();
        // The file model is already uppercased by NormaliseModel; the ordinal ignore-case compare
        // still tolerates a lowercase drive reply such as "eur30008".
        var matches = string.Equals(file.Model, trimmed, StringComparison.OrdinalIgnoreCase);

        return matches
            ? new CompatibilityResult(IsCompatible: true, Reason: CompatibilityReason.Ok)
            : new CompatibilityResult(IsCompatible: false, Reason: CompatibilityReason.ModelMismatch);
    }

    /// <summary>
    /// Extracts <see cref="FirmwareFileInfo"/> from a full path without
    /// touching the file contents.
    /// </summary>
    /// <param name="fullPath">The file's full path; only the filename portion is consulted.</param>
    /// <returns>The parsed metadata; missing fields are <c>null</c>.</returns>
    public static FirmwareFileInfo DescribeFile(string fullPath)
    {
        if (string.IsNullOrWhiteSpace(fullPath))
        {
            throw new ArgumentException("Path must not be empty.", nameof(fullPath));
        }

        // GetFileName returns null only for a null input, which the guard above already excludes;
        // the fallback keeps the record non-null.
        var fileName = Path.GetFileName(fullPath) ?? string.Empty;

        // Match the names defined in FirmwareFileInfo: model_version_checksum.
        var stem = Path.GetFileNameWithoutExtension(fileName) ?? string.Empty;
        // "EUR30008_05.31.64_BC130F3B" splits into model, version, checksum; extra underscore
        // segments beyond the third are ignored.
        var parts = stem.Split('_');

        // A stem without any underscore is treated as not following the convention, so even a
        // valid-looking model alone is not taken.
        if (parts.Length < 2)
        {
            return new FirmwareFileInfo(FullPath: fullPath, FileName: fileName);
        }

        var model = NormaliseModel(parts[0]);
        // Always true after the length guard; each field fails independently to null, so one bad
        // segment does not discard the others.
        var version = parts.Length >= 2 ? NormaliseVersion(parts[1]) : null;
        var checksum = parts.Length >= 3 ? NormaliseChecksum(parts[2]) : null;

        return new FirmwareFileInfo(
            FullPath: fullPath,
            FileName: fileName,
            Model: model,
            Version: version,
            Checksum: checksum);
    }

    /// <summary>
    /// Drive models are letters and digits (uppercase canonical). Reject any
    /// other character; uppercase the surviving value for the
    /// case-insensitive comparison step downstream.
    /// </summary>
    private static string? NormaliseModel(string candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return null;
        }

        for (var i = 0; i < candidate.Length; i++)
        {
            // char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII, so
            // non-Latin model tokens pass this check.
            if (!char.IsLetterOrDigit(candidate[i]))
            {
                return null;
            }
        }

        return candidate.ToUpperInvariant();
    }

    /// <summary>
    /// Vendor version is dotted decimal (<c>05.31.64</c>), at least three
    /// components. Insist each component is numeric.
    /// </summary>
    private static string? NormaliseVersion(string candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return null;
        }

        var parts = candidate.Split('.');
        // Two-component versions such as "5.31" are rejected; more than three components are
        // accepted.
        if (parts.Length < 3)
        {
            return null;
        }

        foreach (var p in parts)
        {
            // Catches doubled or trailing dots, e.g. "05..64" or "05.31.".
            if (p.Length == 0)
            {
                return null;
            }

            foreach (var ch in p)
            {
                if (ch is < '0' or > '9')
                {
                    return null;
                }
            }
        }

        // Returned as written, so leading zeros ("05") are kept and versions compare as strings,
        // not numbers.
        return candidate;
    }

    /// <summary>
    /// Checksum is hex (<c>BC130F3B</c>, 1–8 chars). Normalise to upper-case
    /// to keep ToString stable across mixed-case source filenames; reject
    /// anything outside the hex range or with the wrong length.
    /// </summary>
    private static string? NormaliseChecksum(string candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return null;
        }

        // Whitespace-only input is already excluded, so only the over-8 bound can trigger here.
        if (candidate.Length is < 1 or > 8)
        {
            return null;
        }

        foreach (var ch in candidate)
        {
            var isHex =
                (ch >= '0' && ch <= '9')
                || (ch >= 'A' && ch <= 'F')
                || (ch >= 'a' && ch <= 'f');
            if (!isHex)
            {
                return null;
            }
        }

        return candidate.ToUpperInvariant();
    }
}
