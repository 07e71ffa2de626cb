using System.Security;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.PasswordSession;
using RENVETRO.Services.Interfaces.RealTime;

namespace RENVETRO.Tests.Contracts;

public class PasswordAndRecordingTests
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

        Assert.Equal(new string('\0', 7), value);
        Assert.Throws<ObjectDisposedException>(() => plain.Value);
    }

    [Fact]
    public void AutoStopFactoriesSetTheModeAndItsLimit()
    {
        Assert.Equal(new RecordingAutoStop { Mode = AutoStopReason.Duration, Duration = TimeSpan.FromMinutes(5) }, RecordingAutoStop.AfterDuration(TimeSpan.FromMinutes(5)));
        Assert.Equal(new RecordingAutoStop { Mode = AutoStopReason.RecordLimit, RecordLimit = 100 }, RecordingAutoStop.AfterRecords(100));
        Assert.Equal(new RecordingAutoStop { Mode = AutoStopReason.Manual }, RecordingAutoStop.Manual);
    }
}
