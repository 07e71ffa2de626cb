using RENVETRO.DataModels.Config;

namespace RENVETRO.RealTimeEngine;

/// <summary>
/// Manages user-defined datasets: in-memory state, persistence, and validation.
/// </summary>
public interface IDataSetManagementService
{
    /// <summary>Lists every user dataset (excludes IEC61850 built-in datasets).</summary>
    IReadOnlyList<DatasetDefinition> LoadAll();

    /// <summary>Returns the user dataset with the given name, or <c>null</c> when not found or built-in.</summary>
    DatasetDefinition? GetByName(string name);

    /// <summary>Persists and caches a newly authored dataset definition.</summary>
    void Create(DatasetDefinition dataSet);

    /// <summary>Persists updates to an existing user dataset.</summary>
    void Update(DatasetDefinition dataSet);

    /// <summary>Removes a user dataset from memory and disk when present.</summary>
    void Delete(string name);

    /// <summary>Runs every structural rule against the given definition.</summary>
    DataSetValidationResult Validate(DatasetDefinition dataSet);
}
