/*
 * Holds the EMG settings that EMGSensor.Start fills from its JSON argument by property name. The
 * sensor binds its UDP socket to LocalIpEndPoint.Port and sends its start and stop commands to
 * ServerIpEndPoint. It also compares CommandTimeOut against ToolClass.TimeDiff when deciding to
 * reset its command timer.
 */
using ZenreVex.Core.Model;
using System;

namespace ZenreVex.Sensors.Model
{
    public class EmgSensorConfig
    {
        private Boolean enable;
        private IpConfig localIpEndPoint;
        private IpConfig serverIpEndPoint;
        private Int32 refreshFreq;
        private Int32 samplingRate;
        private Int32 commandTimeOut;
        private Int32 loggerCapacity;


        public Boolean Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        public IpConfig LocalIpEndPoint
        {
            get { return localIpEndPoint; }
            set { localIpEndPoint = value; }
        }

        public IpConfig ServerIpEndPoint
        {
            get { return serverIpEndPoint; }
            set { serverIpEndPoint = value; }
        }

        public Int32 RefreshFreq
        {
            get { return refreshFreq; }
            set { refreshFreq = value; }
        }

        public Int32 SamplingRate
        {
            get { return samplingRate; }
            set { samplingRate = value; }
        }

        /// <summary>
        /// Compared with the result of ToolClass.TimeDiff, so it must be in whatever unit that
        /// helper returns.
        /// </summary>
        public Int32 CommandTimeOut
        {
            get { return commandTimeOut; }
            set { commandTimeOut = value; }
        }


        public Int32 LoggerCapacity
        {
            get { return loggerCapacity; }
            set { loggerCapacity = value; }
        }
    }
}
