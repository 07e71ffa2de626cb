/*
 * Models one logged record. Three numbers parsed from the incoming fields form its key, and every
 * other field goes into either a stable or a dynamic set of LogValue entries. Both sets are
 * persisted together as one MessagePack blob in DataBlob. They are unpacked lazily on first access
 * and packed again only when UpdateDataBlob is called, so a caller that changes fields must call
 * it before the record is saved. Equality, hashing and ordering use only the three key numbers,
 * ordering by time first and by sequence number last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using MessagePack;

namespace RENVETRO.DataModels.DB;

public class DataLogRecord : DbBaseModel, IEquatable<DataLogRecord>, IComparable<DataLogRecord>, IComparable
{
    #region UniqueFieldsProps

    /// <summary>
    /// These names are parsed into the key properties by the field constructor and are kept out of
    /// both field sets; they are matched ignoring case.
    /// </summary>
    public static readonly string[] UniqFieldsNames = { "Record sequence number", "Record time", "Record time2" };

    [NotMapped]
    public DateTime RecordDateTime
    {
        // RecordTimeFractionalSeconds is added as whole microseconds, because one tick is 100 ns.
        // For example, 60 seconds and a fraction of 500000 give one minute and half a second past
        // the Unix epoch, in UTC.
        get
        {
            var ts = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            ts = ts.AddSeconds(RecordTimeSeconds);
            return ts.AddTicks(RecordTimeFractionalSeconds * 10);
        }
        // The value is always derived from the two time numbers, so an assigned value is
        // discarded.
        init
        {
        }
    }

    public ushort RecordSequenceNumber { get; init; }

    public uint RecordTimeFractionalSeconds { get; init; }

    public uint RecordTimeSeconds { get; init; }

    #endregion

    #region FieldsPropsToBlob

    [NotMapped]
    public HashSet<LogValue> StableFields
    {
        // Reading or assigning either field set first unpacks the blob if that has not happened
        // yet, so a record loaded from storage exposes its fields lazily and keeps an assigned set.
        get
        {
            LoadFromBlobIfNeeded();
            // Never returns null: if there is no blob, or it cannot be unpacked, an empty set is
            // created and kept.
            return _stableFields ?? (_stableFields = new HashSet<LogValue>());
        }
        set { LoadFromBlobIfNeeded(); _stableFields = value; }
    }

    [NotMapped]
    public HashSet<LogValue> DynamicFields
    {
        get
        {
            LoadFromBlobIfNeeded();
            return _dynamicFields ?? (_dynamicFields = new HashSet<LogValue>());
        }
        set { LoadFromBlobIfNeeded(); _dynamicFields = value; }
    }

    /// <summary>
    /// These stay null until the blob is unpacked, a set is assigned, or a getter creates an empty
    /// one.
    /// </summary>
    private HashSet<LogValue>? _stableFields;
    private HashSet<LogValue>? _dynamicFields;
    /// <summary>
    /// Set only after a successful unpack, or by the field constructor. Once it is set, later
    /// assignments to DataBlob are not read back into the sets.
    /// </summary>
    private bool _blobLoaded;

    private void LoadFromBlobIfNeeded()
    {
        // The pattern covers both a null and an empty blob, and in either case the sets are left
        // as they are.
        if (_blobLoaded || DataBlob is not { Length: > 0 })
            return;
        try
        {
            // If unpacking fails, the flag stays false and the sets are untouched, so the next
            // access tries again.
            var container = MessagePackSerializer.Deserialize<DataBlobContainer>(DataBlob);
            _stableFields = container.StableFields.ToHashSet();
            _dynamicFields = container.DynamicFields.ToHashSet();
            _blobLoaded = true;
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public void UpdateDataBlob()
    {
        lock (_lock)
        {
            // The blob is loaded first so that untouched fields already stored are written
            // back rather than lost; a blob that cannot be unpacked is kept, not overwritten.
            LoadFromBlobIfNeeded();
            // Reached when a non-empty blob failed to unpack above.
            if (!_blobLoaded && DataBlob is { Length: > 0 })
                throw new InvalidOperationException("The record's stored fields cannot be read");
            // A set that was never created is written as an empty array.
            var container = new DataBlobContainer
            {
                StableFields = [.. _stableFields ?? []],
                DynamicFields = [.. _dynamicFields ?? []]
            };
            DataBlob = MessagePackSerializer.Serialize(container);
        }
    }

    #endregion

    #region ctors

    public DataLogRecord()
    {
    }

    public DataLogRecord(IEnumerable<LogValue> fields)
    {
        // Materialized once because the fields are searched three times and then filtered.
        var logValues = fields.ToArray();

        // All three key fields must be present and must parse, or the record is rejected. The
        // first field whose name matches, ignoring case, is used. For example, a sequence number
        // of "70000" does not fit a ushort, so an ArgumentException is thrown.
        if (!ushort.TryParse(logValues.FirstOrDefault(t =>
                    string.Equals(t.ParameterName, "Record sequence number", StringComparison.OrdinalIgnoreCase))
                ?.Value,
                out var recordSequenceNumber) ||
            !uint.TryParse(logValues.FirstOrDefault(t => string.Equals(t.ParameterName, "Record time",
                    StringComparison.OrdinalIgnoreCase))?.Value,
                out var recordTime) ||
            !uint.TryParse(logValues.FirstOrDefault(t => string.Equals(t.ParameterName, "Record time2",
                    StringComparison.OrdinalIgnoreCase))?.Value,
                out var recordTime2))
            throw new ArgumentException("Incorrect record");

        RecordSequenceNumber = recordSequenceNumber;
        RecordTimeSeconds = recordTime;
        RecordTimeFractionalSeconds = recordTime2;
        // Both sets start empty and are marked as loaded, so that the fields built here are never
        // replaced by a later blob read.
        _stableFields = [];
        _dynamicFields = [];
        _blobLoaded = true;

        // Every field except the three key fields is routed into one of the two sets. A field
        // equal to one already present (same parameter identifier, value equal ignoring case) is
        // not added again.
        foreach (var field in logValues.Where(field =>
                     UniqFieldsNames.All(fn => !string.Equals(field.ParameterName, fn,
                         StringComparison.OrdinalIgnoreCase))))
            AddOrUpdateField(field);
    }

    #endregion

    #region fields interface

    /// <summary>
    ///     Get event fields (not data fields)
    /// </summary>
    public IEnumerable<LogValue> GetAllFields()
    {
        // Stable fields come first, then dynamic ones. The concatenation is lazy and reads the
        // live sets.
        return StableFields != null && DynamicFields != null
            ? StableFields.Concat(DynamicFields)
            : throw new NullReferenceException("DataLogRecord is not correctly initialized");
    }

    public LogValue? GetLogValueByName(string name)
    {
        // Returns the first name match ignoring case, searching stable fields before dynamic ones,
        // or null if there is none.
        return GetAllFields().FirstOrDefault(cv => string.Equals(cv.ParameterName, name,
            StringComparison.OrdinalIgnoreCase));
    }

    public string? GetValueByParameterName(string name)
    {
        return GetLogValueByName(name)?.Value;
    }

    /// <summary>
    /// Headers and values come from the same sets, so while the sets are unchanged the n-th header
    /// belongs to the n-th value.
    /// </summary>
    public IEnumerable<string> GetHeaders()
    {
        return GetAllFields().Select(cv => cv.ParameterName);
    }

    public IEnumerable<string> GetAllValues()
    {
        return GetAllFields().Select(cv => cv.Value);
    }

    #endregion

    public override string ToString()
    {
        // For example, sequence 5 with stable values 1 and 2 and no dynamic values gives "5,
        // <time>, 1,2,".
        return
            $"{RecordSequenceNumber}, {RecordDateTime.ToString(CultureInfo.CurrentCulture)}, " +
            $"{string.Join(",", StableFields?.Select(cv => cv.Value) ?? [])}," +
            $"{string.Join(",", DynamicFields?.Select(v => v.Value) ?? [])}";
    }

    private void AddOrUpdateField(LogValue value)
    {
        // A name that starts with "Log" (checked with the current culture and case) puts the field
        // in the dynamic set; every other name, including an empty one, puts it in the stable set.
        if (value.ParameterName?.StartsWith("Log") ?? false)
            DynamicFields?.Add(value);
        else
            StableFields?.Add(value);
    }

    /// <summary>
    /// Looks first in the stable set, then in the dynamic set, ignoring case, and returns null if
    /// neither has the name.
    /// </summary>
    public LogValue? this[string headerName] =>
        (StableFields?.FirstOrDefault(lv =>
            StringComparer.OrdinalIgnoreCase.Equals(lv.ParameterName, headerName))) ??
        (DynamicFields?.FirstOrDefault(lv => StringComparer.OrdinalIgnoreCase.Equals(lv.ParameterName, headerName)));

    /// <summary>
    /// Holds the MessagePack form of both field sets. An empty array means no fields are stored.
    /// </summary>
    public byte[] DataBlob { get; set; } = Array.Empty<byte>();
    /// <summary>
    /// Taken only by UpdateDataBlob. The lazy loading in the getters runs without it.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Two nulls compare equal; a null and a record compare unequal.
    /// </summary>
    public static bool operator ==(DataLogRecord left, DataLogRecord right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(DataLogRecord left, DataLogRecord right)
    {
        return !Equals(left, right);
    }

    #region IEquatable<DataLogRecord>

    /// <summary>
    /// Only the three key numbers are compared. The field sets and Id play no part.
    /// </summary>
    public bool Equals(DataLogRecord? other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        return UnsafeEquals(other);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        return obj is DataLogRecord record && UnsafeEquals(record);
    }

    /// <summary>
    /// Combines the same three numbers that UnsafeEquals compares, so equal records hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = RecordSequenceNumber.GetHashCode();
            hashCode = (hashCode * 397) ^ (int)RecordTimeFractionalSeconds;
            hashCode = (hashCode * 397) ^ (int)RecordTimeSeconds;
            return hashCode;
        }
    }

    /// <summary>
    /// Used by the operators, where either side may be null.
    /// </summary>
    private static bool Equals(DataLogRecord? x, DataLogRecord? y)
    {
        if (x is null || y is null)
            return x is null && y is null;
        if (ReferenceEquals(x, y))
            return true;
        return x.UnsafeEquals(y);
    }

    private bool UnsafeEquals(DataLogRecord other)
    {
        return RecordSequenceNumber == other.RecordSequenceNumber &&
               RecordTimeFractionalSeconds == other.RecordTimeFractionalSeconds &&
               RecordTimeSeconds == other.RecordTimeSeconds;
    }

    #endregion

    #region Сравнение

    /// <summary>
    /// Comparer&lt;T&gt;.Default deals with nulls before calling CompareTo: a null sorts before any
    /// record, and two nulls are equal.
    /// </summary>
    public static bool operator <(DataLogRecord? left, DataLogRecord? right)
    {
        return Comparer<DataLogRecord>.Default.Compare(left, right) < 0;
    }

    public static bool operator >(DataLogRecord? left, DataLogRecord? right)
    {
        return Comparer<DataLogRecord>.Default.Compare(left, right) > 0;
    }

    public static bool operator <=(DataLogRecord? left, DataLogRecord? right)
    {
        return Comparer<DataLogRecord>.Default.Compare(left, right) <= 0;
    }

    public static bool operator >=(DataLogRecord? left, DataLogRecord? right)
    {
        return Comparer<DataLogRecord>.Default.Compare(left, right) >= 0;
    }

    #region IComparable<DataLogRecord>, IComparable

    /// <summary>
    /// Orders by whole seconds, then by the fraction, then by sequence number. For example, (10 s,
    /// 0, seq 9) sorts before (10 s, 5, seq 1). The argument must be non-null.
    /// </summary>
    public int CompareTo(DataLogRecord? other)
    {
        var compared = RecordTimeSeconds.CompareTo(other!.RecordTimeSeconds);
        if (compared != 0) return compared;
        compared = RecordTimeFractionalSeconds.CompareTo(other.RecordTimeFractionalSeconds);
        if (compared != 0) return compared;
        return RecordSequenceNumber.CompareTo(other.RecordSequenceNumber);
    }

    /// <summary>
    /// A null sorts after this record. Any object that is not a DataLogRecord throws an
    /// ArgumentException.
    /// </summary>
    public int CompareTo(object? obj)
    {
        if (ReferenceEquals(null, obj)) return 1;
        if (ReferenceEquals(this, obj)) return 0;
        return obj is DataLogRecord other
            ? CompareTo(other)
            : throw new ArgumentException("Object must be of type DataLogRecord");
    }

    #endregion

    #endregion
}
