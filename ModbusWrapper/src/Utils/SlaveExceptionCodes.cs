/*
 * Modbus exception codes 1 to 7 that a slave can return, with Ok (0) and UndefinedError (255)
 * added outside that range.
 */
namespace ModbusWrapper.Utils
{
    public enum SlaveExceptionCodes
    {
        Ok = 0,
        IllegalFunction = 1,
        IllegalDataAddress = 2,
        IllegalDataValue = 3,
        SlaveDeviceFailure = 4,
        Acknowledge = 5,
        SlaveDeviceBusy = 6,
        NegotiationAcknowledgeError = 7,
        UndefinedError = 255
    }
}
