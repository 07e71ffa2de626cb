/*
 * Contract for starting application shutdown with an exit code and reason, exposing a token and a
 * flag, and taking resources to dispose.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace IEEE519.Modules.MainModule.Services
{
	public interface IShutdownCoordinator
	{
		CancellationToken ShutdownToken { get; }

		bool IsShuttingDown { get; }

		void RegisterForDispose(IDisposable resource);

		void BeginShutdown(
			int exitCode = 0,
			string? reason = null,
			[CallerMemberName] string? callerMemberName = null,
			[CallerFilePath] string? callerFilePath = null);
	}
}
