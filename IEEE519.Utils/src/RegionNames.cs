/*
 * Holds the main region's name as one shared string constant.
 */
namespace IEEE519.Utils;

public static class RegionNames
{
    public const string MainRegion = "MainRegion";
}
