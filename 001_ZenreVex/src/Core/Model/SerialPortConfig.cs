/*
 * Serial settings ForceSensor copies onto its SerialPort. Parity and StopBits are
 * System.IO.Ports enums, so JSON may give them as numbers or names ("None", "One").
 */
using System;
using System.IO.Ports;

namespace ZenreVex.Core.Model
{
    public class SerialPortConfig
    {
        private string portName = "COM1";
        private Int32 baudRate = 9600;
        private Int32 dataBits = 8;
        private Parity parity = Parity.None;
        private StopBits stopBits = StopBits.One;

        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        public Int32 BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        public Int32 DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }

        public Parity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        public StopBits StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }
    }
}
