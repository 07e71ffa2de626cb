/*
 * Creates, renames and moves devices and reads their logged data through Entity Framework.
 * Creating a device turns its communication parameters into ConfigValue rows, keyed by parameter
 * definitions that the config provider returns for the model name. The new device is then attached
 * to a group loaded through the group repository and saved. Every save goes through the overridden
 * SaveAsync, which calls OnEntityChanged before the base save whenever a tracked Device or
 * ConfigValue has pending changes. Section records are streamed in ordered pages with progress
 * reports, and the deep device load first reports a record count through RecordsCounted.
 */
using Microsoft.EntityFrameworkCore;

using Utils;

using RENVETRO.DataAccess;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;

using System.Runtime.CompilerServices;

namespace RENVETRO.DataService.Repositories
{
    /// <summary>
    /// Repository for Device entities.
    /// </summary>
    /// <remarks>
    /// Constructor for DeviceRepository.
    /// </remarks>
    /// <param name="context">The database context.</param>
    public class DeviceRepository(
        DbAccess context,
        IGroupRepository groupRepository,
        IConfigProvider configService)
        : GenericRepository<Device>(context), IDeviceRepository
    {

        private readonly IConfigProvider _configService = configService;
        private readonly IGroupRepository _groupRepository = groupRepository;
        /// <summary>
        /// Keeps the page size at least 1, so small sections still get pages and the page-count
        /// division never divides by zero.
        /// </summary>
        private const int MinimalPageSize = 1;
        /// <summary>
        /// Raised by GetDeviceDeepAsync with the count of every LogValue row in the table, not only
        /// the requested device's rows.
        /// </summary>
        public event Action<int>? RecordsCounted;

        public async Task<Device> CreateNewDevice(
            int parentGroupId,
            CommunicationParameters parameters,
            string deviceName,
            CommunicationTypes communicationTypes)
        {
            if (parameters.ModelName == null)
            {
                throw new ArgumentNullException("Model name in parameters not existing.");
            }

            // The model name selects the set of parameter definitions, and each definition becomes
            // the Parameter of one ConfigValue below.
            var (
                tcpAddress,
                port,
                deviceConnectionId,
                communicationType,
                serialPort,
                baudrate,
                dataFormat,
                cts,
                rts,
                model) = _configService.GetEndpointParameters(parameters.ModelName);

            // create a new device
            Device newDevice = new() { Name = deviceName };

            // Ten values are stored as strings. Enums are stored as their integer text, and a null
            // baud rate or data format is stored as null. CtsMode and RtsMode store "1" only when
            // they are true, so null and false both give "0".
            newDevice.ConfigValue = new HashSet<ConfigValue>
            {
                new ConfigValue
                {
                    Parameter = model,
                    Value = parameters.ModelName
                },
                new ConfigValue
                {
                    Parameter = communicationType,
                    Value = ((int)communicationTypes).ToString()
                },
                new ConfigValue
                {
                    Parameter = tcpAddress,
                    Value = parameters.TcpAddress
                },
                new ConfigValue
                {
                    Parameter = port,
                    Value = parameters.Port
                },
                new ConfigValue
                {
                    Parameter = deviceConnectionId,
                    Value = parameters.DeviceConnectionId.ToString()
                },
                new ConfigValue
                {
                    Parameter = serialPort,
                    Value = parameters.PortName
                },
                new ConfigValue
                {
                    Parameter = baudrate,
                    Value = parameters.BaudRate == null ? null : ((int)parameters.BaudRate).ToString()
                },
                new ConfigValue
                {
                    Parameter = dataFormat,
                    Value = parameters.DataFormat == null ? null : ((int)parameters.DataFormat).ToString()
                },
                new ConfigValue
                {
                    Parameter = cts,
                    Value = (parameters.CtsMode == true ? 1 : 0).ToString()
                },
                new ConfigValue
                {
                    Parameter = rts,
                    Value = (parameters.RtsMode == true ? 1 : 0).ToString()
                }
            };

            // A missing group throws here, before Add, so nothing is added to the context or
            // saved.
            newDevice.Group = await _groupRepository.GetByIdAsync(parentGroupId) ?? throw new DbUpdateException("Group not found");

            newDevice.Model = parameters.ModelName;

            // Gives every new device an empty data container that log data can be attached to
            // later.
            newDevice.Data = new Data { DataLogs = [] };

            Add(newDevice);
            // This save raises the change notification because the new Device and its ConfigValues
            // are in the Added state.
            await SaveAsync();

            return newDevice;
        }

        public async Task RenameDevice(int deviceId, string newName)
        {
            var deviceToRename = await GetByIdAsync(deviceId);

            // An unknown id throws instead of silently doing nothing.
            if (deviceToRename == null)
            {
                throw new KeyNotFoundException("Device not found");
            }

            deviceToRename.Name = newName;

            await SaveAsync();
        }

        public async Task MoveDevice(int deviceId, int groupId)
        {
            var device = await GetByIdAsync(deviceId) ?? throw new KeyNotFoundException("Device not found");
            // The group is looked up through the context directly. If it is missing, the throw
            // happens before the assignment, so the device keeps its old group.
            device.Group = await Context.Set<Group>().FindAsync(groupId) ?? throw new KeyNotFoundException("Group not found");
            await SaveAsync();
        }

        public override async Task SaveAsync()
        {
            // This check must run before the base save, while the change tracker still holds the
            // pending states. The notification fires even if the save that follows fails.
            RaiseEventsForChangedEntities();
            await base.SaveAsync();
        }

        private void RaiseEventsForChangedEntities()
        {
            if (Context.ChangeTracker.Entries().Any(e => e.State != EntityState.Unchanged && e.Entity is Device or ConfigValue))
            {
                OnEntityChanged();
            }
        }


        public async IAsyncEnumerable<DataLogRecord> GetSectionRecordsAsync(
               Section section,
               IProgress<(string, int?, int?)>? progress = null,
               [EnumeratorCancellation] CancellationToken cancellationToken = default)
       {
            // Counting and paging both build on this filtered query, so each page runs the same
            // filter again.
            var recordsQuery = Context.Set<DataLogRecord>()
                .Where(r => section.Contains(r));

            // The total sets the page size and is reported as the progress maximum.
            var totalRecords = await recordsQuery.CountAsync(cancellationToken);
            progress?.Report(("Loading Datalog records...", 0, totalRecords));

            // Aims for about ten pages. For example, 95 records give a page size of 9 and (95 + 8)
            // / 9 = 11 pages. Five records give a page size of 1 and 5 pages. Zero records give 0
            // pages, so the loop never runs.
            var pageSize = Math.Max(totalRecords / 10, MinimalPageSize);
            var numPages = pageSize > 0 ? (totalRecords + pageSize - 1) / pageSize : 1;

            // Ordering by Id makes Skip and Take stable, so pages neither overlap nor miss records
            // between queries.
            var orderedQuery = recordsQuery.OrderBy(r => r.Id);

            for (int page = 0; page < numPages; page++)
            {
                // The report carries a message, the number of records before this page and the
                // total.
                progress?.Report(($"Loading Section {section.Id} records {(page + 1) * pageSize}/{totalRecords}", page * pageSize, totalRecords));

                // Each page is a separate untracked query, so records are not kept by the change
                // tracker and memory stays bounded by one page; the fields come from each record's blob.
                var query = orderedQuery
                    .AsNoTracking()
                    .Skip(page * pageSize)
                    .Take(pageSize);

                // The token cancels the enumeration of each page, as it did the count.
                await foreach (var record in query.AsAsyncEnumerable().WithCancellation(cancellationToken))
                {
                    yield return record;
                }
            }   
        }

        public async Task<Device?> GetDeviceDeepAsync(int deviceId, CancellationToken cancellationToken = default)
        {
            // This counts the LogValue rows across the whole database, independent of deviceId,
            // and subscribers receive that count before the device query runs.
            var totalRecords = await Context.Set<LogValue>().CountAsync(cancellationToken);
            RecordsCounted?.Invoke(totalRecords);
            // Both include chains repeat the path down to Records; the records' stable and dynamic
            // fields come from their blobs. An unknown id throws instead of returning null.
            return await Context.Set<Device>()
                                  .Where(d => deviceId == d.Id)
                                  .AsNoTracking()
                                  .Include(d => d.ConfigValue)
                                  .ThenInclude(cv => cv.Parameter)
                                  .Include(d => d.Data)   // Load the Data object
                                  .ThenInclude(data => data.DataLogs)  // Load all DataLogs within Data
                                  .ThenInclude(dl => dl.Sections)      // Load Sections within each DataLog
                                  .ThenInclude(section => section.Records)  // Load Records within each Section
                                  .Include(d => d.Data)   // Load the Data object
                                  .ThenInclude(data => data.DataLogs)  // Load all DataLogs within Data
                                  .ThenInclude(dl => dl.Sections)      // Load Sections within each DataLog
                                  .ThenInclude(section => section.Records)  // Load Records within each Section
                                  .FirstOrDefaultAsync(cancellationToken) ?? throw new ArgumentNullException(nameof(deviceId));
        }
    }
}
