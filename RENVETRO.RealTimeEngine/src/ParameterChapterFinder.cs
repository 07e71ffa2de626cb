using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.ConfigService;

namespace RENVETRO.RealTimeEngine;

/// <summary>
/// <see cref="IParameterChapterFinder"/> over the meter catalogue. Chapters are those of every view of a model; the RTDS
/// groups are the chapters of the view <see cref="RtdsViewName"/>. Names and ids match ignoring case; an unknown model,
/// chapter or parameter gives an empty list, null, false, an empty chapter name, or the id itself as display name.
/// </summary>
public sealed class ParameterChapterFinder : IParameterChapterFinder
{
    /// <summary>The catalogue view whose chapters are the RTDS groups.</summary>
    public const string RtdsViewName = "RTDS";

    private readonly IConfigProvider _config;

    public ParameterChapterFinder(IConfigProvider config)
    {
        _config = config;
    }

    public string FindChapterNameByParameter(string modelName, string parameterName) =>
        FindParameter(modelName, parameterName)?.ChapterName ?? string.Empty;

    public Parameter? FindParameter(string modelName, string parameterName) =>
        _config.GetParameterByName(modelName, parameterName);

    public IReadOnlyList<string> GetAllChapterNames(string modelName) =>
        Chapters(modelName).Select(c => c.Name).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    public IReadOnlyList<Parameter> GetParametersForChapter(string modelName, string chapterName) =>
        Chapters(modelName).Where(c => SameName(c.Name, chapterName)).SelectMany(c => c.Parameters).ToList();

    public bool ParameterExistsForModel(string modelName, string parameterId) =>
        FindById(modelName, parameterId) is not null;

    public string GetParameterDisplayName(string modelName, string parameterId) =>
        FindById(modelName, parameterId)?.ParameterName ?? parameterId;

    /// <summary>
    /// The RTDS groups of every catalogue model, each name once, in catalogue order.
    /// </summary>
    public IReadOnlyList<RtdsGroup> GetRtdsGroups() =>
        _config.SelectMany(m => _config.GetViewChaptersList(m.Name, RtdsViewName) ?? [])
            .Select(c => c.Name)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(name => new RtdsGroup { Name = name })
            .ToList();

    public IReadOnlyList<Parameter> GetRtdsGroupParameters(string modelName, string groupName) =>
        _config.GetChapterParameters(modelName, RtdsViewName, groupName)?.ToList() ?? [];

    private IEnumerable<Chapter> Chapters(string modelName) =>
        _config.GetViewList(modelName)?.SelectMany(v => v.Chapters) ?? [];

    private Parameter? FindById(string modelName, string parameterId) =>
        Chapters(modelName).SelectMany(c => c.Parameters).FirstOrDefault(p => p.ParameterId is { } id && SameName(id, parameterId));

    private static bool SameName(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
