/*
 * Lists the six trend channels, V1 to V3 and I1 to I3.
 */
namespace IEEE519.Modules.MainModule.ViewModels
{
	public enum TrendChannel
	{
		V1,
		V2,
		V3,
		I1,
		I2,
		I3
	}
}
