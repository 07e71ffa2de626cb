// Stand-in for the NModbus package: its logging levels and loggers.
namespace NModbus
{
    public enum LoggingLevel
    {
        Trace = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }

    public interface IModbusLogger
    {
        void Log(LoggingLevel level, string message);

        bool ShouldLog(LoggingLevel level);
    }

    /// <summary>Logs nothing.</summary>
    public sealed class NullModbusLogger : IModbusLogger
    {
        public static readonly NullModbusLogger Instance = new NullModbusLogger();

        public void Log(LoggingLevel level, string message)
        {
        }

        public bool ShouldLog(LoggingLevel level) => false;
    }

    /// <summary>Writes messages of the given level and above to the console.</summary>
    public sealed class ConsoleModbusLogger : IModbusLogger
    {
        private readonly LoggingLevel _minimumLoggingLevel;

        public ConsoleModbusLogger(LoggingLevel minimumLoggingLevel)
        {
            _minimumLoggingLevel = minimumLoggingLevel;
        }

        public void Log(LoggingLevel level, string message)
        {
            if (ShouldLog(level))
            {
                Console.WriteLine($"{level}: {message}");
            }
        }

        public bool ShouldLog(LoggingLevel level) => level >= _minimumLoggingLevel;
    }
}
