using System.Text.Json.Serialization;

namespace RENVETRO.DataModels.DB;

/// <summary>
/// Header details of one device log; properties marked JsonIgnore are left out of its JSON form, so
/// only Index, Name and MaxRecords round-trip.
/// </summary>
[Serializable]
public class DataLogInfo : DbBaseModel
{
    /// <summary>
    /// Index of the header in metering
    /// </summary>
    public long Index { get; set; }

    /// <summary>
    /// Name of the log, as described in NVRam
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Type of the log (event, load profile (can be others too), etc.)
    /// </summary>
    [JsonIgnore]
    public string LogType { get; set; } = string.Empty;

    #region information about full log

    /// <summary>
    /// If log is full, size is calculated on whole log, otherwise size is calculated on written records in log.
    /// </summary>
    [JsonIgnore]
    public double Size { get; set; }

    /// <summary>
    /// Number of sections in metering.
    /// Related to label - header_n_SectionsCount
    /// </summary>
    [JsonIgnore]
    public ulong Sections { get; set; }

    #endregion information about full log

    #region information about one section of the log

    /// <summary>
    /// maximum number of records in one logged section in metering.
    /// Related to label - header_n_LogSize
    /// </summary>
    public ulong MaxRecords { get; set; }

    /// <summary>
    /// length of one logged record in one logged section in metering.
    /// Related to label - header_n_RecordSize
    /// </summary>
    [JsonIgnore]
    public ulong RecordSize { get; set; }

    /// <summary>
    /// Number of parameters in one record of logged section in metering.
    /// Related to label - header_n_NumbOfParam
    /// </summary>
    [JsonIgnore]
    public ulong NumberOfParameters { get; set; }

    /// <summary>
    /// number of records which were logged and already evaluated.
    /// Related to label - header_n_LogReadOut
    /// </summary>
    [JsonIgnore]
    public ulong LoggedRecords { get; set; }

    #endregion information about one section of the log

    /// <summary>
    /// All counters default to zero; a null name or log type replaces the empty-string defaults, so
    /// both can be null after construction.
    /// </summary>
    public DataLogInfo(long index, string? name = null, string? logType = null, double size = 0,
        ulong sections = 0, ulong maxRecords = 0,
        ulong recordSize = 0, ulong numberOfParameters = 0, ulong loggedRecords = 0)
    {
        Index = index;
        Name = name;
        LogType = logType;
        Size = size;
        Sections = sections;
        MaxRecords = maxRecords;
        RecordSize = recordSize;
        NumberOfParameters = numberOfParameters;
        LoggedRecords = loggedRecords;
    }
}
