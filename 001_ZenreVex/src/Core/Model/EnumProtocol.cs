/*
 * Protocols a force sensor can speak; ForceSensorConfig.Type always reads Modbus.
 */
namespace ZenreVex.Core.Model
{
    public enum EnumProtocol
    {
        Modbus
    }
}
