namespace IEEE519.Modules.MainModule.Helpers
{
	/// <summary>
	/// Register addresses used by the IEEE 519 Setup expert tool.
	/// </summary>
	internal static class Ieee519SetupRegisters
	{
		/// <summary>
		/// Setup/config parameter name that stores running session snapshot.
		/// </summary>
		internal const string AdvancedSetupParameterName = "IEEE 519 Advanced Setup";
	}
}
