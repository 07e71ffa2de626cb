/*
 * Runs SerialModbusConnection, the sharing of one port by several connections, the serial scanner
 * and port-name enumeration against a live RTU slave. Each test gets its own temporary directory,
 * socat pty pair and slave task, built in the constructor and torn down in Dispose. The scanner's
 * injected properties and private endpoint generator are reached by reflection, so renaming those
 * members breaks these tests at run time. socat must be on the path.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Reflection;
using MeterStandIn;
using Microsoft.Extensions.Logging.Abstractions;
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using RENVETRO.ConfigService;
using RENVETRO.DataModels.Config;
using RENVETRO.ModbusService;
using RENVETRO.OptionsService;
using RENVETRO.SerialTransport;
using RENVETRO.SerialTransport.PortEnumeration;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.Modbus.Dto;

namespace RENVETRO.Tests.SerialUsb;

/// <summary>
/// Modbus RTU on a serial port: the meter stand-in's RTU slave on one end of a pseudo-terminal pair made
/// by socat, the serial connection on the other.
/// </summary>
public sealed class SerialModbusConnectionTests : IDisposable
{
    /// <summary>
    /// Holds the two pty links that socat creates; Dispose deletes it recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("renvetro-serial-").FullName;
    private readonly Process _socat;
    private readonly SerialPort _meterPort;
    private readonly CancellationTokenSource _stop = new();
    private readonly Task _meter;

    /// <summary>
    /// The connections under test open end "a"; the slave owns end "b".
    /// </summary>
    private string PortName => Path.Combine(_dir, "a");

    public SerialModbusConnectionTests()
    {
        var meterEnd = Path.Combine(_dir, "b");
        // raw with echo=0 passes bytes unchanged and echoes nothing back, which would otherwise
        // corrupt RTU frames on both ends.
        _socat = Process.Start(new ProcessStartInfo("socat",
            $"pty,raw,echo=0,link={PortName} pty,raw,echo=0,link={meterEnd}") { RedirectStandardError = true })!;
        // socat creates the links asynchronously, so this polls every 20 ms for up to 5 s. On
        // timeout the loop just ends and opening the port below fails.
        var wait = Stopwatch.StartNew();
        while (!(File.Exists(PortName) && File.Exists(meterEnd)) && wait.ElapsedMilliseconds < 5000) Thread.Sleep(20);

        // 19200 8N1 matches Connect's defaults. A connection at another baud rate can open the
        // port but cannot talk to the slave.
        _meterPort = new SerialPort(meterEnd, 19200, Parity.None, 8, StopBits.One);
        _meterPort.Open();
        // The slave answers only these registers: the model string and padding at 1000–1007, and a
        // 32-bit value at 1008. Any other address is refused.
        var slave = new ModbusRtuSlave(Meter.Parse("""
            1000 = "PM130P" 0 0 0 0 0
            1008 = u32:12345678
            """));
        // Serves on a pool thread until _stop is cancelled.
        _meter = Task.Run(() => slave.Serve(_meterPort.BaseStream, _stop.Token));
    }

    public void Dispose()
    {
        // Cancelling first lets the slave leave its loop, up to 2 s, before its port closes;
        // killing socat then removes the pty links so the directory can be deleted.
        _stop.Cancel();
        _meter.Wait(2000);
        _meterPort.Dispose();
        _socat.Kill();
        _socat.WaitForExit(2000);
        _socat.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Connection id 1 at 19200 unless a test overrides them. The result is asserted non-null for
    /// these arguments.
    /// </summary>
    private IModbusConnection Connect(byte deviceId = 1, BaudRates baudRate = BaudRates.B19200) =>
        SerialModbusConnection.CreateSerialModbusConnection(PortName, baudRate, 8, RJCP.IO.Ports.Parity.None, deviceId,
            false, 1, NModbusLoggingLevel.None)!;

    [Fact]
    public async Task ReadsTheMeterOverRtu()
    {
        using var connection = Connect();

        Assert.False(connection.IsClosed);
        // Both ends are inclusive: 1000–1007 are eight words, namely the model's three words and
        // five zero words that do not show in the string.
        Assert.Equal("PM130P", await connection.ReadValueAsync(1000, 1007));
        Assert.Equal(12345678u, await connection.ReadValueAsync<uint>((ushort)1008));
        // The slave refuses 2000, and the resulting exception names the register in its message.
        var refused = await Assert.ThrowsAsync<ModbusWrapperException>(() => connection.ReadValueAsync<ushort>((ushort)2000));
        Assert.Contains("2000", refused.Message);
    }

    [Fact]
    public async Task ConnectionsOnOnePortShareItUntilTheLastIsDisposed()
    {
        // Two connections for device ids 2 and 1 on the same port share one open port.
        var other = Connect(deviceId: 2);
        var connection = Connect();
        var descriptor = new ConnectionDescriptor
        {
            DeviceId = 2,
            Transport = new SerialTransportConfig { PortName = PortName, BaudRate = BaudRates.B19200 }
        };

        // Equality with a descriptor compares the device id and the serial transport, so only the
        // id-2 connection matches.
        Assert.True(other.Equals(descriptor));
        Assert.False(connection.Equals(descriptor));
        Assert.False(connection.Equals(other));
        // While the port is in use, it cannot be opened with other settings.
        Assert.Throws<InvalidOperationException>(() => Connect(baudRate: BaudRates.B9600));

        // Disposing one connection leaves the shared port open for the other, which still reads.
        other.Dispose();
        Assert.True(other.IsClosed);
        Assert.Equal(12345678u, await connection.ReadValueAsync<uint>((ushort)1008));

        connection.Dispose();
        Assert.True(connection.IsClosed);
        // Once the last connection is gone the port is released, so it can be opened at 9600; only
        // opening is checked, since the slave runs at 19200.
        using var reopened = Connect(baudRate: BaudRates.B9600);
        Assert.False(reopened.IsClosed);

        // A port that faulted reports its connections closed, so the pool replaces them.
        SerialPortManager.Instance.HandlePortFault(PortName);
        Assert.False(((SerialModbusConnection)reopened).IsHealthy);
        // A missing port fails as the scan's port-fault handling expects.
        var missing = Record.Exception(() => SerialModbusConnection.CreateSerialModbusConnection(Path.Combine(_dir, "none"),
            BaudRates.B19200, 8, RJCP.IO.Ports.Parity.None, 1, false, 1, NModbusLoggingLevel.None));
        // Either exception type is accepted, and the exception text is shown if the check fails.
        Assert.True(missing is IOException or UnauthorizedAccessException, missing?.ToString());
    }

    /// <summary>
    /// A scan of the port through the Modbus services, its provider properties set as the desktop program's start
    /// injects them.
    /// </summary>
    [Fact]
    public async Task ScanFindsTheMeterOnThePort()
    {
        var catalogue = new ConfigProvider();
        using var pool = new ModbusConnectionPool(NullLogger.Instance);
        var scanner = new SerialScannerProvider();
        // Sets the scanner's non-public properties by name on NewScannerProvider. A renamed
        // property makes GetProperty return null and the "!" turns that into an exception here.
        foreach (var (name, value) in new (string, object)[]
                 {
                     ("ConfigProvider", catalogue), ("Logger", NullLogger.Instance),
                     ("ModbusProvider", new ParameterProvider(catalogue, NullLogger.Instance, pool,
                         new UnitScaleProvider(catalogue, pool, new OptionsProvider(), NullLogger.Instance)))
                 })
        {
            typeof(NewScannerProvider).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(scanner, value);
        }

        var reports = new List<DeviceScanInfo>();
        // Collects every progress report in order, so the last one holds the found device.
        scanner.ProgressReported += (_, info) => reports.Add(info);
        await scanner.DiscoverDevicesAsync(new SerialScanConfig
        {
            PortName = PortName, BaudRate = BaudRates.B19200, DataFormat = DataFormats.EightN, DeviceIdRange = "1-1"
        });

        // Reports carry TotalEndpoints 0, then 1, then 1 for the one-id range "1-1". The serial
        // number is the u32 at 1008 rendered as text.
        Assert.Equal([0, 1, 1], reports.Select(r => r.TotalEndpoints));
        var found = reports[^1];
        Assert.Equal("12345678", found.SerialNumber);
        Assert.Equal(("PM130P", PortName, (byte?)1), (found.CommunicationParameters.ModelName,
            found.CommunicationParameters.PortName, found.CommunicationParameters.DeviceConnectionId));
    }

    /// <summary>The scan's endpoints for a device id range up to 255, as DiscoverDevicesAsync passes the range.</summary>
    [Fact]
    public void ScanOfARangeEndingAt255Ends()
    {
        // Invokes the private GenerateEndpoints with a range of 254–255.
        var endpoints = (IEnumerable<object>)typeof(SerialScannerProvider)
            .GetMethod("GenerateEndpoints", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(new SerialScannerProvider(), [new Utils.CommunicationParameters
            {
                PortName = PortName, BaudRate = BaudRates.B19200, DataFormat = DataFormats.EightN, Subnet = "254-255"
            }])!;

        // Take(3) keeps the check finite: a sequence that ran past 255 yields a third item and
        // fails the count instead of hanging the test.
        Assert.Equal(2, endpoints.Take(3).Count());
    }

    /// <summary>Port names from several sources, one of which fails, as GetExistingSerialPorts merges them.</summary>
    [Fact]
    public void PortNamesAreMergedTrimmedAndSortedByNumber()
    {
        // One source yields a NUL-terminated and a space-padded name, one throws, and one repeats
        // COM2.
        var names = new SerialPortEnumeratorBuilder()
            .AddSource(new Source(["COM10", "COM2\0", " COM1"]))
            .AddSource(new Source(null))
            .AddSource(new Source(["COM2", "ttyX"]))
            .Build()
            .GetPortNames();

        // The failing source is skipped, names are trimmed and deduplicated, numbers sort
        // numerically (COM2 before COM10), and ttyX comes last.
        Assert.Equal(["COM1", "COM2", "COM10", "ttyX"], names);
    }

    /// <summary>
    /// A null list makes the source throw IOException, standing for a source that fails.
    /// </summary>
    private sealed class Source(string[]? names) : ISerialPortSource
    {
        public string Name => "test";

        public IEnumerable<string> GetPortNames() => names ?? throw new IOException("source failed");
    }
}
