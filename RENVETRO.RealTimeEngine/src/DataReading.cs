namespace RENVETRO.RealTimeEngine
{
    /// <summary>
    /// Represents a single parameter reading.
    /// </summary>
    public sealed class ParameterReading
    {
        public required string ParameterName { get; init; }

        /// <summary>
        /// Starting register of the value on the device.
        /// </summary>
        public required long StartRegister { get; init; }

        /// <summary>
        /// The value is kept as text, so numeric formatting happens before it is stored here.
        /// </summary>
        public required string Value { get; init; }

        public required string Unit { get; init; }

        /// <summary>
        /// Optional ParameterId from the device schema; null when not known.
        /// </summary>
        public string? ParameterId { get; init; }
    }

    /// <summary>
    /// A dataset record — a timestamp-based snapshot with associated parameter readings.
    /// </summary>
    public sealed class DatasetRecord
    {
        public required DateTime Timestamp { get; init; }
        public required IReadOnlyList<ParameterReading> Values { get; init; }
    }

    /// <summary>
    /// The output of per-model dataset resolution: every wildcard / per-parameter
    /// entry from a dataset, expanded against one model's parameter groups.
    /// </summary>
    public sealed record DatasetParameterResolution(
        string Chapter,
        string ParameterId,
        string ParameterName,
        RENVETRO.DataModels.DB.Parameter? Parameter,
        bool Exists);

    /// <summary>
    /// A complete snapshot of parameter readings collected in a single polling cycle.
    /// </summary>
    public sealed class DatasetSnapshot
    {
        public required string DatasetName { get; init; }
        public required int DeviceId { get; init; }
        public required DateTime Timestamp { get; init; }
        /// <summary>
        /// Identifies the polling cycle that produced this snapshot.
        /// </summary>
        public required long SequenceNumber { get; init; }
        public required IReadOnlyList<DatasetRecord> Records { get; init; }
    }
}
