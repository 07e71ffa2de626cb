/*
 * Shows a device's data logs as a grid of string columns. Navigating here runs the fetch command,
 * which asks the device wrapper for every log of this Id between the minimum and maximum dates.
 * While it runs, the Modbus-in-progress flag is raised, and any failure is logged and shown in an
 * error dialog. A ShowLastDataLogEvent for this Id refills DataLogList and passes the flattened
 * records of the last log to InitializeAndLoadDataAsync. That method publishes a table with
 * columns but no rows, then adds rows ten at a time on the dispatcher.
 */
#region using
using Microsoft.Extensions.Logging;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using RENVETRO.DataModels.DB;
using RENVETRO.Modules.Demo.Events;
using System.Windows;
using System.Linq;
using System.Data;
#endregion

namespace RENVETRO.Modules.Demo.ViewModels
{
    public class DataLogsViewModel : ViewportBaseViewModel
    {
        #region Private Members
        /// <summary>
        /// Backing field for Records; the grid receives a new table only when the whole reference
        /// is replaced.
        /// </summary>
        private DataTable _records;
        #endregion

        #region Ctor
        public DataLogsViewModel(IRegionManager regionManager,
                                  IEventAggregator eventAggregator,
                                  IParameterProvider modBusProvider,
                                  IOptionsProvider optionsProvider,
                                  IConfigProvider configService,
                                  IDeviceRepository deviceRepository,
                                  IDialogService dialogService, 
                                  ILogger loggerService) :
            base(deviceRepository, regionManager, eventAggregator, configService, optionsProvider, modBusProvider, dialogService,loggerService)
        {

        }
        #endregion

        #region Properties
        public DataTable Records
        {
            get => _records;
            private set => SetProperty(ref _records, value);
        }

        /// <summary>
        /// Assigned in DefineCommands; OnNavigatedTo calls Execute on it, so DefineCommands must
        /// have run before navigation.
        /// </summary>
        public DelegateCommand<bool?> FetchDatalogFromDeviceCommand { get; set; }

        /// <summary>
        /// Filled only by the ShowLastDataLogEvent handler, which clears it first so logs never
        /// accumulate across events.
        /// </summary>
        public ObservableCollection<DataLog> DataLogList { get; } = new ObservableCollection<DataLog>();

        #endregion

        #region Implement Abstract Methods.

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            FetchDatalogFromDeviceCommand.Execute(true);

        }

        protected override void DefineEvents()
        {
            base.DefineEvents();

            RegisterEvent(EventAggregator.GetEvent<ShowLastDataLogEvent>().Subscribe(async (args) =>
            {
                // The event is shared by all viewports, so each one ignores events that carry
                // another device's Id.
                if (args.Id != Id) return;

                DataLogList.Clear();
                var logCollection = DeviceWrapper?.GetDataLogs();
                // With no wrapper or no logs, the list stays empty and the current grid is left as
                // it was.
                if (logCollection == null) return;

                DataLogList.AddRange(logCollection);
                // Only the newest log is shown; the records of its sections are concatenated in
                // section order.
                var lastLog = DataLogList.LastOrDefault();
                if (lastLog != null)
                    await InitializeAndLoadDataAsync(lastLog.Sections.SelectMany(section => section.Records).ToArray());

            }, ThreadOption.UIThread));
        }
        protected override void DefineCommands()
        {
            base.DefineCommands();

           
            FetchDatalogFromDeviceCommand = new DelegateCommand<bool?>
                  (
                      async isSilent =>
                      {
                          // Raised before the await and cleared in finally, so a failed read
                          // cannot leave the flag set; the can-execute predicate reads it.
                          IsModbusOperationInProgress = true;
                          try
                          {
                              // Without a wrapper this awaits a completed task and does nothing;
                              // the MinValue to MaxValue range requests every stored log.
                              await (DeviceWrapper?.FetchDatalogFromDeviceAsync(Id,DateTime.MinValue,DateTime.MaxValue) ?? Task.CompletedTask);
                          }
                          catch (Exception e)
                          {
                              LoggerService.LogError(e, "Fetching the data logs of device {Id} failed", Id);
                              await DialogService.ShowErrorAsync($"The data logs could not be read from the meter: {e.Message}");
                          }
                          finally
                          {
                              IsModbusOperationInProgress = false;
                          }
                      },
                      _ => IsModbusOperationInProgress == false
                  );
            CommandsList.Add(FetchDatalogFromDeviceCommand);

        }
        #endregion

        /// <summary>
        /// Builds a complete table off the UI thread before publishing it; the input is
        /// materialized once so it is not enumerated twice.
        /// </summary>
        private async Task TransformDataLogRecordsAsync(IEnumerable<DataLogRecord> dataLogRecords)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("RecordDateTime", typeof(string));

            var records = dataLogRecords.ToArray();

            // Columns follow first appearance: records with fields A,B and B,C give
            // RecordDateTime, A, B, C. Null names are dropped.
            var uniqueColumns = records.SelectMany(record => record.StableFields.Concat(record.DynamicFields))
                .Select(logValue => logValue.ParameterName)
                .Distinct()
                .Where(l => l != null);

