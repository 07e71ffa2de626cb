/*
 * Device file operations over a connection: delete a data-log file, clear a statistic counter, or
 * reset or set a data-log file position.
 */
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.DB;
using System.Security;

namespace RENVETRO.Services.Interfaces.Modbus;

public interface IFileOperationProvider
{
    /// <summary>
    /// Deleting and counter clearing take a SecureString password; the position calls take none.
    /// </summary>
    Task DeleteFileAsync(string dataLogNumber, ConnectionDescriptor descriptor, SecureString password, CancellationToken token = default);

    Task ClearCounterAsync(Parameter parameter, long statisticIndex, ConnectionDescriptor descriptor, SecureString password);

    Task ResetFilePositionAsync(string dataLogNumber, ConnectionDescriptor descriptor);

    Task SetFilePositionAsync(ushort recordNumber, string dataLogNumber, ConnectionDescriptor descriptor);
}
