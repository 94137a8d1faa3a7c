// Stand-in for NModbus (package not served here): the master's reads that ForceSensor calls.
namespace NModbus
{
    public interface IModbusSerialMaster
    {
        /// <summary>Function code 4: numberOfPoints input registers from startAddress.</summary>
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        /// <summary>Function code 3: numberOfPoints holding registers from startAddress.</summary>
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    }
}
