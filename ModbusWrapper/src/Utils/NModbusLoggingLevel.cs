namespace ModbusWrapper.Utils
{
    /// <summary>
    /// Levels rise with severity, so a threshold comparison keeps the level and everything above
    /// it.
    /// </summary>
    public enum NModbusLoggingLevel
    {
        Trace=0,
        Debug=1,
        Information=2,
        Warning=3,
        Error=4,
        Critical=5,
        /// <summary>
        /// Above every level: nothing is logged.
        /// </summary>
        None=6,
        Off=None
    }
}
