/*
 * Describes one device parameter: its name, value type, register span, access mode, unit, range
 * and related metadata. It is serialized under MessagePack keys, and its range is also written to
 * JSON as an object. Identity comes from hashes rather than Id: a similarity hash folds in the
 * general properties, and the full hash adds the chapter name. Both hashes are cached when the
 * parameter is built through a constructor with arguments. Two parameters are equal when their
 * full hashes match and their names match ignoring case, so PointId and ParameterId play no part
 * in equality.
 */
using System;
using System.Globalization;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using MessagePack;
using RENVETRO.DataModels.Config;

namespace RENVETRO.DataModels.DB
{
    [MessagePackObject]
    public class Parameter : DbBaseModel, IEquatable<Parameter>
    {
        /// <summary>
        /// Cached hashes. Null after the parameterless constructor, so GetHashCode and
        /// GetSimilarityHashCode then recompute from the current properties on each call.
        /// </summary>
        private readonly int? _hash;
        private readonly int? _similarityHash;

        public Parameter()
        {
        }

        public Parameter(string parameterName,
            string parameterValType,
            string chapterName,
            Type? dbType,
            string dataMetaType,
            string options,
            ReadWrite rw,
            bool queryable,
            string unit,
            uint? pointId,
            long? startRegister,
            long? endRegister,
            double originalRangeMin,
            double originalRangeMax)
        {
            ParameterName = parameterName;
            ParameterValType = parameterValType;
            ChapterName = chapterName;
            DbType = dbType;
            DataMetaType = dataMetaType;
            Options = options;
            PointId = pointId;
            RW = rw;
            Queryable = queryable;
            Unit = unit;
            StartRegister = startRegister;
            EndRegister = endRegister;
            RangeMin = originalRangeMin;
            RangeMax = originalRangeMax;

            // similarity hash do not change
            _similarityHash = null;
            // Each cache is reset to null before computing, because the hash methods return a
            // cached value whenever one is present.
            _similarityHash = GetSimilarityHashCode();
            // hash code can change PointId and RW fields (EF, MsgPack)
            _hash = null;
            _hash = GetHashCode();
        }

        public Parameter(Parameter original,
            uint? pointId,
            long? startRegister,
            long? endRegister)
            : this(original.ParameterName,
                original.ParameterValType,
                original.ChapterName,
                original.DbType,
                original.DataMetaType,
                original.Options,
                original.RW,
                original.Queryable,
                original.Unit,
                original.PointId,
                original.StartRegister,
                original.EndRegister,
                original.RangeMin,
                original.RangeMax)
        {
            // The chained constructor has already cached hashes that include the original
            // registers. These are overridden here, so both caches are reset and recomputed from
            // the new registers. PointId does not enter either hash.
            StartRegister = startRegister;
            EndRegister = endRegister;
            PointId = pointId;

            // similarity hash do not change
            _similarityHash = null;
            _similarityHash = GetSimilarityHashCode();
            // hash code can change PointId and RW fields (EF, MsgPack)
            _hash = null;
            _hash = GetHashCode();
        }

        #region Included fields

        /// <summary>
        /// Parameter name.
        /// The uniqueness of the field case-insensitive
        /// </summary>
        [Key(0)]
        public virtual string? ParameterName { get; init; }

        /// <summary>
        /// Value type of a parameter
        /// </summary>
        [Key(1)]
        public virtual string? ParameterValType { get; init; }

        /// <summary>
        /// Overall name of group of related set of parameters
        /// </summary>
        [Key(2)]
        public virtual string ChapterName { get; init; }

        /// <summary>
        /// Read-only / Write-only/ ReadWrite
        /// </summary>
        [Key(3)]
        public virtual ReadWrite RW { get; init; }

        /// <summary>
        /// The number of the start register
        /// </summary>
        [Key(4)]
        public virtual long? StartRegister { get; init; }

        /// <summary>
        /// The number of the end register.
        /// Required with RW.
        /// </summary>
        [Key(5)]
        public virtual long? EndRegister { get; init; }

        [Key(6)]
        public virtual bool Queryable { get; init; }

        [Key(7)]
        public virtual string? Unit { get; init; }

        #endregion

        /// <summary>
        /// CLR or special value type of field
        /// </summary>
        [IgnoreMember]
        [NotMapped]
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public virtual Type? DbType { get; set; }

        [Key(8)]
        [JsonPropertyName("DbType")]
        [System.Xml.Serialization.XmlElement("DbType")]
        public virtual string? TypeName
        {
            get => DbType?.FullName;
            // A null name clears DbType. A name that Type.GetType cannot resolve also leaves
            // DbType null.
            set => DbType = value is null ? null : Type.GetType(value);
        }

        /// <summary>
        /// Defines custom type to be deserialized from regular string in target DataLogRecord class
        /// (e.x. ScpTime for "Record time" field)
        /// </summary>
        [Key(9)]
        public virtual string? DataMetaType { get; init; }

        [Key(10)]
        public virtual string? Options { get; init; }

        /// <summary>
        /// Identifier of Point data
        /// </summary>
        [Key(11)]
        public virtual uint? PointId { get; init; }

        /// <summary>
        /// The catalogue's id of the parameter, by which datasets name it (compared ignoring case).
        /// </summary>
        [Key(12)]
        [NotMapped]
        public virtual string? ParameterId { get; init; }

