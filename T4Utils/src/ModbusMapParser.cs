using RENVETRO.DataModels.Config;
using RJCP.IO.Ports;

namespace T4Utils;

/// <summary>
/// Serial line settings named by a register map's data format: <see cref="DataFormats.SevenP"/> is
/// 7 bits / even parity, <see cref="DataFormats.EightN"/> 8 bits / no parity, <see cref="DataFormats.EightP"/>
/// 8 bits / even parity.
/// </summary>
public static class ModbusMapParser
{
    public static byte ParseDataBitsFromDataFormat(DataFormats dataFormat) => dataFormat switch
    {
        DataFormats.SevenP => 7,
        DataFormats.EightN or DataFormats.EightP => 8,
        _ => throw new ArgumentOutOfRangeException(nameof(dataFormat), dataFormat, "Unknown data format.")
    };

    public static Parity ParseParityFromDataFormat(DataFormats dataFormat) => dataFormat switch
    {
        DataFormats.SevenP or DataFormats.EightP => Parity.Even,
        DataFormats.EightN => Parity.None,
        _ => throw new ArgumentOutOfRangeException(nameof(dataFormat), dataFormat, "Unknown data format.")
    };
}
