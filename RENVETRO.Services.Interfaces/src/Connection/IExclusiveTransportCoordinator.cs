/*
 * Grants an exclusive hold on a connection; disposing the returned handle releases it.
 */
using ModbusWrapper.Abstractions;

namespace RENVETRO.Services.Interfaces.Connection;

public interface IExclusiveTransportCoordinator
{
    Task<IAsyncDisposable> AcquireAsync(ConnectionDescriptor descriptor, CancellationToken token);
}
