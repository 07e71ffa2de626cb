/*
 * Reads the meter catalogue JSON once, in the constructor, and turns each model entry into a
 * MeterModel with its views, chapters, parameters and functions. The results go into two
 * dictionaries that ignore case: the listed models and the shared ones. Every lookup starts at
 * FindModel, which tries the listed models and then the shared ones, and usually goes on through
 * FindView or AllParameters. An unknown model, view, chapter or function therefore comes back as
 * null through the ?. chains and never throws. Enumeration and GetModelsList show only the listed
 * models. Nothing changes either dictionary after construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.ConfigService.Dto;

namespace RENVETRO.ConfigService
{
    /// <summary>
    /// The meter catalogue, read once from a JSON file. Names of models, views, chapters, parameters and functions
    /// match ignoring case; a lookup of a name the catalogue lacks gives null.
    /// </summary>
    public sealed class ConfigProvider : IConfigProvider
    {
        /// <summary>
        /// The catalogue file that ships beside the program.
        /// </summary>
        public const string CatalogueFileName = "MeterCatalogue.json";

        /// <summary>
        /// Disallow makes a JSON property with no matching member fail the whole load, so a
        /// misspelt key is an error and is not silently dropped. Comments and trailing commas are
        /// accepted. Enums must be written by name, because integer values are rejected.
        /// </summary>
        private static readonly JsonSerializerOptions SchemaOptions = new()
        {
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter(allowIntegerValues: false) }
        };

        /// <summary>
        /// Listed models, keyed by name ignoring case; only these are enumerated and returned by
        /// GetModelsList.
        /// </summary>
        private readonly Dictionary<string, MeterModel> _models;
        /// <summary>
        /// Shared models, reached only through FindModel after a miss in _models and never
        /// enumerated.
        /// </summary>
        private readonly Dictionary<string, MeterModel> _shared;

        /// <summary>
        /// Looks for the catalogue in the program's base directory, not in the current working
        /// directory.
        /// </summary>
        public ConfigProvider()
            : this(Path.Combine(AppContext.BaseDirectory, CatalogueFileName))
        {
        }

        /// <exception cref="ConfigSchemaException">The file is not a catalogue.</exception>
        public ConfigProvider(string catalogueFilePath)
        {
            // Only JSON and argument errors are wrapped below; I/O errors such as a missing file
            // pass through unchanged.
            try
            {
                // A file holding just the JSON literal null deserialises to null; turning that
                // into a JsonException gives it the same schema-error wrapping as any other bad
                // content.
                var file = JsonSerializer.Deserialize<CatalogueFile>(File.ReadAllText(catalogueFilePath), SchemaOptions)
                           ?? throw new JsonException("The catalogue is empty.");
                // ToDictionary throws ArgumentException when two names differ only in case, for
                // example "M1" and "m1", and ToModel throws JsonException on an unknown value
                // type; both end as a ConfigSchemaException.
                _models = file.Models.Select(ToModel).ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);
                _shared = file.Shared.Select(ToModel).ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception e) when (e is JsonException or ArgumentException)
            {
                // The inner exception is kept, so the original JSON path or duplicate key is still
                // available to the caller.
                throw new ConfigSchemaException($"{catalogueFilePath} is not a valid meter catalogue: {e.Message}", e);
            }
        }

        /// <summary>
        /// Always true, since no member adds, removes or replaces models.
        /// </summary>
        public bool IsReadOnly => true;

        /// <summary>
        /// Enumerates listed models only; a shared model is reachable by name but never appears
        /// here.
        /// </summary>
        public IEnumerator<MeterModel> GetEnumerator() => _models.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Names come in chapter order, so a parameter placed in two chapters of the view is listed
        /// twice.
        /// </summary>
        public IEnumerable<string> GetViewParametersNamesList(string modelName, string viewName) =>
            GetViewParameters(modelName, viewName)?.Select(p => p.ParameterName!);

        /// <summary>
        /// The parameter's meta type as the view shows it (e.g. "numeric" or a function designator).
        /// </summary>
        public string GetParameterType(string modelName, string viewName, string parameterName) =>
            GetViewParameters(modelName, viewName)?.FirstOrDefault(p => SameName(p.ParameterName, parameterName))?.DataMetaType;

        /// <summary>
        /// Searches every view and chapter of the model and returns the first match in view order,
        /// then chapter order.
        /// </summary>
        public Parameter GetParameterByName(string modelName, string parameterName) =>
            AllParameters(modelName)?.FirstOrDefault(p => SameName(p.ParameterName, parameterName));

        /// <summary>
        /// Null when either the model or the designator is unknown.
        /// </summary>
        public IEnumerable<ModbusFunctionOption> GetFunctionOptionsList(string functionDesignator, string modelName) =>
            GetFunction(functionDesignator, modelName)?.ModbusFunctionOptions;

        /// <summary>
        /// Null when the model is unknown or has no view of that name.
        /// </summary>
        public IEnumerable<Chapter> GetViewChaptersList(string dbInstanceModel, string currentViewName = "Basic") =>
            FindView(dbInstanceModel, currentViewName)?.Chapters;

        /// <summary>
        /// Duplicates across views and chapters are removed ignoring case, and the first spelling
        /// met is kept.
        /// </summary>
        public IEnumerable<string> GetParametersNamesList(string modelName) =>
            AllParameters(modelName)?.Select(p => p.ParameterName!).Distinct(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tries, in turn: the same name ignoring case; the same letters and digits (spaces and signs ignored); the one
        /// name whose letters and digits contain those of the given name. Null when none or several match.
        /// </summary>
        public string GetExactParameterName(string approximateName, string modelName)
        {
            // A null list means the model is unknown.
            var names = GetParametersNamesList(modelName)?.ToList();
            if (names is null || approximateName is null)
            {
                return null;
            }

            // For example, "TCP-Port" becomes "tcpport", which matches the catalogue name "TCP
            // port" at the second step.
            var loose = Loose(approximateName);
            var found = names.FirstOrDefault(n => SameName(n, approximateName))
                        ?? names.FirstOrDefault(n => Loose(n) == loose);
            if (found is not null)
            {
                return found;
            }

            // Two results are enough to tell one match from several. "port" is contained in both
            // "tcpport" and "serialport", so it gives null. A name with no letters or digits has
            // an empty loose form, which every name contains, so it resolves only when the model
            // has a single parameter.
            var containing = names.Where(n => Loose(n).Contains(loose)).Take(2).ToList();
            return containing.Count == 1 ? containing[0] : null;
        }

        /// <summary>
        /// The parameters under which a device's connection settings are stored.
        /// </summary>
        public ConfigCommunicationParameters GetEndpointParameters(string modelName) => new()
        {
            TcpAddressExactName = GetParameterByName(modelName, "TCP address"),
            TcpPortExactName = GetParameterByName(modelName, "TCP port"),
            DeviceIdExactName = GetParameterByName(modelName, "Device ID"),
            CommunicationTypeExactName = GetParameterByName(modelName, "Communication type"),
            PortNameExactName = GetParameterByName(modelName, "Serial port"),
            BaudRateExactName = GetParameterByName(modelName, "Baud rate"),
            DataFormatName = GetParameterByName(modelName, "Data format"),
            CtsModeExactName = GetParameterByName(modelName, "CTS mode"),
            RtsModeExactName = GetParameterByName(modelName, "RTS mode"),
            ModelNameParameterExactName = GetParameterByName(modelName, "Device model name")
        };

        /// <summary>
        /// A new set is built on every call, so a caller that changes it leaves the catalogue
        /// untouched.
        /// </summary>
        public HashSet<ushort> GetForbiddenRegistersSet(string modelName) =>
            FindModel(modelName) is { } model ? [.. model.ForbiddenRegisters] : null;

        /// <summary>
        /// Listed models only; shared models are left out.
        /// </summary>
        public HashSet<string> GetModelsList() => [.. _models.Values.Select(m => m.Name)];

        /// <summary>
        /// Each parameter is paired with the chapter that holds it, in chapter order.
        /// </summary>
        public IEnumerable<(Chapter chapter, Parameter parameter)> GetAllViewParametersWithChapter(string modelName,
            string viewName) =>
            FindView(modelName, viewName)?.Chapters.SelectMany(c => c.Parameters.Select(p => (c, p)));

        /// <summary>
        /// The null check comes before the lookup because a dictionary lookup with a null key
        /// throws.
        /// </summary>
        public string GetLogOperationIndex(string modelName, string operation) =>
            operation is not null ? FindModel(modelName)?.LogOperationIndexes.GetValueOrDefault(operation) : null;

        /// <summary>
        /// All the view's chapters flattened in order; duplicates are kept.
        /// </summary>
        public IEnumerable<Parameter> GetViewParameters(string modelName, string viewName) =>
            FindView(modelName, viewName)?.Chapters.SelectMany(c => c.Parameters);

        /// <summary>
        /// Takes the first chapter whose name matches ignoring case.
        /// </summary>
        public IEnumerable<Parameter> GetChapterParameters(string modelName, string viewName, string chapterName) =>
            FindView(modelName, viewName)?.Chapters.FirstOrDefault(c => SameName(c.Name, chapterName))?.Parameters;

        /// <summary>
        /// ToDictionary throws if two options of the function share an index.
        /// </summary>
        public IDictionary<long, string> GetFunctionAsDict(string functionDesignator, string modelName) =>
            GetFunction(functionDesignator, modelName)?.ModbusFunctionOptions.ToDictionary(o => o.FunctionItemIndex, o => o.Value);

        /// <summary>
        /// A fresh copy, as in GetForbiddenRegistersSet.
        /// </summary>
        public HashSet<ViewFieldsCollection> GetViewList(string modelName) =>
            FindModel(modelName) is { } model ? [.. model.Views] : null;

        /// <summary>
        /// A chapter name repeats if several views have a chapter of that name holding the
        /// parameter.
        /// </summary>
        public IEnumerable<string> GetChaptersBelonging2Parameter(string modelName, Parameter parameter) =>
            GetChaptersWithParameter(modelName, parameter)?.Select(c => c.Name);

        /// <summary>
        /// Chapters of every view of the model holding a parameter of the same name.
        /// </summary>
        public IEnumerable<Chapter> GetChaptersWithParameter(string modelName, Parameter parameter) =>
            FindModel(modelName)?.Views.SelectMany(v => v.Chapters)
                .Where(c => c.Parameters.Any(p => SameName(p.ParameterName, parameter?.ParameterName)));

        /// <summary>
        /// The parameters of each chapter of the view whose name begins with the data-log name.
        /// </summary>
        public IEnumerable<IEnumerable<Parameter>> GetAllDataLogSubChapters(string modelName, string viewName, string dataLogName) =>
            dataLogName is not null
                ? FindView(modelName, viewName)?.Chapters
                    .Where(c => c.Name.StartsWith(dataLogName, StringComparison.OrdinalIgnoreCase))
                    .Select(c => c.Parameters)
                : null;

        /// <summary>
        /// Guards against a null key in the same way as GetLogOperationIndex.
        /// </summary>
        public string GetDataLogName(string modelName, string dataLogNumber) =>
            dataLogNumber is not null ? FindModel(modelName)?.DataLogNames.GetValueOrDefault(dataLogNumber) : null;

        /// <summary>
        /// A fresh copy on each call.
        /// </summary>
        public HashSet<ModbusFunction> GetFunctions(string modelName) =>
            FindModel(modelName) is { } model ? [.. model.Functions] : null;

        /// <summary>
        /// The designator is matched ignoring case; the first match is returned.
        /// </summary>
        public ModbusFunction GetFunction(string functionDesignator, string modelName) =>
            FindModel(modelName)?.Functions.FirstOrDefault(f => SameName(f.Designator, functionDesignator));

        /// <summary>
        /// A listed model hides a shared model of the same name. A null name returns at once,
        /// because GetValueOrDefault throws on a null key.
        /// </summary>
        private MeterModel? FindModel(string? name) =>
            name is null ? null : _models.GetValueOrDefault(name) ?? _shared.GetValueOrDefault(name);

        /// <summary>
        /// Takes the first view of that name ignoring case; null when the model or the view is
        /// missing.
        /// </summary>
        private ViewFieldsCollection? FindView(string? modelName, string? viewName) =>
            FindModel(modelName)?.Views.FirstOrDefault(v => SameName(v.Name, viewName));

        /// <summary>
        /// Every parameter of every view and chapter of the model, in order and with repeats.
        /// </summary>
        private IEnumerable<Parameter>? AllParameters(string? modelName) =>
            FindModel(modelName)?.Views.SelectMany(v => v.Chapters).SelectMany(c => c.Parameters);

        /// <summary>
        /// Two nulls count as equal, so GetChaptersWithParameter with a null parameter finds
        /// parameters that have no name.
        /// </summary>
        private static bool SameName(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// For example, "Baud Rate (bps)" becomes "baudratebps".
        /// </summary>
        private static string Loose(string name) => new(name.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

        /// <summary>
        /// Builds every list eagerly with ToList, so later lookups walk plain lists and never run
        /// the projections again.
        /// </summary>
        private static MeterModel ToModel(ModelEntry m) => new()
        {
            Name = m.Name,
            ForbiddenRegisters = m.ForbiddenRegisters.ToHashSet(),
            Views = m.Views.Select(v => new ViewFieldsCollection
            {
                Name = v.Name,
                Chapters = v.Chapters.Select(c => new Chapter
                {
                    Name = c.Name,
                    Parameters = c.Parameters.Select(p => ToParameter(p, c.Name)).ToList()
                }).ToList()
            }).ToList(),
            Functions = m.Functions.Select(f => new ModbusFunction
            {
                Designator = f.Designator,
                ModbusFunctionOptions = f.Options.Select(o => new ModbusFunctionOption { FunctionItemIndex = o.Index, Value = o.Value }).ToList()
            }).ToList(),
            DataLogNames = m.DataLogNames,
            LogOperationIndexes = m.LogOperationIndexes
        };

        /// <summary>
        /// ValType must be a type name that Type.GetType resolves, such as "System.Int32". An
        /// unknown name throws JsonException, which fails the load as a schema error. A missing Min
        /// and a missing Max both become negative infinity.
        /// </summary>
        private static Parameter ToParameter(ParameterEntry p, string chapterName) =>
            new(p.Name,
                p.ValType,
                chapterName,
                Type.GetType(p.ValType, false) ?? throw new JsonException($"{p.Name}: unknown value type {p.ValType}."),
                p.MetaType,
                p.Options,
                p.RW,
                p.Queryable,
                p.Unit,
                null,
                p.Start,
                p.End,
                p.Min ?? double.NegativeInfinity,
                p.Max ?? double.NegativeInfinity)
            {
                ParameterId = p.Id
            };
    }
}
