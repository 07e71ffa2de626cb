using System.Diagnostics.CodeAnalysis;

namespace RENVETRO.Services.Interfaces.Clipboard;

/// <summary>
/// Clipboard with a typed internal store and the system clipboard as fallback.
/// </summary>
public interface IClipboardService
{
    /// <summary>Copies <paramref name="value"/> into both the internal store (type-preserved)
    /// and the system clipboard — text payloads as Unicode, non-text as JSON.</summary>
    void Copy(object value);

    /// <summary>Type-matched paste from the internal store. On miss, falls back to
    /// deserialising the system clipboard text as JSON into <typeparamref name="T"/>;
    /// whatever it produces becomes the new internal value. On miss again, returns
    /// <c>false</c> with <paramref name="value"/> = <c>default</c>.</summary>
    bool TryPaste<T>([MaybeNullWhen(false)] out T value);

    /// <summary>Synchronous probe of internal store + OS clipboard. Cheap; safe on the
    /// UI thread.</summary>
    bool CanPaste<T>();

    /// <summary>Clears BOTH the internal store and the system clipboard. Harmless when empty.</summary>
    void Clear();
}
