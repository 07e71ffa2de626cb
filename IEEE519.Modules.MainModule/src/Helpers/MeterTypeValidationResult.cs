namespace IEEE519.Modules.MainModule.Helpers
{
	/// <summary>
	/// Global validation result for meter type.
	/// </summary>
	internal enum MeterTypeValidationResult
	{
		/// <summary>
		/// Observed meter type is supported.
		/// </summary>
		Success = 0,

		/// <summary>
		/// Meter type mismatch was detected, but validation is configured to ignore it.
		/// </summary>
		IgnoredMismatch = 1,

		/// <summary>
		/// Observed meter type is not supported.
		/// </summary>
		UnsupportedDevice = 2
	}
}
