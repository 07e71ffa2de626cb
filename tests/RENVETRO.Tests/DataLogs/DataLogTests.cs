using System.Configuration;
using System.Net;
using System.Security;
using MeterStandIn;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using ModbusWrapper.Abstractions;
using RENVETRO.ConfigService;
using RENVETRO.DataAccess;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.DataService.Repositories;
using RENVETRO.ModbusService;
using RENVETRO.OptionsService;
using RENVETRO.Services.Interfaces.Connection;
using Utils;

namespace RENVETRO.Tests.DataLogs;

/// <summary>
/// DbAccess keeps the data source in a static field, so this collection runs alone.
/// </summary>
[CollectionDefinition(nameof(DataLogTests), DisableParallelization = true)]
public sealed class DataLogCollection;

/// <summary>
/// A meter's data logs read by DataLogProvider through the pool and the shipped catalogue from the meter stand-in serving
/// PM130P.registers over Modbus TCP, its files moved and deleted through FileOperationProvider; logs kept in a SQLite file
/// through the device repository.
/// </summary>
[Collection(nameof(DataLogTests))]
public sealed class DataLogTests : IDisposable
{
    /// <summary>
    /// Static, so every test of the class shares one catalogue of PM130P parameters and logs.
    /// </summary>
    private static readonly ConfigProvider Catalogue = new();

    private readonly Meter _meter = Meter.Load(Path.Combine(AppContext.BaseDirectory, "PM130P.registers"));
    private readonly ModbusTcpServer _server;
    private readonly ModbusConnectionPool _pool = new(NullLogger.Instance);
    private readonly DataLogProvider _provider;
    private readonly FileOperationProvider _files;
    private readonly CommunicationParameters _cp;
    /// <summary>
    /// Base path without an extension: the database is this plus .db and its options file this plus
    /// .config. The Guid keeps runs from sharing files.
    /// </summary>
    private readonly string _db = Path.Combine(Path.GetTempPath(), $"renvetro-logs-{Guid.NewGuid():N}");

    public DataLogTests()
    {
        _server = new ModbusTcpServer(_meter);
        // Port 0 lets the system choose a free port, and the chosen one is read back from
        // _server.Port for the connection parameters.
        _server.Start(IPAddress.Loopback, 0);
        _cp = new CommunicationParameters { ModelName = "PM130P", TcpAddress = "127.0.0.1", Port = _server.Port.ToString(), DeviceConnectionId = 1 };
        _provider = new DataLogProvider(Catalogue, NullLogger.Instance, _pool);
        _files = new FileOperationProvider(_provider);
    }

    public void Dispose()
    {
        _pool.Dispose();
        _server.Dispose();
        // Pooled SQLite connections can keep the database file open, so they are released before
        // the file is deleted.
        SqliteConnection.ClearAllPools();
        File.Delete(_db + ".db");
        File.Delete(_db + ".config");
    }

    private ConnectionDescriptor Descriptor => _cp.ToDescriptor(CommunicationTypes.Tcp);

    /// <summary>
    /// Sends a function 3 frame: the start address big-endian, then the count in a single byte, so
    /// count must stay under 256. The reply begins with the function and byte count, so word i sits
    /// at bytes 2+2i and 3+2i, high byte first. For example, bytes 0x08 and 0xFB give 2299.
    /// </summary>
    private ushort[] Held(int start, int count)
    {
        var reply = _meter.Process([3, (byte)(start >> 8), (byte)start, 0, (byte)count]);
        return Enumerable.Range(0, count).Select(i => (ushort)(reply[2 + 2 * i] << 8 | reply[3 + 2 * i])).ToArray();
    }

    /// <summary>Selects log n on the meter, as a Modbus write, and reads its position and record count.</summary>
    private (ushort position, ushort count) Log(ushort n)
    {
        // Function 16 frame: start register 0x1B58 (7000), quantity 1, byte count 2, then n
        // big-endian; the reply is ignored. Of the four registers read from 7001, the first gives
        // the position and the fourth the record count.
        _meter.Process([16, 0x1B, 0x58, 0, 1, 2, (byte)(n >> 8), (byte)n]);
        var held = Held(7001, 4);
        return (held[0], held[3]);
    }

    private static SecureString Password(string text)
    {
        // SecureString has no constructor taking a string, so it is filled one character at a
        // time.
        var password = new SecureString();
        foreach (var c in text) password.AppendChar(c);
        return password;
    }

