using ModbusWrapper.Abstractions;
using RENVETRO.Firmware;
using RENVETRO.Services.Interfaces.Modbus.Streaming;
using System.Security;

namespace RENVETRO.Services.Interfaces.Commands;

/// <summary>
/// Carrier between <c>RENVETRO.Services.DeviceCommandService</c> and the two handler steps
/// for <see cref="UploadFirmwareCommand"/>. The first half stamps the streaming outcome and
/// short reason onto itself so the VM-side post-step can post the right alert without having
/// to parse the command's dialog-driven result.
/// </summary>
public sealed class UploadFirmwareContext : IDisposable
{
    /// <summary>
    /// True by default, so Dispose clears the password; set false when the caller still owns a
    /// pre-authorized SecureString.
    /// </summary>
    public bool OwnsPassword { get; init; } = true;

    private bool _disposed;

    public required ConnectionDescriptor Descriptor { get; init; }

    public required FirmwareFileInfo File { get; init; }

    public required string ModelName { get; init; }

    public required SecureString AuthorizationPassword { get; init; }

    public string? ErrorMessage { get; set; }

    // Stamped by the handler in its first half; read by UploadFirmwareCommandHandler to
    // route to the matching alert.
    public string? Reason { get; set; }

    /// <summary>
    /// Lazily produced firmware records to stream; null until the first handler half fills it.
    /// </summary>
    public IAsyncEnumerable<ReadOnlyMemory<byte>>? Records { get; set; }

    /// <summary>
    /// Number of records in Records, used to compute progress.
    /// </summary>
    public int TotalRecordCount { get; set; }

    public StreamingResult? StreamingResult { get; set; }

    /// <summary>
    /// Idempotent: a second Dispose returns early and never disposes the password twice.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;

        if (OwnsPassword)
            AuthorizationPassword.Dispose();
    }
}
