/*
 * Read access to configuration organised by meter model. Enumerating the provider yields
 * MeterModel entries, and almost every lookup is keyed by a model name string, then narrowed by
 * view, chapter, parameter or function designator. Results include parameters, chapters, Modbus
 * functions and their options, endpoint communication parameters, forbidden register sets and data
 * log names. No call order between members is required by these signatures.
 */
using System.Collections.Generic;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.ConfigService.Dto;

namespace RENVETRO.Services.Interfaces.ConfigService;

public interface IConfigProvider : IEnumerable<MeterModel>
{
    bool IsReadOnly { get; }

    IEnumerable<string> GetViewParametersNamesList(string modelName, string viewName);

    string GetParameterType(string modelName, string viewName, string parameterName);

    Parameter GetParameterByName(string modelName, string parameterName);

    IEnumerable<ModbusFunctionOption> GetFunctionOptionsList(string functionDesignator, string modelName);

    /// <summary>
    /// Callers that omit the view get the chapters of the view named "Basic".
    /// </summary>
    IEnumerable<Chapter> GetViewChaptersList(string dbInstanceModel, string currentViewName = "Basic");

    IEnumerable<string> GetParametersNamesList(string modelName);

    string GetExactParameterName(string approximateName, string modelName);

    ConfigCommunicationParameters GetEndpointParameters(string modelName);

    /// <summary>
    /// A HashSet of register numbers, so callers can test any register address for membership
    /// directly.
    /// </summary>
    HashSet<ushort> GetForbiddenRegistersSet(string modelName);
    HashSet<string> GetModelsList();

    /// <summary>
    /// Each parameter comes paired with the chapter it was found in, which avoids a second lookup
    /// through GetChaptersWithParameter.
    /// </summary>
    IEnumerable<(Chapter chapter, Parameter parameter)> GetAllViewParametersWithChapter(string modelName,
        string viewName);
    string GetLogOperationIndex(string modelName, string operation);
    IEnumerable<Parameter> GetViewParameters(string modelName, string viewName);
    IEnumerable<Parameter> GetChapterParameters(string modelName, string viewName, string chapterName);
    /// <summary>
    /// Function options keyed by long value, mapped to their string text.
    /// </summary>
    IDictionary<long, string> GetFunctionAsDict(string functionDesignator, string modelName);
    HashSet<ViewFieldsCollection> GetViewList(string modelName);
    IEnumerable<string> GetChaptersBelonging2Parameter(string modelName, Parameter parameter);
    IEnumerable<Chapter> GetChaptersWithParameter(string modelName, Parameter parameter);
    IEnumerable<IEnumerable<Parameter>> GetAllDataLogSubChapters(string modelName, string viewName, string dataLogName);
    string GetDataLogName(string modelName, string dataLogNumber);
    HashSet<ModbusFunction> GetFunctions(string modelName);
    ModbusFunction GetFunction(string functionDesignator, string modelName);
}
