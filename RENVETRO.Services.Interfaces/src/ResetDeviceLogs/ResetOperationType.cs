namespace RENVETRO.Services.Interfaces.ResetDeviceLogs;

/// <summary>
/// Base type for all reset operations. Use a <c>switch</c> expression for exhaustive matching:
/// <code>
/// return operation.OperationType switch
/// {
///     RegisterResetOperation r => await ModbusReset(r),
///     FileDeleteResetOperation f => await DeleteFileIfExists($"EA0{f.FileNumber}.DAT"),
///     _ => throw new UnexpectedResetOperationTypeException()
/// };
/// </code>
/// </summary>
public abstract class ResetOperationType;

/// <summary>
/// Performs a reset by writing a Modbus register or multiple registers specified by ModelParameter SettingName.
/// Write value defaults to 0 unless overridden.
/// </summary>
public sealed class RegisterResetOperation : ResetOperationType
{
    /// <summary>
    /// The SettingName of the ModelParameter to reset via WriteModbus.
    /// If multiple parameters share the same SettingName, the reset will
    /// apply to all of them (e.g. ILSi group reset).
    /// </summary>
    public required string ParameterName { get; init; }

    /// <summary>
    /// Optional explicit value to write to the register.
    /// Defaults to 0 if not specified — which is correct for the majority of reset registers code.
    /// </summary>
    public int? WriteValue { get; init; }
}

/// <summary>
/// Performs a reset by deleting a .DAT file transferred from the device via Modbus file transfer.
/// </summary>
public sealed class FileDeleteResetOperation : ResetOperationType
{
    /// <summary>
    /// The three-digit file number string without extension, e.g. "001", "002", "064".
    /// The full filename is constructed as "EA0{fileNumber}.DAT".
    /// </summary>
    public required string FileNumber { get; init; }
}
