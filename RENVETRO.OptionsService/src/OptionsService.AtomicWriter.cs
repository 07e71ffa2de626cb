using Renvetro.Storage;

namespace RENVETRO.OptionsService;

/// <summary>
/// Writes <c>settings.json</c> through the shared atomic-write primitive of the <c>Renvetro.Storage</c> infrastructure, so a
/// crash mid-write never leaves a torn file.
/// </summary>
public sealed class AtomicFileWriter : IAtomicFileWriter
{
    private readonly IAtomicFileIo _io;

    /// <summary>Production ctor — the shared <c>Renvetro.Storage</c> crash-safe I/O primitive.</summary>
    public AtomicFileWriter() : this(new AtomicFileIo()) { }

    /// <summary>Test seam: a fake I/O primitive (no real disk). The single place the write primitive is constructed.</summary>
    internal AtomicFileWriter(IAtomicFileIo io) => _io = io;

    /// <summary>
    /// Atomically write <paramref name="utf8Bytes"/> to <paramref name="destinationPath"/> via the shared I/O primitive.
    /// </summary>
    public void Write(string destinationPath, byte[] utf8Bytes)
    {
        // Rejects a null, empty or whitespace path and a null payload up front, so a bad argument
        // never reaches the shared I/O primitive.
        ArgumentException.ThrowIfNullOrWhiteSpace(destinationPath);
        ArgumentNullException.ThrowIfNull(utf8Bytes);

        // The single call that touches disk; atomicity depends entirely on this primitive.
        _io.WriteBytes(destinationPath, utf8Bytes);
    }
}
