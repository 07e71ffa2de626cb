/*
 * Each test gets its own SQLite file, whose schema is built in the constructor and deleted in
 * Dispose. Repositories are created fresh for nearly every step, so assertions see what reached
 * the file rather than what a single context still tracks. Devices are made from
 * CommunicationParameters against the catalogue, which fills in their endpoint config values. The
 * remaining tests cover data-log blobs, recording sessions, parameter identity,
 * culture-independent scaling, interceptors and command events.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RENVETRO.ConfigService;
using RENVETRO.DataAccess;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.DataService.Repositories;
using RENVETRO.Services.Interfaces.OptionsService;
using Utils;

namespace RENVETRO.Tests.Data;

/// <summary>
/// The repositories as the desktop program makes them (App.RegisterTypes): each on a context of its own on the DataSource
/// file, the device repository finding groups on its context, the catalogue of RENVETRO.ConfigService; the schema made as at start. DbAccess
/// keeps the path in a static field, so these tests stay in one class (run one after another).
/// </summary>
public sealed class RepositoryTests : IDisposable
{
    /// <summary>
    /// Shared TCP sample; fields it leaves unset, such as RTS mode, are stored as "0".
    /// </summary>
    private static readonly CommunicationParameters Tcp = new() { ModelName = "PM130P", TcpAddress = "10.0.0.5", Port = "502", DeviceConnectionId = 1 };

    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own file name.
    /// </summary>
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"renvetro-{Guid.NewGuid():N}.db");
    private readonly DataSourceOption _options;
    /// <summary>
    /// Not readonly: the first test replaces it to act as a later run of the program.
    /// </summary>
    private ConfigProvider _catalogue = new();

    public RepositoryTests()
    {
        _options = new DataSourceOption(_file);
        using var context = new DbAccess(_options);
        // The context is disposed straight after, so no connection stays open between tests.
        context.Database.EnsureCreated();
    }

    public void Dispose()
    {
        // Releases pooled connections that would otherwise still hold the file, so File.Delete can
        // remove it.
        SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }

    private DeviceRepository Devices()
    {
        // One context is shared by both repositories, so the group the device repository finds is
        // tracked by the same context that saves the device.
        var context = new DbAccess(_options);
        return new DeviceRepository(context, new GroupRepository(context), _catalogue);
    }

    private GroupRepository Groups() => new(new DbAccess(_options));

    [Fact]
    public async Task DevicesMadeFromTcpAndSerialParametersAreReadBackFromTheFileInTheNextRun()
    {
        var site = await Groups().CreateNewGroup("Site", 0);
        var devices = Devices();
        var changes = 0;
        devices.EntityChanged += () => changes++;
        await devices.CreateNewDevice(site.Id, Tcp, "Feeder 1", CommunicationTypes.Tcp);
        await devices.CreateNewDevice(site.Id, new CommunicationParameters
        {
            ModelName = "EM235", PortName = "COM3", BaudRate = BaudRates.B19200, DataFormat = DataFormats.EightN, DeviceConnectionId = 7, CtsMode = true
        }, "Feeder 2", CommunicationTypes.Serial);
        // One EntityChanged call per created device.
        Assert.Equal(2, changes);

        // The next run: a new catalogue, a new context; the parameters already stored are reused, not added again.
        _catalogue = new ConfigProvider();
        var reopened = Devices();
        await reopened.CreateNewDevice(site.Id, Tcp, "Feeder 3", CommunicationTypes.Tcp);
        var all = (await reopened.GetAllAsync()).OrderBy(d => d.Id).ToList();

        string?[] Values(Device device, params string[] names) =>
            names.Select(n => device.GetConfigValueByParameterData(_catalogue.GetParameterByName(device.Model!, n))?.Value).ToArray();
        Assert.Equal(["Feeder 1", "Feeder 2", "Feeder 3"], all.Select(d => d.Name));
        Assert.All(all, d => Assert.Equal("Site", d.Group!.Name));
        Assert.Equal(["PM130P", "0", "10.0.0.5", "502", "1", "0"],
            Values(all[0], "Device model name", "Communication type", "TCP address", "TCP port", "Device ID", "RTS mode"));
        // Serial fields come back as stored strings: CtsMode true as "1" and the unset RtsMode as
        // "0".
        Assert.Equal(["EM235", "1", "COM3", "7", "1", "7", "1", "0"],
            Values(all[1], "Device model name", "Communication type", "Serial port", "Baud rate", "Data format", "Device ID", "CTS mode", "RTS mode"));
        using var context = new DbAccess(_options);
        // Every device stores a value for each of the ten endpoint parameters, so three devices
        // across two models and two catalogues must still leave only ten Parameter rows.
        Assert.Equal(10, context.Set<Parameter>().Count());
    }

    [Fact]
    public async Task DevicesAndGroupsAreRenamedAndDeleted()
    {
        var groups = Groups();
        var site = await groups.CreateNewGroup("Site", 0);
        var cabinet = await groups.CreateNewGroup("Cabinet", site.Id);
        var kept = await Devices().CreateNewDevice(site.Id, Tcp, "Feeder", CommunicationTypes.Tcp);
        var gone = await Devices().CreateNewDevice(cabinet.Id, Tcp, "Spare", CommunicationTypes.Tcp);
        var removed = await Devices().CreateNewDevice(site.Id, Tcp, "Old", CommunicationTypes.Tcp);

        await Devices().RenameDevice(kept.Id, "Incomer");
        await Groups().RenameGroup(site.Id, "Plant");
        // An unknown id must throw rather than be ignored.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => Devices().RenameDevice(999, "x"));
        // As the tree removes an item: through a repository of its own, then saved.
        var devices = Devices();
        await devices.RemoveAsync(removed.Id);
        await devices.SaveAsync();
        var groupsAgain = Groups();
        // Cabinet still holds "Spare", which the last assertion expects to be gone with it.
        await groupsAgain.RemoveAsync(cabinet.Id);
        await groupsAgain.SaveAsync();

        var left = await Devices().GetAllAsync();
        Assert.Equal(["Incomer"], left.Select(d => d.Name));
        Assert.Equal("Plant", left.Single().Group!.Name);
        Assert.Equal(["Plant"], (await Groups().GetAllAsync()).Select(g => g.Name));
        using var context = new DbAccess(_options);
        // Only the surviving device's ten endpoint values remain, so values of removed devices go
        // with them.
        Assert.Equal(10, context.Set<ConfigValue>().Count());
        Assert.Null(await Devices().GetByIdAsync(gone.Id));
    }

    [Fact]
    public async Task DevicesAndGroupsMovedInTheTreeStayInTheirNewGroups()
    {
        var groups = Groups();
        var site = await groups.CreateNewGroup("Site", 0);
        var cabinet = await groups.CreateNewGroup("Cabinet", 0);
        var devices = Devices();
        var feeder = await devices.CreateNewDevice(site.Id, Tcp, "Feeder", CommunicationTypes.Tcp);

        // As the tree keeps a move: the device through the device repository, the group through the group repository.
        await devices.MoveDevice(feeder.Id, cabinet.Id);
        (await groups.GetByIdAsync(cabinet.Id)).ParentGroup = await groups.GetByIdAsync(site.Id);
        await groups.SaveAsync();
        // An unknown target group throws, and the earlier move is kept.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => devices.MoveDevice(feeder.Id, 999));

        var moved = await Devices().GetByIdAsync(feeder.Id);
        Assert.Equal(("Cabinet", "Site"), (moved.Group!.Name, moved.Group.ParentGroup!.Name));
        // Moving must not add or duplicate groups.
        Assert.Equal(2, (await Groups().GetAllAsync()).Count());
    }

    [Fact]
    public async Task ADeviceInAMissingGroupIsNotMade()
    {
        var error = await Assert.ThrowsAsync<DbUpdateException>(() => Devices().CreateNewDevice(42, Tcp, "Feeder", CommunicationTypes.Tcp));
        // The missing group is reported as DbUpdateException, and nothing is stored, as the next
        // line checks.
        Assert.Equal("Group not found", error.Message);
        Assert.Empty(await Devices().GetAllAsync());
    }

    [Fact]
    public async Task ADataLogRecordKeepsItsFieldsWithTheirRangesInItsBlob()
    {
        var devices = Devices();
        var device = await devices.CreateNewDevice((await Groups().CreateNewGroup("Site", 0)).Id, Tcp, "Feeder", CommunicationTypes.Tcp);
        var record = new DataLogRecord([
            Field("Record sequence number", "5"), Field("Record time", "1000000000"), Field("Record time2", "500000"),
            Field("Voltage", "230.5", 0, 400), Field("Log reason", "2", 0, 9)]);
        device.Data!.DataLogs!.Add(new DataLog { Name = "Log 1", Sections = [new Section { Records = [record] }] });
        await devices.SaveAsync();

        var reopened = Devices();
        var section = (await reopened.GetDeviceDeepAsync(device.Id))!.Data!.DataLogs!.Single().Sections.Single();
        var read = await reopened.GetSectionRecordsAsync(section).SingleAsync();
        Assert.Equal(5, read.RecordSequenceNumber);
        // 1000000000 s after the Unix epoch is 2001-09-09 01:46:40 UTC, and Record time2 = 500000
        // adds the 500 ms.
        Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40, 500, DateTimeKind.Utc), read.RecordDateTime);
        Assert.Equal(["Voltage", "Log reason"], read.GetHeaders());
        Assert.Equal("230.5", read["Voltage"]!.Value);
        // The range survives the blob, not only the value.
        Assert.Equal((0d, 400d), read["Voltage"]!.Parameter!.Range);
        // A dynamic field read back keeps the identity of the parameter it was written with.
        Assert.Equal(record["Log reason"]!.UniqueIdentifier, read.DynamicFields.Single().UniqueIdentifier);
    }

    /// <summary>
    /// The default range spans the whole uint range.
    /// </summary>
    private static LogValue Field(string name, string value, double min = 0, double max = uint.MaxValue) => new()
    {
        Parameter = new Parameter(name, "System.UInt32", "Log", typeof(uint), "numeric", null, ReadWrite.ReadOnly, true, null, null, 1, 2, min, max),
        Value = value
    };

    [Fact]
    public async Task ARecordingSessionIsStoredWithItsPollsListedAndDeletedWithThem()
    {
        var recordings = new RecordingRepository(new RecordingDbContextFactory(_options));
        var id = await recordings.CreateSessionAsync(new RecordingSession { DataSourceId = 3, Name = "Run", StartedAt = new DateTime(2025, 1, 2) });
        await using (var append = recordings.BeginAppendSession())
        {
            await append.AppendPollAsync(new RecordingPoll { SessionId = id, PollIndex = 1 });
            // Polls arrive out of order (1, 0, 2) and through two paths; the stream must still
            // come back sorted by PollIndex, and PollCount counts all three.
            await append.AppendPollAsync(new RecordingPoll { SessionId = id, PollIndex = 0 });
        }
        await recordings.AppendPollAsync(new RecordingPoll { SessionId = id, PollIndex = 2 });
        await recordings.UpdateSessionStoppedAsync(id, new DateTime(2025, 1, 3), AutoStopReason.RecordLimit, 4);

        var session = Assert.Single(await recordings.GetSessionsAsync(3, 10, 0));
        Assert.Equal(("Run", 3, AutoStopReason.RecordLimit, 4), (session.Name, session.PollCount, session.AutoStopReason!.Value, session.ParameterCount));
        Assert.Equal([0L, 1L, 2L], await recordings.StreamPollsAsync(id).Select(p => p.PollIndex).ToListAsync());

        await recordings.DeleteSessionAsync(id);
        // Deleting the session also removes its polls, as the empty RecordingPoll set shows.
        Assert.Null(await recordings.GetSessionDetailAsync(id));
        using var context = new DbAccess(_options);
        Assert.Empty(context.Set<RecordingPoll>());
    }

    [Fact]
    public void AParametersStoredIdentityIsTheSameInEveryProcess()
    {
        // Stored as UniqueIdentifier; a hash of strings randomized per process would differ in the next run.
        Assert.Equal(-1938160476, Field("Voltage", "1").Parameter!.UniqueIdentifier);
    }

    [Fact]
    public async Task AConfigValueIsFoundInItsDeviceAfterItsValueChanges()
    {
        var device = await Devices().CreateNewDevice((await Groups().CreateNewGroup("Site", 0)).Id, Tcp, "Feeder", CommunicationTypes.Tcp);
        var port = device.GetConfigValueByParameterData(_catalogue.GetParameterByName("PM130P", "TCP port"))!;
        port.Value = "503";
        // The collection must still find the value after Value changed; lookup by a hash taken
        // from Value would miss it.
        Assert.Contains(port, device.ConfigValue!);
        Assert.True(device.ConfigValue!.Remove(port));
    }

    [Fact]
    public void AParameterWithoutATypeIsReadFromJsonAndValuesScaleBothWaysUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, yet the values below must keep a dot.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            // The type argument is null, so the serializer must rebuild the parameter from its
            // remaining fields.
            var parameter = JsonSerializer.Deserialize<Parameter>(
                JsonSerializer.Serialize(new Parameter("Voltage", "System.UInt32", "Basic", null, "numeric", null, ReadWrite.ReadOnly, true, "U1", null, 1, 2, 0.5, 400)))!;
            Assert.Equal((0.5, 400d), parameter.Range);

            var value = new ConfigValue { Parameter = parameter, Value = "2305" };
            value.ParseNumberAndScale();
            // The raw 2305 is shown scaled as 230.5, and ParseScaledNumberBack must restore
            // exactly "2305".
            Assert.Equal("230.5", value.Value);
            Assert.True(value.ValidateNumericValueInRange());
            value.ParseScaledNumberBack();
            Assert.Equal("2305", value.Value);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void EachLogValueInterceptorReportsToItsOwnCallback()
    {
        var reports = new List<string>();
        var first = new LogValueReuseInterceptor(_ => reports.Add("first"));
        // The second interceptor is never registered, so its callback must not fire; callbacks are
        // not shared between instances.
        _ = new LogValueReuseInterceptor(_ => reports.Add("second"));
        using var context = new DbContext(new DbContextOptionsBuilder().UseSqlite("Data Source=:memory:").AddInterceptors(first).Options);

        // An empty save still passes through the registered interceptor once.
        context.SaveChanges();

        Assert.Equal(["first"], reports);
    }

    [Fact]
    public async Task CommandsReportedToSubscribersAddedAfterTheFirstUseOnAnAccessDataSource()
    {
        // A data source named with .mdb beside the test's file; it is removed in the finally block
        // as the .db file is in Dispose.
        using var context = new DbAccess(new DataSourceOption(Path.ChangeExtension(_file, ".mdb")));
        try
        {
            context.Database.EnsureCreated();
            var executed = 0;
            // Subscribed only after EnsureCreated has already used the context, yet the one query
            // below must still be counted.
            context.CommandExecuted += () => executed++;
            Assert.Empty(await context.Set<Group>().ToListAsync());
            Assert.Equal(1, executed);
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            File.Delete(Path.ChangeExtension(_file, ".mdb"));
        }
    }

    /// <summary>
    /// The program's option "DataSource".
    /// </summary>
    private sealed class DataSourceOption(string path) : IOptionsProvider
    {
        /// <summary>
        /// Only "DataSource" is answered, with the test's file path; any other key gives an empty
        /// string, and every other member throws so that an unexpected option call fails the test.
        /// </summary>
        public string GetOption(string key) => key == "DataSource" ? path : "";
        public void SetOption<T>(string key, T objectValue) where T : struct => throw new NotSupportedException();
        public void SetOption<T>(string key, T? objectValue) where T : struct => throw new NotSupportedException();
        public void SetOption(string key, string value) => throw new NotSupportedException();
        public T? GetOption<T>(string key) where T : struct => throw new NotSupportedException();
        public Dictionary<string, string> GetDictOption(string key) => throw new NotSupportedException();
        public void SetDictOption(string key, Dictionary<string, string> value) => throw new NotSupportedException();
        public string GetConnectionString(string name) => throw new NotSupportedException();
        public string GetConnectionProviderName(string name) => throw new NotSupportedException();
    }
}
