using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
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
    /// Reading the data logs from the meter belongs to the data-log page, which is not in this build yet.
    /// </summary>
    public Task FetchDatalogFromDeviceAsync(int id, DateTime start, DateTime end)
        => throw new NotImplementedException("Reading data logs from the meter is not part of this build yet.");
}
