namespace RENVETRO.DataModels.DB;

/// <summary>
/// Data Registers readed from device configuration
/// </summary>
public class Data : DbBaseModel
{
    /// <summary>
    /// Logs read for this data record; may be null when not loaded.
    /// </summary>
    public virtual List<DataLog>? DataLogs { get; set; }

    public override string ToString()
    {
        return $"{Id}";
    }
}
