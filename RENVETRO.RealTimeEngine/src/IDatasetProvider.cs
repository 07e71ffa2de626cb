using RENVETRO.DataModels.DB;

namespace RENVETRO.RealTimeEngine;

/// <summary>
/// In-memory dataset catalogue for monitoring UI and real-time polling startup.
/// </summary>
public interface IDatasetProvider
{
    /// <summary>
    /// Returns the whole in-memory catalogue held by the provider.
    /// </summary>
    IReadOnlyList<DatasetDefinition> GetDatasets();

    /// <summary>Resolves a dataset by name, or <c>null</c> when unknown.</summary>
    DatasetDefinition? GetDataset(string datasetName);

    /// <summary>
    /// Names of built-in datasets, kept as a set for membership checks.
    /// </summary>
    IReadOnlySet<string> GetBuiltInDatasetNames();

    /// <summary>Resolves parameter ids for a dataset against the device parameter catalogue.</summary>
    IReadOnlyList<Parameter> ResolveParameters(string datasetName, string modelName);

    /// <summary>
    /// Resolves each dataset parameter id against the connected model using model-scoped parameter records.
    /// </summary>
    IReadOnlyList<DatasetParameterResolution> ResolveDatasetForModel(string datasetName, string modelName);

    /// <summary>Reloads user dataset files from disk into the runtime cache.</summary>
    void Reload();
}
