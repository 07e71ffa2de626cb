/*
 * Contract for parsing the arguments once and then reading the resulting Options.
 */
namespace CommandLineService;

public interface ICommandLineProvider
{
    void ParseCommandLine();
    Options Options { get; }
}
