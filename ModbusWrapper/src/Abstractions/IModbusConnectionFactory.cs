using System;
using System.Threading;
using System.Threading.Tasks;
using ModbusWrapper.Interfaces;
using Utils;

namespace ModbusWrapper.Abstractions
{
    /// <summary>
    /// Opens connections of one transport.
    /// </summary>
    public interface IModbusConnectionFactory
    {
        /// <summary>
        /// Opens a connection to the device the descriptor names; null when it cannot be had.
        /// </summary>
        Task<IModbusConnection?> CreateAsync(ConnectionDescriptor descriptor, CancellationToken token = default);

        /// <summary>
        /// Opens a connection from the older parameters, with the timeout in seconds.
        /// </summary>
        [Obsolete("Use CreateAsync(ConnectionDescriptor) instead")]
        Task<IModbusConnection?> CreateAsync(CommunicationParameters parameters, ushort timeout, CancellationToken token = default);
    }
}
