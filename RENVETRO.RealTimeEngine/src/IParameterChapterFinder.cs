using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;

namespace RENVETRO.RealTimeEngine;

/// <summary>
/// Read-only parameter catalogue lookups used for dataset editing and real-time polling alignment.
/// </summary>
public interface IParameterChapterFinder
{
    /// <summary>
    /// Maps a parameter name on a given model to the name of the chapter that contains it.
    /// </summary>
    string FindChapterNameByParameter(string modelName, string parameterName);

    /// <summary>Locates a parameter row for the supplied SystemConfiguration.ModelName value.</summary>
    Parameter? FindParameter(string modelName, string parameterName);

    /// <summary>
    /// Every lookup below is scoped by model name, so the same parameter name can resolve
    /// differently per model.
    /// </summary>
    IReadOnlyList<string> GetAllChapterNames(string modelName);

    /// <summary>
    /// Lists the parameter rows of one chapter for the given model.
    /// </summary>
    IReadOnlyList<Parameter> GetParametersForChapter(string modelName, string chapterName);

    /// <summary>Returns <c>true</c> when a parameter id exists for the supplied model.</summary>
    bool ParameterExistsForModel(string modelName, string parameterId);

    /// <summary>Returns a display label for a parameter id on the supplied model.</summary>
    string GetParameterDisplayName(string modelName, string parameterId);

    /// <summary>Lists RTDS parameter groups for the active device, or empty when collapse is unavailable.</summary>
    IReadOnlyList<RtdsGroup> GetRtdsGroups();

    /// <summary>
    /// Returns parameter metadata for every row in an RTDS group, in ImportId order.
    /// Callers must validate that <paramref name="modelName"/> matches the active connection.
    /// </summary>
    IReadOnlyList<Parameter> GetRtdsGroupParameters(string modelName, string groupName);
}
