/*
 * IniFile reads and writes keys in one INI file through the Win32 profile-string functions.
 * AsyncUdpClient takes the local and remote IP addresses from address.ini through IniFile. It
 * binds one UdpClient to the local port for receiving and connects another to the remote endpoint
 * for sending. SendMsg and ReceiveMessages start asynchronous operations, and their callbacks
 * reach the socket and endpoint through a UdpState. The last datagram received is kept as ASCII
 * text in ReceiveBuffer, and Dispose closes both sockets.
 */
using System;
using System.Text;
using System.Management;
using System.Management.Instrumentation;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;

namespace Other
{
    public class IniFile             //ini文件读写
    {
        /// <summary>
        /// Without a CharSet, these imports marshal strings as ANSI.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);   //写Ini文件
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);   //Ini读取
        private string m_filePath;

        /// <summary>
        /// Only stores the path; the file is not touched until Read or Write.
        /// </summary>
        public IniFile(string filePath)
        {
            this.m_filePath = filePath;
        }

        /// <summary> 
        /// 读Ini文件 
        /// </summary> 
        /// <param name="section">节点名称[如[TypeName]]</param> 
        /// <param name="key">键</param> 
        /// <param name="def"></param> 
        /// <returns></returns> 
        public string Read(string section, string key,string def) 
        {
            // Values longer than the 255-character buffer come back truncated. When the key,
            // section or file is missing, the API copies def into the buffer, so Read returns the
            // default; the returned character count is ignored.
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString(section, key, def, temp, 255, m_filePath);
            return temp.ToString();
        }
        public void Write(string section, string key, string retval)
        {   
            // The API's success result is ignored.
            WritePrivateProfileString(section, key,retval, m_filePath);
        }
         
    }



    //Udp初始化所需参数

    public class UdpState
    {
        /// <summary>
        /// Passed as AsyncState so the callbacks can reach the socket and endpoint.
        /// </summary>
        public System.Net.Sockets.UdpClient udpClient;
        public System.Net.IPEndPoint ipEndPoint;
        public const int BufferSize = 1024;
        public byte[] buffer = new byte[BufferSize];
        public int counter;
    }
    public class AsyncUdpClient
    {
        private System.Net.IPEndPoint localEP;
        private System.Net.IPEndPoint remoteEP;
        private System.Net.Sockets.UdpClient udpReceive;
        private System.Net.Sockets.UdpClient udpSend;

        private UdpState udpSendState;
        private UdpState udpReceiveState;

        private byte[] sendBytes;
        /// <summary>
        /// Each completed receive overwrites this rather than appending to it, and the write
        /// happens on the callback's thread.
        /// </summary>
        private string m_ReceiveBuffer = "";
        private IAsyncResult m_ReceiveResult;

        public string ReceiveBuffer
        {
            get { return m_ReceiveBuffer; }
            set { m_ReceiveBuffer = value; }
        }

        public AsyncUdpClient(int listenPort, int remotePort)
        {
            IniFile iniFile = new IniFile(Application.StartupPath + "\\INIFile\\address.ini");
            // IPAddress.Parse throws FormatException on a malformed entry.
            IPAddress localIP = IPAddress.Parse(iniFile.Read("local","ip","192.168.16.2"));//本机IP
            IPAddress remoteIp = IPAddress.Parse(iniFile.Read("remote", "ip", "192.168.16.1"));//远程IP

            localEP = new IPEndPoint(localIP, listenPort);
            remoteEP = new IPEndPoint(remoteIp, remotePort);

            // Binding throws SocketException if the address is not on this machine or the port is
            // taken.
            udpReceive = new UdpClient(localEP);//本机，接收

            udpSend = new UdpClient();//远程，发送，源代码是RemoteEP，且不能绑定，否则错误
            udpSendState = new UdpState();
            udpSendState.ipEndPoint = remoteEP;
            udpSendState.udpClient = udpSend;

            udpReceiveState = new UdpState();
            // EndReceive writes the sender's address into this endpoint by ref, replacing the
            // remote endpoint set here.
            udpReceiveState.ipEndPoint = remoteEP;
            udpReceiveState.udpClient = udpReceive;


            // Connecting fixes the destination, which is why SendMsg passes no endpoint to
            // BeginSend.
            udpSend.Connect(remoteEP);
        }

        public void SendMsg(string msg)
        {
            // Characters outside ASCII are encoded as '?'.
            sendBytes = System.Text.Encoding.ASCII.GetBytes(msg);
            udpSend.BeginSend(sendBytes, sendBytes.Length, new AsyncCallback(SendCallback), udpSendState);
        }
        private void SendCallback(IAsyncResult iar)
        {
            UdpState udpState = (UdpState)iar.AsyncState;
        }
        public void ReceiveMessages()
        {
            try
            {
                // Each call arms one receive only, and only while none is pending (the caller polls
                // in a loop). ReceiveMessages must be called again for each further datagram.
                if (m_ReceiveResult == null || m_ReceiveResult.IsCompleted)
                    m_ReceiveResult = udpReceive.BeginReceive(new AsyncCallback(ReceiveCallback),udpReceiveState);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Exceptions are swallowed and leave ReceiveBuffer unchanged, including those raised when
        /// Dispose closes the socket while a receive is pending.
        /// </summary>
        private void ReceiveCallback(IAsyncResult iar)
        {
            try
            {
                UdpState udpState = iar.AsyncState as UdpState;
                if (iar.IsCompleted)
                {
                    byte[] receiveBytes = udpState.udpClient.EndReceive(iar, ref udpReceiveState.ipEndPoint);
                    m_ReceiveBuffer = System.Text.Encoding.ASCII.GetString(receiveBytes);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Afterwards the fields are null, so any further call on this instance throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            localEP = null;
            remoteEP = null;
            udpReceive.Close();
            udpReceive = null;
            udpSend.Close();
            udpSend = null;
            udpSendState = null;
            udpReceiveState = null;
        }
    }

}
