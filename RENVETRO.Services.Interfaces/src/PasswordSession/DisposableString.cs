using System.Runtime.InteropServices;
using System.Security;

namespace RENVETRO.Services.Interfaces.PasswordSession;

/// <summary>
/// I represent a string marshaled from a SecureString with guaranteed
/// zeroing when disposed.
///
/// I use with the "using" statement to ensure cleanup even if an exception
/// is thrown. The unmanaged BSTR buffer is zeroed as soon as the value has
/// been copied, and the managed copy is overwritten when I am disposed.
/// </summary>
public sealed class DisposableString : IDisposable
{
    /// <summary>
    /// Readonly so the reference never changes; Dispose overwrites this same string's characters in
    /// place.
    /// </summary>
    private readonly string _value;
    private bool _disposed;

    /// <summary>
    /// Marshals the SecureString into a managed .NET string.
    ///
    /// The caller must ensure the SecureString is not disposed before
    /// calling this constructor.
    /// </summary>
    /// <param name="secureString">The SecureString to convert.</param>
    /// <exception cref="ArgumentNullException">Thrown if secureString is null.</exception>
    public DisposableString(SecureString secureString)
    {
        if (secureString == null)
        {
            throw new ArgumentNullException(nameof(secureString));
        }

        // SecureStringToGlobalAllocUnicode copies the protected memory to a
        // plain unmanaged BSTR
        IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);

        try
        {
            // A null result becomes an empty string, so Dispose can read Length without a null
            // check.
            _value = Marshal.PtrToStringUni(ptr) ?? string.Empty;
        }
        finally
        {
            // Zero the unmanaged BSTR memory immediately after copying
            // the string into managed memory — minimizes the window
            // where plaintext exists in unprotected unmanaged memory
            Marshal.ZeroFreeGlobalAllocUnicode(ptr);
        }
    }
    /// <summary>The plain value; throws once disposed.</summary>
    public string Value => _disposed
        ? throw new ObjectDisposedException(nameof(DisposableString))
        : _value;

    /// <summary>Ensure we can no longer use if after now.</summary>
    public void Dispose()
    {
        // Repeated Dispose calls return early and zero nothing twice.
        if (_disposed)
        {
            return;
        }

        // Set before zeroing, so Value throws from now on even when the string is empty.
        _disposed = true;

        // An empty string has no characters to clear.
        if (_value.Length == 0)
        {
            return;
        }

        // Zero every character of the .NET string in place through a pinned pointer.
        unsafe
        {
            // Pinning stops the garbage collector moving the string while its characters are
            // overwritten.
            fixed (char* ptr = _value)
            {
                for (int i = 0; i < _value.Length; i++)
                {
                    ptr[i] = '\0';
                }
            }
        }
    }
}
