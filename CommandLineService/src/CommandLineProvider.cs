/*
 * Reads the process command line, binds it to Options through the CommandLine parser and checks
 * protocol-specific rules before exposing the result. ParseCommandLine drives the flow. A
 * successful parse goes through SetOptions, which runs Validate and only then stores Options. A
 * failed parse goes to HandleParseError, which turns the first parser error into a
 * ConfigurationErrorsException. Options stays null until ParseCommandLine has run and validation
 * has passed, so callers must parse first.
 */
using CommandLine;
using System.Configuration;

namespace CommandLineService;

public class CommandLineProvider : ICommandLineProvider
{
    /// <summary>
    /// Kept in a field so the error handler can still reach the raw arguments after parsing.
    /// </summary>
    private string[] _commandLine;
    public Options Options { get; private set; }

    public void ParseCommandLine()
    {
        // With this setting, unknown switches are reported as UnknownOptionError instead of being
        // dropped silently.
        var parser = new Parser(config => config.IgnoreUnknownArguments = false);

        _commandLine = Environment.GetCommandLineArgs();

        // Skip(1) drops the executable path that GetCommandLineArgs puts first, and only one of
        // the two callbacks runs for a given parse.
        _ = parser.ParseArguments<Options>(_commandLine.Skip(1))
                .WithParsed(SetOptions)
                .WithNotParsed(HandleParseError);
    }

    private void HandleParseError(IEnumerable<Error> errors)
    {
        foreach (var error in errors)
        {
            // Only these six error kinds carry a usable name, and every other kind gets an empty
            // name in its message.
            var name = error is BadFormatConversionError badFormatError ? badFormatError.NameInfo.NameText
                    : error is BadFormatTokenError badTokenError ? badTokenError.Token
                    : error is MissingRequiredOptionError missingError ? missingError.NameInfo.NameText
                    : error is MissingValueOptionError missingValueError ? missingValueError.NameInfo.NameText
                    : error is RepeatedOptionError repeatedError ? repeatedError.NameInfo.NameText
                    : error is UnknownOptionError unknownError ? unknownError.Token
                    : string.Empty;

            var msg = error.Tag switch
            {
                ErrorType.BadFormatConversionError => $"Error: Bad format conversion for '{name}'.",
                ErrorType.BadFormatTokenError => $"Error: Bad format token '{name}'.",
                ErrorType.BadVerbSelectedError => "Error: Invalid verb selected.",
                ErrorType.GroupOptionAmbiguityError => $"Error: Group option ambiguity for '{name}'.",
                ErrorType.HelpRequestedError => "Help requested.",
                ErrorType.HelpVerbRequestedError => "Help for specific verb requested.",
                ErrorType.InvalidAttributeConfigurationError => "Error: Invalid attribute configuration.",
                ErrorType.MissingGroupOptionError => $"Error: Missing group option '{name}'.",
                ErrorType.MissingRequiredOptionError => $"Error: The required option '{name}' is missing.",
                ErrorType.MissingValueOptionError => $"Error: The option '{name}' is missing a value.",
                ErrorType.MultipleDefaultVerbsError => "Error: Multiple default verbs specified.",
                ErrorType.MutuallyExclusiveSetError => "Error: Options are mutually exclusive.",
                ErrorType.NoVerbSelectedError => "Error: No verb selected.",
                ErrorType.RepeatedOptionError => $"Error: The option '{name}' is specified multiple times.",
                ErrorType.SequenceOutOfRangeError => "Error: Sequence out of range.",
                ErrorType.SetValueExceptionError => $"Error: Exception setting value for '{name}'.",
                ErrorType.UnknownOptionError => $"Error: Unknown option '{name}' specified.",
                ErrorType.VersionRequestedError => "Version requested.",
                _ => "Unknown error."
            };

            _ = string.Concat("\nDebug info:\n\n[", string.Join("\n    ", _commandLine ?? Array.Empty<string>()), "]");

            // The throw happens inside the loop, so only the first error is reported, and even
            // help or version requests end in this exception.
            throw new ConfigurationErrorsException(msg);
        }

        Environment.Exit(1);
    }

    private void SetOptions(Options opts)
    {
        // Validation runs before the assignment, so a failing check leaves Options unset.
        Validate(opts);

        Options = opts;
    }

    private static void Validate(Options opts)
    {
        // Matching is case-insensitive, so "tcp" passes, while a null protocol falls to the
        // default branch and throws.
        switch (opts.Protocol?.ToUpperInvariant())
        {
            case "TCP":
                break;

            case "SERIALPORT":
                if (string.IsNullOrWhiteSpace(opts.SerialPort)) throw new ConfigurationErrorsException("For SERIAL protocol, serial port name must be specified.");
                // Returning here makes the serial branch skip the IP and port check below.
                return;

            default: throw new ConfigurationErrorsException($"Protocol must be either TCP or SerialPort.");
        }

        // This check is reached only from the TCP case, because the serial case returns and every
        // other value throws.
        if (string.IsNullOrWhiteSpace(opts.Ip) || string.IsNullOrWhiteSpace(opts.Port))
        {
            throw new ConfigurationErrorsException("For TCP protocol, both IP and Port must be specified.");
        }
    }
}
