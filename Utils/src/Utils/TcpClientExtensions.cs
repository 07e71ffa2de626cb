/*
 * Adds a connect overload with a timeout in seconds that races the client's own connect against a
 * delay. That delay ends only when a token linked to the caller's token is cancelled by the caller
 * or by the timer.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    public static class TcpClientExtensions
    {
        /// <summary>
        /// Timeout is in seconds; on timeout or cancellation the client is disposed before
        /// TimeoutException or OperationCanceledException is thrown.
        /// </summary>
        public static async Task ConnectAsync(this TcpClient client,
            string host,
            int port,
            ushort timeout,
            CancellationToken cancellationToken)
        {
            if (client is null)
            {
                throw new ArgumentNullException(nameof(client));
            }
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException(nameof(host));
            }
            if (port <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Seconds become milliseconds: 30 gives 30000, and even 65535 stays within int range.
            cts.CancelAfter(timeout * 1000);
            var connectTask = client.ConnectAsync(host, port);
            var completedTask = await Task.WhenAny(connectTask, Task.Delay(Timeout.Infinite, cts.Token)).ConfigureAwait(false);
            if (completedTask != connectTask)
            {
                client.Dispose();
                // Caller cancellation takes priority and surfaces as OperationCanceledException;
                // only a timer expiry produces TimeoutException.
                cancellationToken.ThrowIfCancellationRequested();
                throw new TimeoutException($"Connection to {host}:{port} timed out after {timeout} seconds.");
            }
            // Awaiting the finished connect task rethrows any connection error it ended with.
            await connectTask.ConfigureAwait(false);
        }
    }
}
