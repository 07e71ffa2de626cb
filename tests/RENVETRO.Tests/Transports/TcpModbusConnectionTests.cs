/*
 * Runs TcpModbusConnection against ModbusTcpServer loaded with the register map below. A fresh
 * server starts on a loopback port per test and stops in Dispose. The tests cover typed and string
 * reads, scaled and packed values, writes behind password authorization, mapping of refused
 * addresses to ModbusWrapperException, identity of connections per device id, and a timeout
 * against a listener that never answers.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using MeterStandIn;
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using RENVETRO.TcpTransport;
using Utils;

namespace RENVETRO.Tests.Transports;

/// <summary>
/// The Modbus TCP connection against the meter stand-in, served on a free loopback port per test.
/// </summary>
public sealed class TcpModbusConnectionTests : IDisposable
{
    /// <summary>
    /// "0 = 7 i32:-5 u32:4000000000" fills register 0, then 1–2, then 3–4. Point helpers address
    /// 2-word values at point n × 2, so point 10 is register 20 and point 15 is register 30.
    /// </summary>
    private const string Registers = """
        auth = 44378
        password = 1234
        0 = 7 i32:-5 u32:4000000000
        10 = "PM130P"
        20 = u32:50315 u32:93005     # points 10 and 11 of 2-word values: 2005-03-15 09:30:05
        30 = i32:2305                # point 15: 230.5 at factor 0.1
        """;

    private readonly ModbusTcpServer _meter = new(Meter.Parse(Registers));

    /// <summary>
    /// Port 0 lets the OS choose a free port, which _meter.Port then reports to ConnectAsync.
    /// </summary>
    public TcpModbusConnectionTests() => _meter.Start(IPAddress.Loopback, 0);

    public void Dispose() => _meter.Stop();

    /// <summary>
    /// The port is passed as text formatted with the invariant culture, defaulting to the running
    /// server's port.
    /// </summary>
    private Task<IModbusConnection> ConnectAsync(byte deviceId = 1, int? port = null) =>
        TcpModbusConnection.CreateTcpModbusConnection("127.0.0.1", (port ?? _meter.Port).ToString(CultureInfo.InvariantCulture),
            deviceId, 1, CancellationToken.None, NModbusLoggingLevel.None);

    [Fact]
    public async Task OpensAndReadsTypedValues()
    {
        using var connection = await ConnectAsync();

        Assert.False(connection.IsClosed);
        Assert.Equal((ushort)7, await connection.ReadValueAsync<ushort>((ushort)0));
        Assert.Equal(-5, await connection.ReadValueAsync<int>((ushort)1));
        Assert.Equal(4000000000u, await connection.ReadValueAsync<uint>((ushort)3, CancellationToken.None));
        Assert.Equal("PM130P", await connection.ReadValueAsync(10, 12));
        // StackWords takes a type name string such as "System.String"; fed the words of 10–12, it
        // gives the same text as ReadValueAsync.
        Assert.Equal("PM130P", connection.StackWords(await connection.ReadHoldingRegistersAsync(10, 12, CancellationToken.None), typeof(string).ToString()));
        // Point 15 is register 30, holding i32 2305, and 2305 × 0.1 = 230.5, compared to 6
        // decimals.
        Assert.Equal(230.5, await connection.ReadFloatAsync<int>(15, 0.1), 6);
        Assert.Equal(new DateTime(2005, 3, 15, 9, 30, 5), await connection.ReadPackedDateTimeAsync(10));
    }

    [Fact]
    public async Task WritesValues()
    {
        using var connection = await ConnectAsync();
        // Setting the register and password is enough: the writes below succeed without a separate
        // TryAuthorizeAndVerifyAsync call.
        connection.SetAuthorization(44378, 1234);

        await connection.WriteValueAsync((ushort)1, -7);
        await connection.WriteValuesAsync((ushort)3, new uint[] { 123456 });

        Assert.Equal(-7, await connection.ReadValueAsync<int>((ushort)1));
        Assert.Equal(123456u, await connection.ReadValueAsync<uint>((ushort)3));
    }

    [Fact]
    public async Task AuthorizesWithPasswordAndLocksAgain()
    {
        using var connection = await ConnectAsync();

        connection.SetAuthorization(44378, 1111);
        Assert.False(await connection.TryAuthorizeAndVerifyAsync());
        // With the wrong password the server refuses the write, and the refusal surfaces as
        // ModbusWrapperException.
        await Assert.ThrowsAsync<ModbusWrapperException>(() => connection.WriteValuesAsync((ushort)0, new ushort[] { 9 }));

        connection.SetAuthorization(44378, 1234);
        Assert.True(await connection.TryAuthorizeAndVerifyAsync());
        await connection.WriteValuesAsync((ushort)0, new ushort[] { 9 });
        Assert.Equal((ushort)9, await connection.ReadValueAsync<ushort>((ushort)0));

        // After CleanAuthorization, reading the auth register as an int must give -1.
        await connection.CleanAuthorization();
        Assert.Equal(-1, await connection.ReadValueAsync<int>((ushort)44378));
    }

    [Fact]
    public async Task ReadOfARefusedAddressEndsInModbusWrapperException()
    {
        using var connection = await ConnectAsync();

        var error = await Assert.ThrowsAsync<ModbusWrapperException>(() => connection.ReadValueAsync<uint>((ushort)500));

        // The exception carries the register number and the slave's IllegalDataAddress code.
        Assert.Equal((500, (int)SlaveExceptionCodes.IllegalDataAddress), (error.Register, error.ExceptionCode));
    }

    [Fact]
    public async Task ConnectionsToTwoDevicesBehindOneGatewayStayApart()
    {
        using var first = await ConnectAsync(1);
        using var second = await ConnectAsync(2);
        // Both adds must succeed: connections to the same host and port with different device ids
        // are distinct, and only the id-2 one equals the descriptor.
        var pool = new ConcurrentHashSet<IModbusConnection>();
        var descriptor = new ConnectionDescriptor { DeviceId = 2, Transport = new TcpTransportConfig { Address = "127.0.0.1", Port = _meter.Port } };

        Assert.True(pool.Add(first) && pool.Add(second));
        Assert.Equal((false, true), (first.Equals(descriptor), second.Equals(descriptor)));
    }

    [Fact]
    public async Task ReadFromASilentDeviceTimesOut()
    {
        // A listener that never replies. The read must fail with IOException, and WaitAsync bounds
        // the wait to 30 s, so a hang fails the test instead of blocking it.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            using var connection = await ConnectAsync(port: ((IPEndPoint)silent.LocalEndpoint).Port);

            await Assert.ThrowsAsync<IOException>(() => connection.ReadValueAsync<ushort>((ushort)0).WaitAsync(TimeSpan.FromSeconds(30)));
        }
        finally
        {
            silent.Stop();
        }
    }
}
