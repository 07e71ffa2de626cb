using System.Collections;

namespace RENVETRO.DataModels.DB;

/// <summary>
/// One section of a data log: the records read from it, enumerated in stored order.
/// </summary>
public class Section : DbBaseModel, IEnumerable<DataLogRecord>
{
    public virtual List<DataLogRecord> Records { get; set; } = [];

    public IEnumerator<DataLogRecord> GetEnumerator() => Records.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
