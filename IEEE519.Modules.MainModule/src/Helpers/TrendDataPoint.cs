using System;

namespace IEEE519.Modules.MainModule.Helpers
{
	/// <summary>
	/// Структура для хранения данных тренда
	/// </summary>
	public sealed record TrendDataPoint(DateTime RecordDateTime, string Value);
}
