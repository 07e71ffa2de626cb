/*
 * A named database log holding its header info and sections. ToString gives the name and the
 * section count.
 */
namespace RENVETRO.DataModels.DB;
public class DataLog : DbBaseModel
{
    public DataLogInfo? Headers;

    public string Name { get; set; }

    public virtual List<Section> Sections { get; set; }

    public override string ToString()
    {
        return $"{Name} | {Sections.Count} sections";
    }
}
