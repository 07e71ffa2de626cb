/*
 * Loads dataset definitions from JSON files, scanning the built-in roots first and then the
 * dynamic roots, and resolves each dataset's chapters against a model's RTDS parameter groups. The
 * loaded set is built once, lazily, behind the Lazy in _loadResult, and both resolve methods read
 * it through GetDataset and cache results per lowercased (dataset, model) pair. Reload swaps in a
 * fresh Lazy and empty caches under the same lock, so definitions and resolutions are rebuilt on
 * next use. ResolveParameters returns deduplicated Parameter objects, while ResolveDatasetForModel
 * returns one row per requested entry, including entries that did not match.
 */
using RENVETRO.DataModels.DB;
using Microsoft.Extensions.Logging;
using Renvetro.Utils.Attributes;
using System.Collections.Concurrent;
using RENVETRO.DataModels.Config;

namespace RENVETRO.RealTimeEngine
{
    public sealed class DatasetProvider : IDatasetProvider
    {
        /// <summary>
        /// Paths to scan for built-in dataset JSON, in priority order. The
        /// default is <c>T4Models/MeterMapping/Datasets</c> under the
        /// application base directory.
        /// </summary>
        public IReadOnlyList<string> BuiltInRoots { get; init; } = new[]
        {
            DefaultDatasetsPath()
        };

        /// <summary>
        /// Additional roots scanned after <see cref="BuiltInRoots"/>. On
        /// duplicate dataset names the earlier root wins. Empty by default.
        /// </summary>
        public IReadOnlyList<string> DynamicRoots { get; init; } = Array.Empty<string>();

        [Injectable]
        public required IParameterChapterFinder Finder { get; init; }

        [Injectable]
        public required ILogger Logger { get; init; }

        /// <summary>
        /// Guards creation and replacement of _loadResult and both caches; lookups in the caches
        /// themselves rely on ConcurrentDictionary and do not take this lock.
        /// </summary>
        private readonly object _stateLock = new();
        /// <summary>
        /// Null until first access; after that it holds the Lazy whose LoadDatasets result every
        /// Get and resolve call reads.
        /// </summary>
        private Lazy<LoadResult>? _loadResult;
        /// <summary>
        /// Cache for ResolveParameters; Reload replaces it with a new dictionary, which is why it
        /// is not readonly.
        /// </summary>
        private ConcurrentDictionary<(string Dataset, string Model),
            IReadOnlyList<Parameter>> _resolveCache = new();
        /// <summary>
        /// Cache for ResolveDatasetForModel, with the same lowercased keys and the same lifetime as
        /// _resolveCache.
        /// </summary>
        private ConcurrentDictionary<(string Dataset, string Model),
            IReadOnlyList<DatasetParameterResolution>> _resolveDetailCache = new();

        private Lazy<LoadResult> LoadedState
        {
            get
            {
                // Double-checked creation: once a Lazy exists, the fast path skips the lock, and
                // the re-check inside the lock stops two first callers from each creating one.
                if (_loadResult is not null) return _loadResult;
                lock (_stateLock)
                {
                    // Re-check inside lock
                    if (_loadResult is not null) return _loadResult;
                    // Creating the Lazy reads no files. Its default thread-safe mode runs
                    // LoadDatasets once, on the first Value read, even when callers race.
                    var lr = new Lazy<LoadResult>(LoadDatasets);
                    _loadResult = lr;
                    return lr;
                }
            }
        }

        public IReadOnlyList<DatasetDefinition> GetDatasets() => LoadedState.Value.Datasets;

        public IReadOnlySet<string> GetBuiltInDatasetNames() => LoadedState.Value.BuiltInNames;

