/*
 * Declares the switches that the CommandLine parser binds to properties. A property marked
 * Required makes parsing fail when its switch is absent. The ip, port and com switches are
 * optional here and are enforced per protocol by CommandLineProvider.Validate. Most values are
 * kept as plain strings.
 */
using CommandLine;
using RENVETRO.DataModels.Config;
using Renvetro.Utils;

namespace CommandLineService;

public class Options
{
    [Option('o', "online", Required = true)]
    public string Online { get; set; }

    [Option('v', "view", Required = true)]
    public string View { get; set; }  // Debug mode

    [Option('p', "protocol", Required = true)]
    public string Protocol { get; set; }

    [Option("ip", Required = false)]
    public string? Ip { get; set; }  // IP address

    [Option("port", Required = false)]
    public string? Port { get; set; }  // Port

    [Option("com", Required = false)]
    public string? SerialPort { get; set; }  // Serial port name

    /// <summary>
    /// Nullable, so it stays null when --dataformat is omitted.
    /// </summary>
    [Option("dataformat", Required = false)]
    public DataFormats? DataFormat { get; set; }  // Data format

    /// <summary>
    /// Not nullable, so when --baudrate is absent it holds the enum's default value.
    /// </summary>
    [Option("baudrate", Required = false)]
    public BaudRates BaudRate { get; set; }  // Baud rate

    [Option("id", Required = true)]
    public string Id { get; set; }  // ID

    [Option("path", Required = true)]
    public string Path { get; set; }  // Config path

    [Option("vrated", Required = true)]
    public string VRated { get; set; }  // Voltage

    [Option("maxloadcurr", Required = true)]
    public string MaxDemandLoadCurrent { get; set; }  // Max Demand Load Current

    [Option("ctPrimary", Required = true)]
    public string CtPrimaryCurrent { get; set; }  // CT primary current
}