    [Fact]
    public async Task ADataLogReadFromTheMeterIsStoredInTheDeviceAndReadBackFromTheDatabase()
    {
        // DbAccess takes its data source from these options, so the database lands at the
        // temporary path and not at the program's own.
        var options = new FileOptions(_db + ".config");
        options.SetOption("DataSource", _db + ".db");
        // The schema is created by a short-lived context that is disposed before any repository
        // opens its own.
        using (var context = new DbAccess(options)) context.Database.EnsureCreated();
        // Each call builds a repository on a new context, so a later read comes from the database
        // and not from entities tracked by an earlier context.
        DeviceRepository Devices()
        {
            var context = new DbAccess(options);
            return new DeviceRepository(context, new GroupRepository(context), Catalogue);
        }
        var site = await new GroupRepository(new DbAccess(options)).CreateNewGroup("Site", 0);
        var id = (await Devices().CreateNewDevice(site.Id, _cp, "Feeder", CommunicationTypes.Tcp)).Id;

        // As the device page keeps it: the device loaded by id, the log added to its data, saved.
        var devices = Devices();
        var device = await devices.GetByIdAsync(id);
        // MinValue to MaxValue admits every record of log 1. The log is added through the same
        // repository that loaded the device, which is why SaveAsync on it persists the change.
        device.Data!.DataLogs!.Add(await _provider.GetDataLogAsync(_cp, CommunicationTypes.Tcp, "1", DateTime.MinValue, DateTime.MaxValue));
        await devices.SaveAsync();

        // A fresh context is used here, so Single proves that exactly one log was written and
        // reloaded with its sections and records.
        var stored = (await Devices().GetByIdAsync(id)).Data!.DataLogs!.Single();
        var records = stored.Sections.SelectMany(s => s.Records).ToList();
        Assert.Equal("Data log #1", stored.Name);
        Assert.Equal([1, 2, 3], records.Select(r => (int)r.RecordSequenceNumber));
        Assert.Equal(new DateTime(2024, 5, 1, 10, 15, 0, 250, DateTimeKind.Utc), records[1].RecordDateTime);
        Assert.Equal(["Log V1 voltage", "Log I1 current"], records[1].GetHeaders());
        Assert.Equal(["2299", "498"], records[1].GetAllValues());
    }

    [Fact]
    public async Task OnlyTheRecordsInTheDateRangeAreRead()
    {
        // Only a start is given; null as the end leaves the range open, and record 1, which lies
        // before the start, is dropped.
        var log = await _provider.GetDataLogAsync(_cp, CommunicationTypes.Tcp, "1", new DateTime(2024, 5, 1, 10, 10, 0), null);

        Assert.Equal([2, 3], log.Sections.Single().Records.Select(r => (int)r.RecordSequenceNumber));
        await Assert.ThrowsAsync<ArgumentException>(() => _provider.GetDataLogAsync(_cp, CommunicationTypes.Tcp, "9", null, null));
    }

    [Fact]
    public async Task TheFilePositionIsSetAndResetWithoutAPassword()
    {
        // Setting the position changes only the first word that Log reads; the record count stays
        // 3. Neither call passes a password.
        await _files.SetFilePositionAsync(2, "1", Descriptor);
        Assert.Equal((2, 3), Log(1));

        await _files.ResetFilePositionAsync("1", Descriptor);

        Assert.Equal((0, 3), Log(1));
    }

    [Fact]
    public async Task ALogIsDeletedWithThePasswordAndAWrongOneIsRefused()
    {
        // A refused password must leave the log intact, hence the count check right after it.
        await Assert.ThrowsAsync<SecurityException>(() => _files.DeleteFileAsync("1", Descriptor, Password("1111")));
        Assert.Equal(3, Log(1).count);

        await _files.DeleteFileAsync("1", Descriptor, Password("1234"));

        Assert.Empty((await _provider.GetDataLogAsync(_cp, CommunicationTypes.Tcp, "1", null, null)).Sections.Single().Records);
        // After a successful delete, the two registers from 44378 read 0xFFFF, the same state
        // ModbusServiceTests sees after CleanAuthorizationAsync.
        Assert.Equal([0xFFFF, 0xFFFF], Held(44378, 2));
    }

    [Fact]
    public void AFieldSetAssignedToARecordReadFromItsBlobIsKept()
    {
        // The record is built from named values, then UpdateDataBlob serializes them so that a
        // second record can be rebuilt from the blob alone.
        var stored = new DataLogRecord(new[] { "Record sequence number", "Record time", "Record time2", "Voltage" }.Select(name => new LogValue
        {
            Parameter = new Parameter(name, "System.UInt32", "Log", typeof(uint), "numeric", null, ReadWrite.ReadOnly, true, null, null, 1, 2, 0, 9),
            Value = "1"
        }));
        stored.UpdateDataBlob();
        var read = new DataLogRecord { DataBlob = stored.DataBlob };

        // An empty field set assigned after loading must stay empty rather than be filled again
        // from the blob.
        read.StableFields = [];

        Assert.Empty(read.StableFields);
    }

    [Fact]
    public void TwoNullRecordsCompareEqual()
    {
        // Both sides are null, so these comparisons must complete without touching either
        // operand's members.
        DataLogRecord? none = null;
        Assert.True(none == null!);
        Assert.False(none != null!);
    }

    /// <summary>The program's options in a configuration file of their own.</summary>
    private sealed class FileOptions(string file) : OptionsProvider
    {
        /// <summary>
        /// Mapping an exe configuration to the given file with ConfigurationUserLevel.None points
        /// every option this provider reads or writes at that file, not at the program's own
        /// configuration.
        /// </summary>
        protected override Configuration ConfigFile =>
            ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
    }
}
