/*
 * Collects serial port names from an ordered list of sources into one case-insensitive set,
 * skipping blank names and logging any exception a source throws instead of passing it on. The
 * merged names are trimmed of whitespace and trailing nul characters, de-duplicated again, and
 * ordered by the number at the end of each name.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace RENVETRO.SerialTransport.PortEnumeration;

/// <summary>
/// Enumerates serial port names from multiple sources, merging and ordering the results.
/// </summary>
internal sealed partial class SerialPortEnumerator
{
    private readonly IReadOnlyList<ISerialPortSource> _sources;
    private readonly ILogger                          _logger;

    internal SerialPortEnumerator(IReadOnlyList<ISerialPortSource> sources,
                                  ILogger logger)
    {
        _sources = sources;
        _logger  = logger;
    }

    public IEnumerable<string> GetPortNames()
    {
        var ports = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var source in _sources)
        {
            try
            {
                // The whole enumeration sits inside the try, so a lazily evaluated source that
                // throws partway keeps the names it already yielded; a null result counts as
                // empty.
                foreach (var name in source.GetPortNames() ?? [])
                {
                    if (!string.IsNullOrWhiteSpace(name)) ports.Add(name);
                }
            }
            catch (Exception e)
            {
                _logger?.LogWarning(e, "Serial port enumeration source '{Source}' failed", source.Name);
            }
        }

        // Trimming runs after the set is built, so "COM3 " and "COM3" both enter the set and
        // Distinct collapses them here.
        return ports.Select(n => n.Trim()
                                  .TrimEnd('\0')) // Remove nul chars produced by some port-name sources.
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(ExtractPortNumber)
                    .ThenBy(n => n, StringComparer.OrdinalIgnoreCase);
    }

    private static int ExtractPortNumber(string portName)
    {
        var match = PortNumberRegex().Match(portName);

        // "COM10" gives 10, so it sorts after "COM9" instead of before it as in ordinal text
        // order. A name without trailing digits, or whose digits overflow int, gets int.MaxValue
        // and sorts last, with ties broken alphabetically.
        return !match.Success || !int.TryParse(match.Groups[1].Value, out var number)
            ? int.MaxValue
            : number;
    }

    [GeneratedRegex(@"(\d+)$")]
    private static partial Regex PortNumberRegex();
}
