// Stand-in for the NModbus package: NModbus.SlaveException, a Modbus exception reply from the slave.
namespace NModbus
{
    /// <summary>
    /// The slave answered with an exception reply: the function code with bit 0x80 set and an exception code
    /// (1 illegal function, 2 illegal data address, 3 illegal data value, 4 slave device failure, ...).
    /// </summary>
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveAddress, byte functionCode, byte slaveExceptionCode)
            : base($"Slave {slaveAddress} answered function code 0x{functionCode:X2} with exception code {slaveExceptionCode}.")
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte SlaveAddress { get; }

        /// <summary>The function code of the exception reply, that is the request's function code plus 0x80.</summary>
        public byte FunctionCode { get; }

        public byte SlaveExceptionCode { get; }
    }
}
