using Microsoft.Extensions.Logging;

namespace RENVETRO.SerialTransport.PortEnumeration;

/// <summary>
/// Builds a <see cref="SerialPortEnumerator"/> from registered source implementations.
/// </summary>
internal sealed class SerialPortEnumeratorBuilder
{
    private readonly List<ISerialPortSource> _sources = [];

    private ILogger _logger;

    /// <summary>
    /// Optional; without it, source failures are swallowed silently.
    /// </summary>
    public SerialPortEnumeratorBuilder WithLogger(ILogger logger)
    {
        _logger = logger;
        return this;
    }

    public SerialPortEnumeratorBuilder AddSource(ISerialPortSource source)
    {
        // Null sources are rejected here so enumeration never meets one.
        ArgumentNullException.ThrowIfNull(source);
        _sources.Add(source);
        return this;
    }

    public SerialPortEnumeratorBuilder AddDefaultSources()
    {
        // Keep the source order deterministic; the registry source is only
        // available on Windows.
        _sources.Add(new SerialPortNamesSource());
        // Both cross-platform sources run first; their overlapping results merge in the
        // enumerator.
        _sources.Add(new SerialPortStreamSource());

        if (OperatingSystem.IsWindows())
        {
            _sources.Add(new WindowsRegistrySerialPortSource());
        }

        return this;
    }

    /// <summary>
    /// The list is copied so later builder calls do not change a built enumerator.
    /// </summary>
    public SerialPortEnumerator Build() => new(_sources.ToArray(), _logger);

}
