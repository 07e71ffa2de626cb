using Prism.Events;
using Prism.Ioc;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.ModbusService;
using RENVETRO.Modules.Demo.Events;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.DataService;
using Utils;

namespace RENVETRO.Modules.Demo.ViewModels;

/// <summary>
/// The device a page shows: loaded from the repository, reached with the connection settings kept in its config
/// values (as <see cref="IDeviceRepository.CreateNewDevice"/> stores them).
/// </summary>
public class DeviceWrapper(int id, IDeviceRepository deviceRepository, IConfigProvider configProvider)
{
    public int Id { get; } = id;

    /// <summary>
    /// Null until <see cref="LoadAsync"/>, and for an unknown id.
    /// </summary>
    public Device? Device { get; private set; }

    public async Task<Device?> LoadAsync() => Device = await deviceRepository.GetByIdAsync(Id);

    /// <summary>
    /// The link type and settings of the loaded device.
    /// </summary>
    public (CommunicationParameters Parameters, CommunicationTypes Type) GetCommunication()
    {
        var device = Device ?? throw new InvalidOperationException($"Device {Id} is not loaded.");
        var endpoint = configProvider.GetEndpointParameters(device.Model);
        string? Value(Parameter? parameter) => parameter is null ? null : device.GetConfigValueByParameterData(parameter)?.Value;

        if (!Enum.TryParse(Value(endpoint.CommunicationTypeExactName), out CommunicationTypes type))
            throw new InvalidOperationException($"Device {device.Name} has no communication type.");
        var parameters = new CommunicationParameters
        {
            ModelName = device.Model,
            TcpAddress = Value(endpoint.TcpAddressExactName),
            Port = Value(endpoint.TcpPortExactName),
            DeviceConnectionId = byte.TryParse(Value(endpoint.DeviceIdExactName), out var unit) ? unit : null,
            PortName = Value(endpoint.PortNameExactName),
            BaudRate = int.TryParse(Value(endpoint.BaudRateExactName), out var baudRate) ? (BaudRates)baudRate : null,
            DataFormat = int.TryParse(Value(endpoint.DataFormatName), out var dataFormat) ? (DataFormats)dataFormat : null,
            CtsMode = Value(endpoint.CtsModeExactName) == "1",
            RtsMode = Value(endpoint.RtsModeExactName) == "1"
        };
        return (parameters, type);
    }

    /// <summary>
    /// The data logs kept with the device.
    /// </summary>
    public IEnumerable<DataLog> GetDataLogs() => Device?.Data?.DataLogs ?? [];

    /// <summary>
    /// Reads each data log of the device's model (the catalogue's DataLogNames) with its records in the time range from
    /// the meter, keeps them with the device in place of the kept logs of the same names and then publishes
    /// <see cref="ShowLastDataLogEvent"/> for the device.
    /// </summary>
    public async Task FetchDatalogFromDeviceAsync(int id, DateTime start, DateTime end)
    {
        var device = Device ?? await LoadAsync() ?? throw new InvalidOperationException($"Device {Id} is not in the database.");
        var (parameters, type) = GetCommunication();
        var dataLogProvider = ContainerLocator.Container.Resolve<DataLogProvider>();
        var model = configProvider.First(m => string.Equals(m.Name, device.Model, StringComparison.OrdinalIgnoreCase));
        device.Data ??= new Data();
        device.Data.DataLogs ??= [];
        foreach (var dataLogNumber in model.DataLogNames.Keys)
        {
            var dataLog = await dataLogProvider.GetDataLogAsync(parameters, type, dataLogNumber, start, end);
            device.Data.DataLogs.RemoveAll(kept => kept.Name == dataLog.Name);
            device.Data.DataLogs.Add(dataLog);
        }
        await deviceRepository.SaveAsync();
        ContainerLocator.Container.Resolve<IEventAggregator>().GetEvent<ShowLastDataLogEvent>().Publish(new ShowLastDataLogEventArgs(id));
    }
}