        /// <summary>
        /// Definitions are matched case-insensitively, and the loader already rejects
        /// case-insensitive duplicates, so at most one can match. Returns null when the name is
        /// unknown.
        /// </summary>
        public DatasetDefinition? GetDataset(string datasetName)
        {
            return LoadedState.Value.Datasets
                .FirstOrDefault(d => string.Equals(d.Name, datasetName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Resolves a dataset's chapters against the model's RTDS groups into a
        /// deduplicated set of queryable, readable parameters.
        ///
        /// Cached per (dataset, model); the cache is invalidated explicitly
        /// via <see cref="Reload"/>.
        /// </summary>
        /// <remarks>
        /// The returned <see cref="IReadOnlyList{Parameter}"/> is the cached
        /// instance — Parameter values are shared across every call for the
        /// same (dataset, model) and must be treated as read-only.
        /// </remarks>
        public IReadOnlyList<Parameter> ResolveParameters(string datasetName, string modelName)
            => _resolveCache.GetOrAdd((datasetName.ToLowerInvariant(), modelName.ToLowerInvariant()),
                 _ => ResolveParametersCore(datasetName, modelName));

        /// <summary>
        /// Keys are lowercased, so ("Energy", "Meter1") and ("ENERGY", "meter1") share one entry.
        /// Under contention GetOrAdd may run the factory more than once but keeps one list. A
        /// factory that throws, as it does for an unknown dataset, caches nothing, so the next call
        /// throws again.
        /// </summary>
        public IReadOnlyList<DatasetParameterResolution> ResolveDatasetForModel(string datasetName, string modelName)
            => _resolveDetailCache.GetOrAdd((datasetName.ToLowerInvariant(), modelName.ToLowerInvariant()),
                 _ => ResolveDatasetForModelCore(datasetName, modelName));

        /// <summary>
        /// Loads nothing itself: the new Lazy defers file reading to the next access, and the empty
        /// caches force resolutions to be recomputed against the reloaded definitions.
        /// </summary>
        public void Reload()
        {
            lock (_stateLock)
            {
                _loadResult = new Lazy<LoadResult>(LoadDatasets);
                _resolveCache = new();
                _resolveDetailCache = new();
            }
            Logger.LogInformation("DatasetProvider cache invalidated; datasets will reload on next access.");
        }

        /// <summary>
        /// Resolved against the application base directory, not the current working directory.
        /// </summary>
        private static string DefaultDatasetsPath()
        {
            return Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "T4Models", "MeterMapping", "Datasets");
        }

        /// <summary>
        /// seenNames is shared across every root and compares case-insensitively. For example,
        /// "Energy" in a built-in root blocks "energy" in a dynamic root, and only "Energy" is
        /// recorded in builtInNames.
        /// </summary>
        private LoadResult LoadDatasets()
        {
            var validated = new List<DatasetDefinition>();
            var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var builtInNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var root in BuiltInRoots)
                ScanRoot(root, validated, seenNames, builtInNames);

            // Passing null keeps names from dynamic roots out of the built-in name set.
            foreach (var root in DynamicRoots)
                ScanRoot(root, validated, seenNames, recordAsBuiltIn: null);

            // Counts configured roots, including roots that were missing or held no JSON files.
            var totalRoots = BuiltInRoots.Count + DynamicRoots.Count;
            Logger.LogInformation(
                "Loaded {Count} dataset definition(s) across {RootCount} root(s)",
                validated.Count, totalRoots);

            return new LoadResult(validated, builtInNames);
        }

        /// <summary>
        /// Scans one root. Built-ins (paths in <see cref="BuiltInRoots"/>)
        /// pass a non-null <paramref name="recordAsBuiltIn"/> set so their
        /// names are reported by <see cref="GetBuiltInDatasetNames"/>.
        /// </summary>
        private void ScanRoot(
            string root,
            List<DatasetDefinition> validated,
            HashSet<string> seenNames,
            HashSet<string>? recordAsBuiltIn)
        {
            // A missing root is only logged, so loading continues with the remaining roots.
            if (!Directory.Exists(root))
            {
                Logger.LogWarning("Datasets directory not found: {Path}", root);
                return;
            }

            // Only top-level *.json files are read; subdirectories are not searched.
            var files = Directory.GetFiles(root, "*.json");
            if (files.Length == 0)
            {
                Logger.LogInformation("No dataset JSON files found in {Path}", root);
                return;
            }

            foreach (var file in files)
            {
                var def = DatasetJsonReader.TryReadFile(file, Logger);
                // A file the reader cannot turn into a definition is skipped, and no further log
                // entry is written here.
                if (def is null) continue;
                // The duplicate check runs before recording built-in names, so a skipped duplicate
                // never counts as built-in. Within one root, whichever file is read first keeps
                // the name.
                if (!seenNames.Add(def.Name))
                {
                    Logger.LogWarning(
                        "Duplicate dataset name '{Name}' in {File} — skipping (earlier root wins)",
                        def.Name, file);
                    continue;
                }
                recordAsBuiltIn?.Add(def.Name);
                validated.Add(def);
                Logger.LogInformation(
                    "Loaded dataset '{Name}' (depth={Depth}, chapters={ChapterCount}) from {File}",
                    def.Name, def.Depth, def.Chapters.Count, file);
            }
        }

        private IReadOnlyList<Parameter> ResolveParametersCore(string datasetName, string modelName)
        {
            // Throwing inside the cache factory means a missing dataset is never cached.
            var def = GetDataset(datasetName)
                ?? throw new InvalidOperationException($"Dataset '{datasetName}' not found.");

            // Duplicates by name dedupe; first-seen wins.
            var byName = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);

            // Chapters are processed in definition order, which decides which Parameter instance
            // survives the name dedupe below.
            foreach (var chapter in def.Chapters)
            {
                var chapterParams = Finder.GetRtdsGroupParameters(modelName, chapter.Chapter);
                // A null or empty group skips the chapter rather than failing the whole dataset.
                if (chapterParams is null || chapterParams.Count == 0)
                {
                    Logger.LogWarning(
                        "RTDS group '{Chapter}' resolves to no parameters for model '{Model}' — skipping chapter",
                        chapter.Chapter, modelName);
                    continue;
                }

                // Resolve only the explicitly listed ParameterIds for this chapter; if none are
                // listed the entire chapter group is resolved.
                IEnumerable<Parameter> resolved;
                // A null list means a wildcard. An empty non-null list requests nothing, so the
                // chapter falls through to the zero-result warning below.
                if (chapter.Parameters is null)
                {
                    resolved = chapterParams
                        .Where(p => p.Queryable && p.RW != ReadWrite.WriteOnly);
                }
                else
                {
                    var requestedIds = new HashSet<string>(chapter.Parameters, StringComparer.OrdinalIgnoreCase);
                    resolved = chapterParams
                        .Where(p => p.ParameterId is not null
                            && requestedIds.Contains(p.ParameterId)
                            && p.Queryable
                            && p.RW != ReadWrite.WriteOnly);

                    // foundIds ignores Queryable and RW, so an ID that exists but is write-only or
                    // not queryable gets no missing warning; the filter above silently drops it.
                    var foundIds = new HashSet<string>(
                        chapterParams.Where(p => p.ParameterId is not null).Select(p => p.ParameterId!),
                        StringComparer.OrdinalIgnoreCase);
                    foreach (var id in chapter.Parameters)
                    {
                        if (!foundIds.Contains(id))
                        {
                            Logger.LogWarning(
                                "ParameterId '{ParameterId}' missing from RTDS group '{Chapter}' for model '{Model}'",
                                id, chapter.Chapter, modelName);
                        }
                    }
                }

                // Materializes the deferred filter once, so the count check and the loop do not
                // evaluate it twice.
                var resolvedList = resolved.ToList();
                if (resolvedList.Count == 0)
                {
                    Logger.LogWarning(
                        "RTDS group '{Chapter}' resolved to zero queryable parameters for model '{Model}' — skipping chapter",
                        chapter.Chapter, modelName);
                    continue;
                }

                foreach (var p in resolvedList)
                {
                    // First seen wins. If chapters A and B both yield "Voltage", A's instance is
                    // kept and B's is ignored.
                    if (!byName.ContainsKey(p.ParameterName))
                        byName[p.ParameterName] = p;
                }
            }

            // The cache stores this wrapper, so every caller for the same key gets the same list.
            return byName.Values.ToList().AsReadOnly();
        }

