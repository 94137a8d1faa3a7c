/*
 * An IP end point as the sensor configs hold it in JSON: address text and port.
 */
using System;

namespace ZenreVex.Core.Model
{
    public class IpConfig
    {
        private string ipAddr = "127.0.0.1";
        private Int32 port;

        public string IpAddr
        {
            get { return ipAddr; }
            set { ipAddr = value; }
        }

        public Int32 Port
        {
            get { return port; }
            set { port = value; }
        }
    }
}
