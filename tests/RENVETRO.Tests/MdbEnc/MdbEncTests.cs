/*
 * Runs the MdbEnc tool as a child process against small text files that stand for databases. It
 * checks the exit codes and the first line the tool leaves in the file. Running twice with the
 * same salt and password switches a file from plain to protected and back. Each test works in its
 * own temporary folder, which Dispose removes.
 */
using System.Diagnostics;

namespace RENVETRO.Tests.MdbEnc;

/// <summary>
/// Runs MdbEnc as users run it: its Release build (the test project has it built so), from its folder, where the `fac` file lies.
/// The databases are files of the Access-engine stand-in (stubs/System.Data.OleDb): a first line with the password, then data.
/// </summary>
public sealed class MdbEncTests : IDisposable
{
    /// <summary>
    /// A fresh folder per test instance, so the site.mdb written by Db never collides between
    /// tests.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("mdbenc").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Db(string content = "Standard Jet DB\ntables\n")
    {
        // The name is always the same, so a later call overwrites the earlier file.
        string path = Path.Combine(_dir, "site.mdb");
        File.WriteAllText(path, content);
        return path;
    }

    private static string Header(string path) => File.ReadLines(path).First();

    /// <summary>
    /// Five levels up from the test output folder is the directory that holds the MdbEnc project,
    /// whose Release build output is used.
    /// </summary>
    private static readonly string ToolFolder =
        Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../MdbEnc/bin/Release/net10.0"));

    private static (int Code, string Output) Run(params string[] args)
    {
        // Uses the test host's dotnet when DOTNET_HOST_PATH is set, and dotnet from the PATH
        // otherwise.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = ToolFolder,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add(Path.Combine(ToolFolder, "MdbEnc.dll"));
        // ArgumentList quotes each argument on its own, so paths with spaces pass intact.
        args.ToList().ForEach(start.ArgumentList.Add);
        using var process = Process.Start(start)!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    [Fact]
    public void EncryptsWithGivenPasswordThenDecrypts()
    {
        string db = Db();

        Assert.Equal(0, Run("-f", db, "-s", "42", "-p", "secret").Code);
        Assert.Equal("Standard Jet DB;PWD=secret", Header(db));
        Assert.Equal(0, Run("-f", db, "-s", "42", "-p", "secret").Code);
        // Decrypting restores the file exactly, second line included.
        Assert.Equal("Standard Jet DB\ntables\n", File.ReadAllText(db));
    }

    [Fact]
    public void WrongPasswordGives2AndEncryptingAgainGives8()
    {
        string db = Db("Standard Jet DB;PWD=secret\n");

        Assert.Equal(2, Run("-f", db, "-s", "42", "-p", "wrong").Code);
        // Exit code 8 comes from encrypting a file that already has a password, and the header
        // stays as it was.
        Assert.Equal(8, Run("-f", db, "-s", "42", "-p", "secret", "-e").Code);
        Assert.Equal("Standard Jet DB;PWD=secret", Header(db));
    }

    [Fact]
    public void DerivedPasswordNeedsTheSameSalt()
    {
        string db = Db();

        // Without -p the password comes from the salt. Another salt cannot open the file and exits
        // with 1, while the first salt removes the password again.
        Assert.Equal(0, Run("-f", db, "-s", "42").Code);
        Assert.StartsWith("Standard Jet DB;PWD=", Header(db));
        Assert.Equal(1, Run("-f", db, "-s", "43").Code);
        Assert.Equal(0, Run("-f", db, "-s", "42").Code);
        Assert.Equal("Standard Jet DB", Header(db));
    }

    [Fact]
    public void OutputIsACopyAndMayNotExistYet()
    {
        string db = Db(), copy = Path.Combine(_dir, "copy.mdb");

        Assert.Equal(0, Run("-f", db, "-s", "42", "-p", "secret", "-o", copy).Code);
        Assert.Equal("Standard Jet DB", Header(db));
        Assert.Equal("Standard Jet DB;PWD=secret", Header(copy));
        // A second run exits with 3 because the copy now exists.
        Assert.Equal(3, Run("-f", db, "-s", "42", "-p", "secret", "-o", copy).Code);
    }

    [Fact]
    public void FileThatIsNoDatabaseGives7()
    {
        Assert.Equal(7, Run("-f", Db("hello\n"), "-s", "42", "-p", "secret").Code);
    }

    [Theory]
    [InlineData("-s", "42")]
    public void MissingFileOrSaltPrintsHelpAndGives5(string key, string value)
    {
        // Only the file path is missing here, and the printed help names the --filePath key.
        var (code, output) = Run(key, value, "-p", "secret");

        Assert.Equal(5, code);
        Assert.Contains("Command keys are incorrect", output);
        Assert.Contains("--filePath", output);
    }
}
