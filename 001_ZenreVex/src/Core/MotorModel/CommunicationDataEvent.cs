/*
 * One reading from a sensor: the values of one Modbus read, or one EMG row with a value per channel.
 */
using System;

namespace ZenreVex.Core.MotorModel
{
    public class CommunicationDataEvent : EventArgs
    {
        private double[] data = Array.Empty<double>();

        public double[] Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
