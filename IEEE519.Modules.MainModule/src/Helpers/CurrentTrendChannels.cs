using System.Collections.Generic;

namespace IEEE519.Modules.MainModule.Helpers
{
	/// <summary>
		/// Структура для хранения каналов тренда тока
		/// </summary>
		public sealed record CurrentTrendChannels(List<TrendDataPoint> I1, List<TrendDataPoint> I2, List<TrendDataPoint> I3);
}
