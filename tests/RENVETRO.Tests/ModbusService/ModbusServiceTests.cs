using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security;
using MeterStandIn;
using Microsoft.Extensions.Logging.Abstractions;
using ModbusWrapper.Abstractions;
using RENVETRO.ConfigService;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.ModbusService;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.OptionsService;

namespace RENVETRO.Tests.ModbusService;

/// <summary>
/// The Modbus services as the program joins them (one pool, the Modbus TCP transport, the shipped catalogue) against
/// the meter stand-in serving PM130P.registers on a free loopback port.
/// </summary>
public sealed class ModbusServiceTests : IDisposable
{
    private static readonly ConfigProvider Catalogue = new();

    private readonly Meter _meter;
    private readonly ModbusTcpServer _server;
    private readonly ModbusConnectionPool _pool = new(NullLogger.Instance);
    private readonly ParameterProvider _provider;
    private readonly ConnectionDescriptor _descriptor;

    /// <summary>
    /// The added lines fill 4000..4005, where the i32 and u32 values take two registers each, plus
    /// 4990 alone and 5000..5123 with 124 zeros.
    /// </summary>
    public ModbusServiceTests()
    {
        // Beside the PM130P file: measurements the catalogue lacks (U1 V, U2 A, U3 kW, U5 kWh) and registers for chunked writes.
        _meter = Meter.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PM130P.registers"))
                             + "\n4000 = 2301 1234 i32:-1500 u32:123456\n4990 = 0\n5000 = " + string.Join(' ', Enumerable.Repeat(0, 124)));
        _server = new ModbusTcpServer(_meter);
        // Port 0 picks a free port, which is read back for every descriptor.
        _server.Start(IPAddress.Loopback, 0);
        _descriptor = Descriptor(_server.Port);
        _provider = new ParameterProvider(Catalogue, NullLogger.Instance, _pool,
            new UnitScaleProvider(Catalogue, _pool, new OptionsProvider(), NullLogger.Instance));
    }

    public void Dispose()
    {
        _pool.Dispose();
        _server.Dispose();
    }

    /// <summary>
    /// DeviceId defaults to 1; a second id on the same port gives the pool a distinct key.
    /// </summary>
    private static ConnectionDescriptor Descriptor(int port, byte deviceId = 1) => new()
    {
        DeviceId = deviceId, TimeoutMs = 2000, ModelName = "PM130P",
        Transport = new TcpTransportConfig { Address = "127.0.0.1", Port = port }
    };

    /// <summary>
    /// Start and end are inclusive register addresses, so a 32-bit value spans two of them. The
    /// unit names a code such as U1 that the scale provider resolves.
    /// </summary>
    private static Parameter Measurement(string name, string type, long start, long end, string? unit = null) =>
        new(name, type, "Test", Type.GetType(type), "numeric", null!, ReadWrite.ReadWrite, true, unit!, null, start, end,
            double.NegativeInfinity, double.NegativeInfinity);

    private static ConfigValue Value(Parameter parameter, string value) => new() { Parameter = parameter, Value = value };

    /// <summary>
    /// Wraps a PM130P catalogue parameter found by its exact name, so writes use its real register
    /// and scaling.
    /// </summary>
    private static ConfigValue Setting(string name, string value) => Value(Catalogue.GetParameterByName("PM130P", name), value);

    private static SecureString Password(string text)
    {
        var password = new SecureString();
        foreach (var c in text) password.AppendChar(c);
        return password;
    }

    /// <summary>The registers the stand-in holds, asked as a Modbus read.</summary>
    private ushort[] Held(int start, int count)
    {
        // Function 3 frame with the count in a single byte; the reply's words start at byte 2,
        // high byte first.
        var reply = _meter.Process([3, (byte)(start >> 8), (byte)start, 0, (byte)count]);
        return Enumerable.Range(0, count).Select(i => (ushort)(reply[2 + 2 * i] << 8 | reply[3 + 2 * i])).ToArray();
    }

    [Fact]
    public async Task ReadsParametersScaledByTheirUnitsAndFlagsAnOutOfRangeValue()
    {
        // The expected values below use a point, so formatting must not follow the current
        // culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma-decimal culture
        _meter.SetWords(2000, 1205); // PT ratio 120.5: U1 and U3 are read as they are
        _meter.SetWords(2001, 5); // energy decimal places beyond their range 0..3 (U5 then uses 3)
        var flagged = new List<(string, object)>();
        // The event fires once for each out-of-range value and carries the raw value read.
        _provider.FetchedValueIsOutOfRange += (value, raw) => flagged.Add((value.ParameterName, raw));
        var query = Catalogue.GetViewParameters("PM130P", "Basic").Concat(Catalogue.GetViewParameters("PM130P", "GeneralSetup")).Concat([
            Measurement("Voltage V1", "System.UInt16", 4000, 4000, "U1"), Measurement("Current I1", "System.UInt16", 4001, 4001, "U2"),
            Measurement("Total kW", "System.Int32", 4002, 4003, "U3"), Measurement("kWh import", "System.UInt32", 4004, 4005, "U5")]).ToList();

        // Values come back in the order of the query, which the next assertion checks name by
        // name.
        var values = await _provider.GetValues(_descriptor, query);

        Assert.Equal(query.Select(p => p.ParameterName), values.Select(v => v.ParameterName));
        var read = values.ToDictionary(v => v.ParameterName, v => (v.Value, v.DecimalPlaces, v.IsOutOfRange));
        Assert.Equal(("PM130P", 0, false), read["Device model name"]);
        Assert.Equal(("12345678", 0, false), read["Device serial number"]);
        Assert.Equal(("120.5", 1, false), read["PT ratio (primary to secondary ratio)"]);
        // The raw 5 is outside 0..3, so the value is shown as 3 and flagged, while
        // RawOutOfRangeValue keeps the 5.
        Assert.Equal(("3", 0, true), read["Number of energy decimal places"]);
        Assert.Equal(("2301", 0, false), read["Voltage V1"]);
        // U2 scales 1234 to two decimal places, 12.34, and U5 scales 123456 to the three places in
        // use, 123.456.
        Assert.Equal(("12.34", 2, false), read["Current I1"]);
        Assert.Equal(("-1500", 0, false), read["Total kW"]);
        Assert.Equal(("123.456", 3, false), read["kWh import"]);
        Assert.Equal((ushort)5, values.Single(v => v.IsOutOfRange).RawOutOfRangeValue);
        Assert.Equal([("Number of energy decimal places", (object)(ushort)5)], flagged);
    }

    [Fact]
    public async Task WritesParametersWithTheMeterPassword()
    {
        ConfigValue[] data = [Setting("PT ratio (primary to secondary ratio)", "120.5"), Setting("Number of energy decimal places", "1")];

        // (0, 0) is the success result, whereas the refusal of a wrong password is a
        // SecurityException rather than a result.
        await Assert.ThrowsAsync<SecurityException>(() => _provider.SetValues(_descriptor, data, Password("1111")));
        Assert.Equal(((ushort)0, 0), await _provider.SetValues(_descriptor, data, Password("1234")));

        // 120.5 is stored as 1205 with one decimal place, and the value passed in keeps its text
        // form.
        Assert.Equal([1205, 1], Held(2000, 2));
        Assert.Equal("120.5", data[0].Value);
        Assert.Equal(((ushort)4500, 2), await _provider.SetValues(_descriptor, [Value(Measurement("Unserved", "System.UInt16", 4500, 4500), "1")], Password("1234")));
    }

    [Fact]
    public async Task ReadsAndWritesTheTransformerCorrections()
    {
        var query = Catalogue.GetViewParameters("PM130P", "TransformerCorrections").ToList();

        var read = (await _provider.GetValues(_descriptor, query)).ToDictionary(v => v.ParameterName, v => v.Value);
        // The ratio factor reads with four decimals and the phase angle with two.
        Assert.Equal(("1.0012", "-0.03"), (read["Volts 1 Ratio Correction Factor"], read["Volts 1 Phase Angle Error"]));

        Assert.Equal(((ushort)0, 0), await _provider.SetValues(_descriptor,
            [Setting("Amps 3 Ratio Correction Factor", "0.9987"), Setting("Amps 3 Phase Angle Error", "-0.5")], Password("1234")));
        // 0.9987 scales to 9987, and -0.5 scales to -50, stored in a 16-bit register as 65536 - 50
        // = 65486.
        Assert.Equal([9987, 65486], Held(2310, 2));
    }

    [Fact]
    public async Task WriteChunksPutEveryWordAtItsRegister()
    {
        // 5002 is set to 9 first, so the test can see the text's unused tail being overwritten
        // with 0.
        _meter.SetWords(5002, 9);
        // 4990 alone; 5000..5123 one run of 124 registers, split after 120 inside the UInt64 at 5118..5121.
        ConfigValue[] data = [Value(Measurement("Alone", "System.UInt16", 4990, 4990), "7"), Value(Measurement("Text", "System.String", 5000, 5117), "ABC"),
            Value(Measurement("Long", "System.UInt64", 5118, 5121), "1125912791875585"), Value(Measurement("Last", "System.UInt32", 5122, 5123), "65541")];

        Assert.Equal(((ushort)0, 0), await _provider.SetValues(_descriptor, data, Password("1234")));

        Assert.Equal([7], Held(4990, 1));
        // The text packs two characters per register, the first in the low byte: 0x4241 then 0x43,
        // and the rest of its range is zeroed.
        Assert.Equal([0x4241, 0x43, 0], Held(5000, 3));
        // Multi-register values go low word first: 1125912791875585 is 1 + 2×2^16 + 3×2^32 +
        // 4×2^48, and 65541 is 5 + 1×2^16.
        Assert.Equal([1, 2, 3, 4, 5, 1], Held(5118, 6));
    }

    [Fact]
    public async Task IdentifiesTheMeterReadsItsMemoryAndARangeAndClearsTheAuthorization()
    {
        // This reference is held for the whole test, and the last assertion shows that no provider
        // call closed it.
        var held = await _pool.AcquireConnection(_descriptor, CancellationToken.None); // in use elsewhere all along

        Assert.Equal(("PM130P", "12345678"), await _provider.GetNameAndSerialNumberAsync(_descriptor));
        Assert.Equal((8388608UL, 6291456UL), await _provider.GetGeneralMemoryInfoAsync(_descriptor));
        Assert.Equal("PM130P", await _provider.GetSingleRangeValueAsync((1000, 1007), _descriptor, CancellationToken.None));
        // finalize: false leaves the two registers from 44378 at 0 after the write, until
        // CleanAuthorizationAsync sets them to 0xFFFF.
        await _provider.SetValues(_descriptor, [Setting("Number of energy decimal places", "2")], Password("1234"), finalize: false);
        Assert.Equal([0, 0], Held(44378, 2));
        await _provider.CleanAuthorizationAsync(_descriptor, CancellationToken.None);

        Assert.Equal([0xFFFF, 0xFFFF], Held(44378, 2));
        Assert.False(held!.IsClosed);
    }

    [Fact]
    public async Task ACancelledTokenCancelsReadsAndWrites()
    {
        // The token is created already cancelled. ThrowsAnyAsync also accepts a
        // TaskCanceledException.
        var cancelled = new CancellationToken(true);

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _provider.GetNameAndSerialNumberAsync(_descriptor, cancelled));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _provider.SetValues(_descriptor, [Setting("Number of energy decimal places", "2")], Password("1234"), token: cancelled));
    }

    [Fact]
    public async Task AWriteOnADroppedConnectionDisposesIt()
    {
        var dropping = new TcpListener(IPAddress.Loopback, 0); // takes one request, then hangs up
        dropping.Start();
        // The accepted client is disposed after its first read, which closes the socket under the
        // pending write.
        _ = Task.Run(async () => { using var client = await dropping.AcceptTcpClientAsync(); await client.GetStream().ReadAsync(new byte[260]); });
        var descriptor = Descriptor(((IPEndPoint)dropping.LocalEndpoint).Port);
        // Created directly in the pool for the dropping endpoint, so the test can inspect it after
        // the failed write.
        var conn = await _pool.CreateConnection(descriptor, default);

        await Assert.ThrowsAnyAsync<Exception>(() => _provider.SetValues(descriptor, [Value(Measurement("Any", "System.UInt16", 4500, 4500), "1")], Password("1234"), withAuthorization: false));

        Assert.Throws<InvalidOperationException>(() => conn!.GetReadTimeoutMs()); // its Modbus master is gone
        dropping.Stop();
    }

    [Fact]
    public async Task ChecksThatAMeterIsReachableAndDropsItsConnection()
    {
        var reachability = new DeviceReachabilityService(_pool);
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        // Starting and then stopping a listener yields a port with nothing listening on it.
        closed.Stop();

        Assert.True(await reachability.IsReachableAsync(_descriptor));
        Assert.False(await reachability.IsReachableAsync(Descriptor(closedPort)));
        // The successful check leaves a healthy pooled connection behind, which
        // InvalidateConnection then removes.
        Assert.True(_pool.HasHealthyConnection(_descriptor));
        reachability.InvalidateConnection(_descriptor);

        Assert.False(_pool.HasHealthyConnection(_descriptor));
    }

    [Fact]
    public async Task PoolGivesOneConnectionPerDeviceAndEndpointReusesAndReleasesIt()
    {
        var first = await _pool.AcquireConnection(_descriptor, default);
        // A different timeout still maps to the same connection, because the pool keys on device
        // and endpoint.
        var again = await _pool.AcquireConnection(_descriptor with { TimeoutMs = 5000 }, default);
        var otherDevice = await _pool.AcquireConnection(Descriptor(_server.Port, 2), default);

        Assert.Same(first, again);
        Assert.NotSame(first, otherDevice);
        // CreateConnection from the equivalent CommunicationParameters returns the pooled
        // connection without adding a reference, so the count stays 2.
        Assert.Same(first, await _pool.CreateConnection(_descriptor.ToCommunicationParameters(), CommunicationTypes.Tcp, default));
        Assert.Equal(2, _pool.GetReferenceCount(_descriptor));
        _pool.ReleaseConnection(first!);
        // One reference remains, so DisposeConnection leaves the connection open.
        _pool.DisposeConnection(first!);
        Assert.False(first!.IsClosed);
        // The last release with dispose closes the connection and drops the count to 0, and the
        // next request opens a new connection.
        _pool.ReleaseConnection(first, dispose: true);

        Assert.True(first.IsClosed);
        Assert.Equal(0, _pool.GetReferenceCount(_descriptor));
        Assert.NotSame(first, await _pool.CreateConnection(_descriptor, default));
        Assert.False(otherDevice!.IsClosed);
    }

    [Fact]
    public async Task PoolGivesConcurrentCallersOneConnectionAndAReleaseAfterEvictionLeavesTheNewOne()
    {
        // Two acquisitions started together still share one connection and count two references.
        var both = await Task.WhenAll(_pool.AcquireConnection(_descriptor, default), _pool.AcquireConnection(_descriptor, default));
        Assert.Same(both[0], both[1]);
        Assert.Equal(2, _pool.GetReferenceCount(_descriptor));

        _pool.EvictConnection(_descriptor);
        var renewed = await _pool.AcquireConnection(_descriptor, default);
        // Releasing a holder of the evicted connection must not lower the count of its
        // replacement.
        _pool.ReleaseConnection(both[0]!, dispose: true); // the evicted connection's holder

        Assert.False(renewed!.IsClosed);
        Assert.Equal(1, _pool.GetReferenceCount(_descriptor));
    }
}
