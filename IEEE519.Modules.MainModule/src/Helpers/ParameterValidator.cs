using System.Globalization;
using RENVETRO.DataModels.DB;
using Renvetro.Utils;

namespace IEEE519.Modules.MainModule.Helpers
{
	/// <summary>
	/// Checks the text typed for a parameter's value.
	/// </summary>
	internal static class ParameterValidator
	{
		/// <summary>
		/// The error for the text: not a number (current culture, as the value is parsed), or outside the
		/// parameter's range scaled by its unit; empty when valid or when there is no parameter.
		/// </summary>
		public static string? Validate(string? parameterName, ValidationTarget<Parameter> target, string? text)
		{
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
				return $"{parameterName}: a number is expected.";

			return Tools.GetValidationMessage(value, target.Value,
				(min, max) => $"{parameterName}: the value must be between {min} and {max}.");
		}
	}
}
