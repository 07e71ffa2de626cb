using System.Configuration;
using CommandLineService;

namespace RENVETRO.Tests.Foundation;

/// <summary>
/// Entry point of this assembly when it is run as a program: CommandLineProvider reads the process's own
/// command line, so the command-line test starts this assembly with the arguments under test.
/// </summary>
public static class CliProbe
{
    public static int Main()
    {
        var provider = new CommandLineProvider();
        try
        {
            provider.ParseCommandLine();
            var o = provider.Options;
            Console.Write($"{o.Protocol}|{o.Ip}|{o.Port}|{o.SerialPort}|{o.BaudRate}|{o.DataFormat}|{o.Id}|{o.View}");
            return 0;
        }
        catch (ConfigurationErrorsException e)
        {
            Console.Write(e.Message);
            return 3;
        }
    }
}
