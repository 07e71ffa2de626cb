/*
 * Computes week start and end times for a chosen first weekday, and reads that weekday from a list
 * of config values.
 */
using System;
using System.Collections.Generic;
using RENVETRO.DataModels.DB;

namespace IEEE519.Modules.MainModule.Helpers
{
	/// <summary>
	/// Универсальный сервис расчета границ недели по первому дню недели.
	/// </summary>
	internal static class WeekBoundary
	{
		public static DateTime? StartOfWeek(DateTime? date, DayOfWeek firstDay)
		{
			if (!date.HasValue)
			{
				return null;
			}

			DateTime value = date.Value;
			// Counts days back to the week start, always 0 to 6; with a Monday start and a
			// Wednesday date, (3 - 1 + 7) % 7 gives 2.
			int daysBack = ((int)value.DayOfWeek - (int)firstDay + 7) % 7;
			return value.Date.AddDays(-daysBack);
		}

		public static DateTime? EndOfWeek(DateTime? date, DayOfWeek firstDay)
		{
			DateTime? start = StartOfWeek(date, firstDay);
			// The end is one tick before the next week starts.
			return start?.AddDays(7).AddTicks(-1);
		}

		public static DayOfWeek? ExtractFirstDayOfWeek(IEnumerable<ConfigValue?>? configValues)
		{
			if (configValues == null)
			{
				return null;
			}

			foreach (ConfigValue? item in configValues)
			{
				if (item?.ParameterName != "First day of the week")
				{
					continue;
				}

				// Only the first matching entry counts, and an invalid value gives null even if
				// later entries are valid.
				if (string.IsNullOrWhiteSpace(item.Value)
					|| !ushort.TryParse(item.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out ushort raw)
					|| raw < 1 || raw > 7)
				{
					return null;
				}

				// Stored values 1 to 7 map to Sunday through Saturday.
				return (DayOfWeek)(raw - 1);
			}

			return null;
		}
	}
}
