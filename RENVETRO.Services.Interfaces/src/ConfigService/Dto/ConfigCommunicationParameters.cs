/*
 * Holds the ten parameters that describe a device's communication settings, offered either as a
 * positional deconstruction or as a lazy sequence.
 */
using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.ConfigService.Dto;

public sealed class ConfigCommunicationParameters
{
    public Parameter? TcpAddressExactName { get; set; }

    public Parameter? TcpPortExactName { get; set; }

    public Parameter? DeviceIdExactName { get; set; }

    public Parameter? CommunicationTypeExactName { get; set; }

    public Parameter? PortNameExactName { get; set; }

    public Parameter? BaudRateExactName { get; set; }

    public Parameter? DataFormatName { get; set; }

    public Parameter? CtsModeExactName { get; set; }

    public Parameter? RtsModeExactName { get; set; }

    public Parameter? ModelNameParameterExactName { get; set; }

    /// <summary>
    /// Outputs all ten properties in declaration order, so a caller can unpack them in one tuple
    /// assignment, nulls included.
    /// </summary>
    public void Deconstruct(out Parameter? tcpAddressExactName, out Parameter? tcpPortExactName, out Parameter? deviceIdExactName, out Parameter? communicationTypeExactName, out Parameter? portNameExactName, out Parameter? baudRateExactName, out Parameter? dataFormatName, out Parameter? ctsModeExactName, out Parameter? rtsModeExactName, out Parameter? modelNameParameterExactName)
    {
        tcpAddressExactName = TcpAddressExactName;
        tcpPortExactName = TcpPortExactName;
        deviceIdExactName = DeviceIdExactName;
        communicationTypeExactName = CommunicationTypeExactName;
        portNameExactName = PortNameExactName;
        baudRateExactName = BaudRateExactName;
        dataFormatName = DataFormatName;
        ctsModeExactName = CtsModeExactName;
        rtsModeExactName = RtsModeExactName;
        modelNameParameterExactName = ModelNameParameterExactName;
    }

    /// <summary>
    /// Lazily yields in declaration order; CTS and RTS mode are skipped when null, while the other
    /// eight are yielded as stored even when null, since the null-forgiving operator only quiets
    /// the compiler, so the sequence has eight to ten items.
    /// </summary>
    public IEnumerable<Parameter> EnumerateEachParameter()
    {
        yield return TcpAddressExactName!;

        yield return TcpPortExactName!;

        yield return DeviceIdExactName!;

        yield return CommunicationTypeExactName!;

        yield return PortNameExactName!;

        yield return BaudRateExactName!;

        yield return DataFormatName!;

        if (CtsModeExactName != null)
            yield return CtsModeExactName;

        if (RtsModeExactName != null)
            yield return RtsModeExactName;

        // The model-name parameter always comes last, after the optional CTS and RTS entries.
        yield return ModelNameParameterExactName!;
    }
}
