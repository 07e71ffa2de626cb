using System;
using MessagePack;

namespace RENVETRO.DataModels.DB;

public class DbBaseModel : IEquatable<DbBaseModel>
{
    /// <summary>
    ///     Уникальный идентификатор объекта
    /// </summary>
    [IgnoreMember]
    [System.Xml.Serialization.XmlIgnore]
    public virtual int Id { get; init; }

    public virtual bool Equals(DbBaseModel? other)
    {
        // A null is unequal; only the identifier is compared.
        return other is not null && other.Id == Id;
    }
}