        private IReadOnlyList<DatasetParameterResolution> ResolveDatasetForModelCore(
            string datasetName, string modelName)
        {
            var def = GetDataset(datasetName)
                ?? throw new InvalidOperationException($"Dataset '{datasetName}' not found.");

            var rows = new List<DatasetParameterResolution>();
            // Fetched once per call. A chapter's existence is checked against the whole taxonomy,
            // not against the model's parameters.
            var allGroups = Finder.GetRtdsGroups();

            foreach (var chapter in def.Chapters)
            {
                var chapterExistsInTaxonomy = allGroups.FirstOrDefault(
                    g => string.Equals(g.Name, chapter.Chapter, StringComparison.OrdinalIgnoreCase)) is not null;

                if (!chapterExistsInTaxonomy)
                {
                    // Unknown chapter: a wildcard contributes no rows; declared
                    // ParameterIds are preserved as Exists=false rows.
                    if (chapter.Parameters is null)
                    {
                        Logger.LogWarning(
                            "RTDS group '{Chapter}' not found in taxonomy — wildcard contributes no rows for model '{Model}'.",
                            chapter.Chapter, modelName);
                        continue;
                    }

                    // Each declared ID becomes a placeholder row that uses the ID as its name and
                    // has no Parameter.
                    foreach (var numericId in chapter.Parameters)
                        rows.Add(new DatasetParameterResolution(
                            chapter.Chapter,
                            ParameterId: numericId,
                            ParameterName: numericId,
                            Parameter: null,
                            Exists: false));
                    continue;
                }

                var chapterParams = Finder.GetRtdsGroupParameters(modelName, chapter.Chapter);
                // A later parameter with the same ID overwrites an earlier one, so the last one
                // wins here. Parameters with a null or empty ID cannot be found by ID.
                var byNumericId = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in chapterParams)
                {
                    if (string.IsNullOrEmpty(p.ParameterId)) continue;
                    byNumericId[p.ParameterId] = p;
                }

                // Wildcard rows are not deduplicated across chapters, unlike ResolveParameters,
                // and a wildcard that matches nothing adds no rows.
                if (chapter.Parameters is null)
                {
                    // Wildcard expansion — every queryable read parameter the
                    // taxonomy placed in this chapter for this model.
                    foreach (var p in chapterParams)
                    {
                        if (!p.Queryable) continue;
                        if (p.RW == ReadWrite.WriteOnly) continue;
                        if (string.IsNullOrEmpty(p.ParameterId)) continue;
                        rows.Add(new DatasetParameterResolution(
                            chapter.Chapter,
                            ParameterId: p.ParameterId,
                            ParameterName: p.ParameterName,
                            Parameter: p,
                            Exists: true));
                    }
                    continue;
                }

                // Yields exactly one row per requested ID. For example, with ["A1", "Z9"], where
                // only A1 is found, queryable and readable, A1 gets its parameter's name and
                // Exists true, while Z9 gets name "Z9", a null Parameter and Exists false.
                foreach (var numericId in chapter.Parameters)
                {
                    Parameter? hit = null;
                    // A parameter that is found but is not queryable, or is write-only, is
                    // reported the same as a missing one.
                    if (byNumericId.TryGetValue(numericId, out var p) && p.Queryable && p.RW != ReadWrite.WriteOnly)
                        hit = p;

                    rows.Add(new DatasetParameterResolution(
                        chapter.Chapter,
                        ParameterId: numericId,
                        ParameterName: hit?.ParameterName ?? numericId,
                        Parameter: hit,
                        Exists: hit is not null));
                }
            }

            return rows.AsReadOnly();
        }

        private sealed record LoadResult(
            IReadOnlyList<DatasetDefinition> Datasets,
            IReadOnlySet<string> BuiltInNames);
    }
}
