/*
 * Runs the CliProbe assembly as a separate dotnet process with a given command line and checks its
 * exit code and printed text. A valid line prints one line of pipe-separated fields. A refused
 * line exits with 3 and prints its reason.
 */
using System.Diagnostics;

namespace RENVETRO.Tests.Foundation;

public class CommandLineTests
{
    /// <summary>
    /// Options every line must carry; each test appends its protocol options after the trailing
    /// space.
    /// </summary>
    private const string Common = "--online 1 --view SETUP --id 1 --path site.mdb --vrated 400 --maxloadcurr 100 --ctPrimary 200 ";

    private static (int Code, string Output) Run(string args)
    {
        var start = new ProcessStartInfo("dotnet", $"\"{typeof(CliProbe).Assembly.Location}\" {args}")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using var process = Process.Start(start)!;
        // Standard output is read to the end before waiting, so a full pipe cannot stall the child
        // while the test waits for it to exit.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    [Fact]
    public void TcpLineGivesItsOptions()
    {
        var (code, output) = Run(Common + "--protocol TCP --ip 127.0.0.1 --port 502");

        Assert.Equal(0, code);
        // Fields in order: protocol, IP, port, serial port, baud rate, data format, id and view. A
        // TCP line leaves the serial fields empty and shows the baud rate as 0.
        Assert.Equal("TCP|127.0.0.1|502||0||1|SETUP", output);
    }

    [Fact]
    public void SerialLineTakesBaudRateAndFormat()
    {
        var (code, output) = Run(Common + "--protocol SerialPort --com /dev/ttyS1 --baudrate B19200 --dataformat EightN");

        Assert.Equal(0, code);
        Assert.Equal("SerialPort|||/dev/ttyS1|B19200|EightN|1|SETUP", output);
    }

    [Theory]
    [InlineData("--protocol SerialPort", "For SERIAL protocol, serial port name must be specified.")]
    [InlineData("--protocol TCP --ip 127.0.0.1", "For TCP protocol, both IP and Port must be specified.")]
    [InlineData("--protocol Udp", "Protocol must be either TCP or SerialPort.")]
    [InlineData("--protocol TCP --ip 127.0.0.1 --port 502 --speed 1", "Error: Unknown option 'speed' specified.")]
    public void BadLinesAreRefusedWithTheirReason(string args, string message)
    {
        var (code, output) = Run(Common + args);

        Assert.Equal(3, code);
        Assert.Equal(message, output);
    }

    [Fact]
    public void MissingRequiredOptionIsNamed()
    {
        var (code, output) = Run("--online 1 --protocol TCP --ip 127.0.0.1 --port 502");

        Assert.Equal(3, code);
        Assert.StartsWith("Error: The required option '", output);
    }
}
