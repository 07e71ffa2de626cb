/*
 * Forwards file and counter operations to DataLogProvider, turning each ConnectionDescriptor into
 * communication parameters plus a communication type. Every method awaits the provider call and
 * adds no logic of its own, so errors from the provider reach the caller unchanged. The descriptor
 * is converted again on each call rather than once and stored.
 */
using System.Security;
using ModbusWrapper.Abstractions;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.Services.Interfaces.Modbus;

namespace RENVETRO.ModbusService;

public class FileOperationProvider : IFileOperationProvider
{
    private readonly DataLogProvider _dataLogProvider;

    public FileOperationProvider(DataLogProvider dataLogProvider)
    {
        _dataLogProvider = dataLogProvider;
    }

    /// <summary>
    /// The password is passed through as the same SecureString instance, and this class neither
    /// reads nor disposes it.
    /// </summary>
    public async Task DeleteFileAsync(string dataLogNumber, ConnectionDescriptor descriptor, SecureString password, CancellationToken token = default)
    {
        await _dataLogProvider.DeleteFileAsync(
            dataLogNumber,
            CommunicationParametersBridge.ToCommunicationParameters(descriptor),
            descriptor.GetCommunicationType(),
            password);
    }

    public async Task ClearCounterAsync(DataModels.DB.Parameter parameter, long statisticIndex, ConnectionDescriptor descriptor, SecureString password)
    {
        await _dataLogProvider.ClearCounterAsync(
            parameter,
            statisticIndex,
            CommunicationParametersBridge.ToCommunicationParameters(descriptor),
            descriptor.GetCommunicationType(),
            password);
    }

    /// <summary>
    /// Resetting and setting the file position take no password, unlike deleting a file or clearing
    /// a counter.
    /// </summary>
    public async Task ResetFilePositionAsync(string dataLogNumber, ConnectionDescriptor descriptor)
    {
        await _dataLogProvider.ResetFilePositionAsync(
            dataLogNumber,
            CommunicationParametersBridge.ToCommunicationParameters(descriptor),
            descriptor.GetCommunicationType());
    }

    public async Task SetFilePositionAsync(ushort recordNumber, string dataLogNumber, ConnectionDescriptor descriptor)
    {
        await _dataLogProvider.SetFilePositionAsync(
            recordNumber,
            dataLogNumber,
            CommunicationParametersBridge.ToCommunicationParameters(descriptor),
            descriptor.GetCommunicationType(),
            0);
    }
}
