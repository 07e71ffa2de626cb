namespace RENVETRO.DataModels.DB;

/// <summary>
/// One section of a data log: the records read from it.
/// </summary>
public class Section : DbBaseModel
{
    public virtual List<DataLogRecord> Records { get; set; } = [];
}
