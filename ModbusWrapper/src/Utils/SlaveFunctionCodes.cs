/*
 * Modbus function codes with the high bit set, as echoed in exception responses: 0x83 is 0x80 plus
 * function 3.
 */
namespace ModbusWrapper.Utils
{
    public enum SlaveFunctionCodes
    {
        ReadCoil = 0x81,
        ReadInputRegister = 0x82,
        ReadHoldingRegisters = 0x83,
        ReadInputRegisters = 0x84,
        WriteCoil = 0x85,
        WriteHoldingRegister = 0x86,
        WriteCoils = 0x8F,
        WriteHoldingRegisters = 0x90
    }
}
