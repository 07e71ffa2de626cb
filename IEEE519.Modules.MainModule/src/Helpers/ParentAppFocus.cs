using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace IEEE519.Modules.MainModule.Helpers
{
	/// <summary>
	/// Gives the foreground back to the program that started the plug-in (Windows).
	/// </summary>
	internal static class ParentAppFocus
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct ProcessBasicInformation
		{
			public IntPtr ExitStatus;
			public IntPtr PebBaseAddress;
			public IntPtr AffinityMask;
			public IntPtr BasePriority;
			public IntPtr UniqueProcessId;
			public IntPtr InheritedFromUniqueProcessId;
		}

		[DllImport("ntdll.dll")]
		private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
			ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Brings the parent process's main window to the foreground; nothing when it has none. Throws when the
		/// parent process has ended.
		/// </summary>
		public static void RestoreToParentApp()
		{
			using var current = Process.GetCurrentProcess();
			var info = new ProcessBasicInformation();
			// Class 0 (ProcessBasicInformation) holds the parent's process id.
			if (NtQueryInformationProcess(current.Handle, 0, ref info, Marshal.SizeOf(info), out _) != 0)
				return;

			using var parent = Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32());
			if (parent.MainWindowHandle != IntPtr.Zero)
				SetForegroundWindow(parent.MainWindowHandle);
		}
	}
}
