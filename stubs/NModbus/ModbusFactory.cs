// Stand-in for NModbus (package not served here): builds the RTU master ForceSensor polls with.
using NModbus.IO;

namespace NModbus
{
    public class ModbusFactory
    {
        public IModbusSerialMaster CreateRtuMaster(IStreamResource streamResource)
        {
            return new ModbusRtuMaster(streamResource);
        }
    }
}
