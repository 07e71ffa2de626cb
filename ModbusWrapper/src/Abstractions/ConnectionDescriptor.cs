namespace ModbusWrapper.Abstractions
{
    /// <summary>
    /// Names one device: the transport that reaches it, its Modbus device id, the reply timeout and, when
    /// known, its model. Two descriptors with the same values are equal.
    /// </summary>
    public sealed record ConnectionDescriptor
    {
        public byte DeviceId { get; init; }

        /// <summary>
        /// Reply timeout in milliseconds.
        /// </summary>
        public uint TimeoutMs { get; init; }

        public ITransportConfig Transport { get; init; }

        public string? ModelName { get; init; }

        /// <summary>
        /// The device's key: the transport's endpoint and the device id, e.g. "192.168.0.5:502:1" or
        /// "Serial:COM3:B19200:1".
        /// </summary>
        public override string ToString()
        {
            return $"{Transport}:{DeviceId}";
        }
    }
}
