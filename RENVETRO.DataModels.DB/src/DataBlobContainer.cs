/*
 * Serializes stable and dynamic log values with MessagePack. The integer keys fix the field order,
 * and both lists start empty.
 */
using MessagePack;
using RENVETRO.DataModels.Config;

namespace RENVETRO.DataModels.DB;

[MessagePackObject]
public class DataBlobContainer
{
    [Key(0)] public List<LogValue> StableFields { get; set; } = new();
    [Key(1)] public List<LogValue> DynamicFields { get; set; } = new();
}
