namespace RENVETRO.DataModels.Config;

/// <summary>
/// Serial baud rates as stored codes; 0 is left free so an omitted option reads as "none".
/// </summary>
public enum BaudRates
{
    B300 = 1,
    B600,
    B1200,
    B2400,
    B4800,
    B9600,
    B19200,
    B38400,
    B57600,
    B115200
}
