/*
 * Holds the force-sensor settings that ForceSensor.Start fills from its JSON argument. ForceSensor
 * opens its port from SerialPortConfig and walks ModbusDataPackets once per cycle. It waits
 * SamplingRate milliseconds between cycles and reopens the port after CommandTimeOut microseconds
 * without a good read.
 */
using ZenreVex.Core.Model;
using System;
using System.Collections.Generic;

namespace ZenreVex.Sensors.Model
{
    public class ForceSensorConfig
    {
        private EnumProtocol type;
        private Int32 refreshFreq;
        private Boolean enable;
        private string deviceName;
        private Int32 loggerCapacity;
        private Int32 commandTimeOut;
        private Int32 samplingRate;
        /// <summary>
        /// Both collections start non-null, so JSON without these keys yields default serial
        /// settings and an empty packet list rather than null.
        /// </summary>
        private SerialPortConfig serialPortConfig=new SerialPortConfig();
        private List<ModbusDataPacket> modbusDataPackets  = new List<ModbusDataPacket>();

        public EnumProtocol Type
        {
            // The getter stores and returns EnumProtocol.Modbus on every read, so Type always
            // reads as Modbus whatever was set.
            get { return type = EnumProtocol.Modbus; }
            set { type = value; }
        }

        public Int32 RefreshFreq
        {
            get { return refreshFreq; }
            set { refreshFreq = value; }
        }

        public Boolean Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }

        public Int32 LoggerCapacity
        {
            get { return loggerCapacity; }
            set { loggerCapacity = value; }
        }

        public Int32 CommandTimeOut
        {
            get { return commandTimeOut; }
            set { commandTimeOut = value; }
        }

        public Int32 SamplingRate
        {
            get { return samplingRate; }
            set { samplingRate = value; }
        }

        public SerialPortConfig SerialPortConfig
        {
            get { return serialPortConfig; }
            set { serialPortConfig = value; }
        }


        public List<ModbusDataPacket> ModbusDataPackets
        {
            get { return modbusDataPackets; }
            set { modbusDataPackets = value; }
        }
    }
}
