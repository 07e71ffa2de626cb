/*
 * Checks that DisposableString exposes a SecureString's text, overwrites it on Dispose, tolerates
 * a second Dispose, and refuses Value afterwards.
 */
using System.Security;
using RENVETRO.Services.Interfaces.PasswordSession;

namespace RENVETRO.Tests.Contracts;

public class PasswordTests
{
    [Fact]
    public void SecureStringBecomesAStringThatIsZeroedOnDispose()
    {
        using var secure = new SecureString();
        foreach (var c in "l3vel-3")
            secure.AppendChar(c);

        var plain = new DisposableString(secure);
        string value = plain.Value;
        Assert.Equal("l3vel-3", value);

        plain.Dispose();
        plain.Dispose();

        // The string read before Dispose is overwritten in place, so a copy of Value taken earlier
        // also reads as zeros.
        Assert.Equal(new string('\0', 7), value);
        Assert.Throws<ObjectDisposedException>(() => plain.Value);
    }
}