        [Key(13)]
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public virtual double RangeMin { get; set; }

        [Key(14)]
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public virtual double RangeMax { get; set; }

        [IgnoreMember]
        [JsonIgnore]
        [NotMapped]
        public (double, double) Range
        {
            get => (RangeMin, RangeMax);
            set
            {
                RangeMin = value.Item1;
                RangeMax = value.Item2;
            }
        }

        [IgnoreMember]
        [JsonPropertyName("Range")]
        [System.Xml.Serialization.XmlIgnore]
        [NotMapped]
        public object JsonRange
        {
            // Written as an object with "min" and "max", for example {"min": 0, "max": 10}.
            get => new { min = RangeMin, max = RangeMax };
            set
            {
                // Only a JsonElement is accepted. Both bounds must be present and must parse as
                // invariant floating-point text, or the range stays unchanged.
                if (value is not System.Text.Json.JsonElement jsonElement)
                    return;

                if (jsonElement.TryGetProperty("min", out var minElement)
                    && jsonElement.TryGetProperty("max", out var maxElement)
                    && double.TryParse(minElement.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var min)
                    && double.TryParse(maxElement.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var max))
                {
                    RangeMin = min;
                    RangeMax = max;
                }
            }
        }

        public override string ToString()
        {
            // For example, PointId 255 shows as "0xFF" and registers 100 to 101 show as "100-101".
            // Equal bounds show only the start.
            string pointInfo = PointId.HasValue ? $"0x{PointId.GetValueOrDefault():X}" : "---";
            string regInfo =
                $"{StartRegister}{(StartRegister != EndRegister ? $"-{EndRegister}" : string.Empty)}";
            return ParameterName + " | " + regInfo + " | " + pointInfo + " | " + ParameterValType + " | " + ChapterName;
        }

        #region IEquatable<Parameter>

        private static bool Equals(Parameter? x, Parameter? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(null, x)) return false;
            if (ReferenceEquals(null, y)) return false;
            // Equal full hashes are required, and the name is then compared ignoring case.
            return x.GetHashCode() == y.GetHashCode()
                   && string.Equals(x.ParameterName, y.ParameterName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Considers equal by hash
        /// </summary>
        public bool Equals(Parameter? other)
        {
            return Equals(this, other);
        }

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            // Matches only another Parameter, using the same hash-and-name rule.
            return obj is Parameter other && Equals(this, other);
        }

        [IgnoreMember]
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        [NotMapped]
        public int UniqueIdentifier
        {
            // The full hash, so parameters that are equal share it.
            get => GetHashCode();
            init { }
        }

        /// <summary>
        /// Identifies similar parameters, comparing general properties
        /// </summary>
        [IgnoreMember]
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        [NotMapped]
        public int SimilarityIdentifier
        {
            get => GetSimilarityHashCode();
            init { }
        }

        /// <summary>
        /// Slightly faster than regular to calculate
        /// </summary>
        private int GetSimilarityHashCode()
        {
            if (_similarityHash.HasValue) return _similarityHash.Value;

            // Folds in, in order, name, value type, access mode, both registers, queryable flag,
            // unit, DbType name, meta type, options and both range bounds. Name, value type, unit
            // and options are hashed ignoring case; the type name and meta type keep their case.
            // ChapterName, PointId and ParameterId are left out.
            return (((((((((((ParameterName != null
                                  ? StableHash(ParameterName, true)
                                  : 0) * 397
                              ^ (ParameterValType != null
                                  ? StableHash(ParameterValType, true)
                                  : 0)) * 397
                             ^ (int)RW) * 397
                            ^ StartRegister.GetHashCode()) * 397
                           ^ EndRegister.GetHashCode()) * 397
                          ^ Queryable.GetHashCode()) * 397
                         ^ (Unit != null ? StableHash(Unit, true) : 0)) * 397
                        ^ (DbType != null ? StableHash(DbType.FullName, false) : 0)) * 397
                       ^ (DataMetaType != null ? StableHash(DataMetaType, false) : 0)) * 397
                      ^ (Options != null ? StableHash(Options, true) : 0)) * 397
                     ^ RangeMin.GetHashCode()) * 397
                   ^ RangeMax.GetHashCode();
        }

        public sealed override int GetHashCode()
        {
            if (_hash.HasValue) return _hash.Value;
            // The chapter name is folded in with case kept.
            return GetSimilarityHashCode() * 397 ^ (ChapterName != null ? StableHash(ChapterName, false) : 0);
        }

        /// <summary>
        /// FNV-1a over the text's characters: the same in every process (string hash codes are not), as the stored
        /// UniqueIdentifier needs.
        /// </summary>
        private static int StableHash(string? text, bool ignoreCase)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (var c in text ?? string.Empty)
                {
                    // Ignoring case upper-cases each character with the invariant culture first,
                    // so "kw" and "KW" hash alike.
                    hash = (hash ^ (ignoreCase ? char.ToUpperInvariant(c) : c)) * 16777619;
                }
                return (int)hash;
            }
        }

        /// <summary>
        /// Uses the same rule as Equals. Two nulls are equal, and a null is unequal to any
        /// parameter.
        /// </summary>
        public static bool operator ==(Parameter left, Parameter right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Parameter left, Parameter right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
