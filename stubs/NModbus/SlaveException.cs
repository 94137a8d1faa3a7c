// Stand-in for NModbus (package not served here): thrown when the slave answers with a Modbus
// exception reply (function code with its high bit set, then the exception code).
using System;

namespace NModbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveAddress, byte functionCode, byte slaveExceptionCode)
            : base($"Slave {slaveAddress} answered function {functionCode & 0x7F} with exception code {slaveExceptionCode}.")
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte SlaveAddress { get; }

        public byte FunctionCode { get; }

        public byte SlaveExceptionCode { get; }
    }
}