            foreach (var column in uniqueColumns)
            {
                // DataTable column names compare case-insensitively, so names that Distinct keeps
                // apart, like "Volt" and "volt", would clash on Add without this check.
                if (!dataTable.Columns.Contains(column))
                {
                    dataTable.Columns.Add(column, typeof(string));
                }
            }

            // Offload heavy lifting to background thread
            await Task.Run(() =>
            {
                // The table is not yet bound to the view, so filling it on a worker thread touches
                // nothing the UI is reading.
                foreach (var record in records)
                {
                    var row = dataTable.NewRow();
                    row["RecordDateTime"] = record.RecordDateTime.ToString(CultureInfo.InvariantCulture);

                    foreach (var logValue in record.StableFields.Concat(record.DynamicFields))
                    {
                        if (logValue.ParameterName == null) continue;
                        // A repeated name overwrites the earlier value, so a dynamic field beats a
                        // stable one; fields a record lacks stay DBNull.
                        row[logValue.ParameterName] = logValue.Value;
                    }

                    dataTable.Rows.Add(row);
                }
            });

            // Renaming runs after the rows are filled because the row indexers use the original
            // names; "Power 1-Cycle" becomes "Power \n1-Cycle", a two-line header.
            foreach (DataColumn column in dataTable.Columns)
            {
                if (column.ColumnName.Contains("1-Cycle"))
                {
                    column.ColumnName = column.ColumnName.Replace("1-Cycle", "\n1-Cycle");
                }
            }

            // Assign to bound property on UI thread
            Records = dataTable;
        }

        /// <summary>
        /// Asynchronously initializes the <see cref="Records"/> property with a pre-populated <see cref="DataTable"/>
        /// and loads data incrementally into the grid in the background.
        /// </summary>
        /// <param name="dataLogRecords">The collection of <see cref="DataLogRecord"/> objects to be preloaded into the grid.</param>
        /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
        public async Task InitializeAndLoadDataAsync(IEnumerable<DataLogRecord> dataLogRecords)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("RecordDateTime", typeof(string));

            // Same column rule as in TransformDataLogRecordsAsync; the records are enumerated
            // again when rows load, so callers pass an array.
            var uniqueColumns = dataLogRecords.ToArray()
                .SelectMany(record => record.StableFields.Concat(record.DynamicFields))
                .Select(logValue => logValue.ParameterName)
                .Distinct()
                .Where(l => l != null);

            foreach (var column in uniqueColumns)
            {
                if (!dataTable.Columns.Contains(column))
                {
                    dataTable.Columns.Add(column, typeof(string));
                }
            }

            // Publishing the empty table first lets the grid show headers at once while the rows
            // stream in.
            Records = dataTable;

            await LoadDataIncrementallyAsync(dataLogRecords);
        }

        private IEnumerable<IEnumerable<T>> Batch<T>(IEnumerable<T> items, int batchSize)
        {
            // Yields lists of batchSize items, with a shorter final one: 25 items in batches of 10
            // give 10, 10 and 5. Empty input yields nothing. A fresh list follows each yield, so a
            // batch already handed out never changes.
            var batch = new List<T>(batchSize);
            foreach (var item in items)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    yield return batch;
                    batch = new List<T>(batchSize);
                }
            }
            if (batch.Any())
            {
                yield return batch;
            }
        }

        /// <summary>
        /// Loads data incrementally into the <see cref="Records"/> property in a background thread,
        /// processing and adding data in small batches to ensure smooth performance.
        /// </summary>
        /// <param name="dataLogRecords">The collection of <see cref="DataLogRecord"/> objects to be loaded into the grid.</param>
        /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
        /// <remarks>
        /// This method processes the data in small batches (10 rows) and updates the UI on the 
        /// dispatcher thread after each batch is completed. This ensures that the UI remains responsive 
        /// during the loading process.
        /// </remarks>
        private async Task LoadDataIncrementallyAsync(IEnumerable<DataLogRecord> dataLogRecords)
        {
            // Batch is lazy, so the batches are cut on the worker thread as the loop advances.
            var batches = Batch(dataLogRecords, 10);
            await Task.Run(() =>
            {
                foreach (var batch in batches)
                {
                    // Invoke blocks the worker until the batch is on the table, because a bound
                    // DataTable must be changed on the dispatcher thread. The UI thread gets a
                    // turn between batches.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        foreach (var record in batch)
                        {
                            // Rows go into whatever table Records holds when each batch runs, and
                            // each row is indexed by the column names set up in
                            // InitializeAndLoadDataAsync.
                            var row = Records.NewRow();
                            row["RecordDateTime"] = record.RecordDateTime.ToString(CultureInfo.InvariantCulture);

                            foreach (var logValue in record.StableFields.Concat(record.DynamicFields))
                            {
                                if (logValue.ParameterName == null) continue;
                                row[logValue.ParameterName] = logValue.Value;
                            }

                            Records.Rows.Add(row);
                        }
                    });
                }
            });
        }
    }
}
