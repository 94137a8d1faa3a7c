/*
 * One block of registers ForceSensor reads each cycle: DataLength registers from StartAddress of
 * slave SlaveId; FunctionCode 3 reads holding registers, 4 input registers.
 */
using System;

namespace ZenreVex.Core.Model
{
    public class ModbusDataPacket
    {
        private byte slaveId = 1;
        private ushort startAddress;
        private ushort dataLength;
        private Int32 functionCode = 4;

        public byte SlaveId
        {
            get { return slaveId; }
            set { slaveId = value; }
        }

        public ushort StartAddress
        {
            get { return startAddress; }
            set { startAddress = value; }
        }

        public ushort DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }

        public Int32 FunctionCode
        {
            get { return functionCode; }
            set { functionCode = value; }
        }
    }
}
