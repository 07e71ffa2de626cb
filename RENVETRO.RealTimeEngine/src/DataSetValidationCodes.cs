/*
 * Holds the string codes that dataset validation can report, plus the cap on how many parameters
 * one dataset may hold.
 */
namespace RENVETRO.RealTimeEngine;

public static class DataSetValidationCodes
{
    public const int MaxParametersPerDataSet = 100;

    /// <summary>
    /// Each value comes from nameof, so it equals the constant's own identifier. Renaming a
    /// constant therefore also changes the string it carries.
    /// </summary>
    public const string NameEmpty = nameof(NameEmpty);
    public const string NameDuplicate = nameof(NameDuplicate);
    public const string DepthOutOfRange = nameof(DepthOutOfRange);
    public const string PollingIntervalTooLow = nameof(PollingIntervalTooLow);
    public const string NoChapters = nameof(NoChapters);
    public const string UnknownChapter = nameof(UnknownChapter);
    public const string UnknownParameter = nameof(UnknownParameter);
    public const string FilenameSlugCollision = nameof(FilenameSlugCollision);
    public const string TooManyParameters = nameof(TooManyParameters);
}
