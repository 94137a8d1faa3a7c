/*
 * Reads EMG samples from serial receivers through GettingDatas, applies per-channel filter
 * settings, and streams the results as tab-separated text to a remote controller over TCP or UDP,
 * as the ini file selects. The constructor finds the receiver ports, loads settings, sizes every
 * per-channel array at 8 slots per receiver, and starts a network thread, the data thread and the
 * 500 ms status timer. Commands from the network thread set two shared flags, m_IsReadySendingData
 * and m_IsStartSendingData, and the data thread polls them to decide whether to read and whether
 * to send. The timer pushes sensor state into the state control, and closing the form stops the
 * threads, closes the connections and writes the settings back.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;



namespace yw_wirlesssdk
{
    using System.Management;
    using EmgServer.Wireless;
    using Microsoft.Win32;

    /// <summary>
    /// 主窗体
    /// </summary>
    public partial class FormMain : Form
    {
        /// <summary>
        /// 网络协议是否启用TCP
        /// </summary>
        bool m_IsEnableTCP = true;

        /// <summary>
        /// 是否通过TCP发送肌电数据
        /// </summary>
        bool m_IsSendingDatasForEmgByTCP = true;

        /// <summary>
        /// 开始发送数据
        /// </summary>
        bool m_IsStartSendingData = false;

        /// <summary>
        /// WIFI传感器通道最大数目
        /// </summary>
        int m_ChannelCountMaximumForSensor = -1;

        /// <summary>
        /// 每个接收器的通道数目
        /// </summary>
        int m_ChannelCountPerBoxForSensor = 8;

        /// <summary>
        /// 数据准备完成
        /// </summary>
        bool m_IsReadySendingData = false;

        /// <summary>
        /// 传感器盒子数目
        /// </summary>
        int m_BoxCountForSensor = -1;

        /// <summary>
        /// 统计通道是否被选中
        /// </summary>
        bool[] m_IsSensorSelecteds = null;

        /// <summary>
        /// 数据采集刷新周期
        /// </summary>
        float m_ScreenRefreshTime = 0.1f;

        /// <summary>
        /// 一屏几秒
        /// </summary>
        float m_SecondPerScreen = 10;

        /// <summary>
        /// 采样率
        /// </summary>
        float m_DataSampleRate = 1000;

        /// <summary>
        /// UDP网络
        /// </summary>
        Other.AsyncUdpClient m_AsyncUdpClientForEmgByUDP = null;

        /// <summary>
        /// 数据采集
        /// </summary>
        GettingDatas m_GettingDatasByDordeTia = null;

        /// <summary>
        /// 同步盒通道数目
        /// </summary>
        int m_ChannelCountPerBoxForSyncBox = 0;

        /// <summary>
        /// 接收器串口
        /// </summary>
        string[] m_ComPorts = null;

        /// <summary>
        /// 传感器连接状态
        /// </summary>
        int[] m_IsSensorConnecteds = null;

        /// <summary>
        /// 传感器信号状态
        /// </summary>
        int[] m_SensorWifiIntensities = null;

        /// <summary>
        /// 传感器丢包数目
        /// </summary>
        int[] m_SensorLostDataCounts = null;

        /// <summary>
        /// 传感器缓存数目
        /// </summary>
        int[] m_SensorBufferDataCounts = null;

        /// <summary>
        /// 传感器电池电量
        /// </summary>
        float[] m_SensorBatteries = null;

        public FormMain()
        {
            // InitializeComponent must run first because the rest of the constructor writes to
            // groupBox1, the filter combo boxes and the numeric inputs it creates.
            InitializeComponent();
            // With the check off, the network and data threads can set label text and button
            // Enabled directly, as RunCommandByTCP and FunctionForEmgCommandByUDP do, without an
            // exception being raised.
            Control.CheckForIllegalCrossThreadCalls = false; //跨线程调用控件
            var comPortNumbers = new List<string>();
            // Receivers are found by scanning every Plug and Play device through WMI. A device is
            // kept if its name mentions COM and the part before the parenthesis contains CP210x.
            using (ManagementObjectSearcher mgmtObjSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity")) 
            {
                foreach (ManagementObject queryObj in mgmtObjSearcher.Get())
                {
                    if (queryObj.Properties["Name"].Value != null && queryObj.Properties["Name"].Value.ToString().Contains("COM")) 
                    {
                        string value = queryObj.Properties["Name"].Value.ToString();
                        // For a name such as "CP210x Bridge (COM3)", the '(' is at index 14.
                        // deviceName becomes "CP210x Bridge ", and portNumber takes the 4
                        // characters after the '(', giving "COM3" without the closing parenthesis.
                        int lastIndex = value.IndexOf('(');
                        string deviceName = value.Substring(0, lastIndex);
                        string portNumber = value.Substring(lastIndex + 1, value.Length - lastIndex - 2);
                        string description= Convert.ToString(queryObj.Properties["Manufacturer"].Value); // 厂商
                        if (deviceName.IndexOf("CP210x") >= 0) 
                        {
                            comPortNumbers.Add(portNumber);
                        }
                    }
                }
                mgmtObjSearcher.Dispose();
            }
            // These messages do not stop startup. With no receiver the box count is 0 and every
            // per-channel array is empty; with more than two, all the ports found are still passed
            // on.
            if (comPortNumbers.Count == 0) 
            {
                MessageBox.Show("请插入至少一个接收器！");
            }
            else if(comPortNumbers.Count>2)
            {
                MessageBox.Show("接收器超过了2个！");
            }
            // Each matching port counts as one box of m_ChannelCountPerBoxForSensor channels.
            m_BoxCountForSensor = comPortNumbers.Count;

            m_ComPorts = new string[comPortNumbers.Count];
            for (int i = 0; i < m_ComPorts.Length; i++)
            {
                m_ComPorts[i] = comPortNumbers[i];
            }
            comPortNumbers.Clear();
            comPortNumbers = null;

            //------------
            //加载参数
            //------------
            Other.IniFile iniFile = new Other.IniFile(Application.StartupPath + "\\INIFile\\System.ini");

            // Only the exact strings TCP and UDP are recognized. Any other value leaves
            // m_IsEnableTCP at its field default of true and adds no suffix to the group title.
            string netProtocol = iniFile.Read("NetworkProtocol", "Value", "TCP");
            if (netProtocol == "TCP")
            {
                m_IsEnableTCP = true;
                groupBox1.Text += " By TCP";
            }
            else if (netProtocol == "UDP")
            {
                m_IsEnableTCP = false;
                groupBox1.Text += " By UDP";
            }
            // All per-channel arrays are sized from this product; for example, two receivers of 8
            // channels give 16 slots, indexed 0 to 15. The timer, the data thread and the filter
            // handlers all index them with this layout.
            m_ChannelCountMaximumForSensor = m_BoxCountForSensor * m_ChannelCountPerBoxForSensor;
            //数组初始化
            if (m_FilterFc1s == null)
            {
                m_FilterFc1s = new double[m_ChannelCountMaximumForSensor];
            }
            if (m_FilterFc2s == null)
            {
                m_FilterFc2s = new double[m_ChannelCountMaximumForSensor];
            }
            if (m_FilterNs == null)
            {
                m_FilterNs = new int[m_ChannelCountMaximumForSensor];
            }
            if (m_FilterTypes == null)
            {
                m_FilterTypes = new string[m_ChannelCountMaximumForSensor];
            }
            if (m_IsSensorConnecteds == null)
            {
                m_IsSensorConnecteds = new int[m_ChannelCountMaximumForSensor];
            }
            if (m_SensorWifiIntensities == null)
            {
                m_SensorWifiIntensities = new int[m_ChannelCountMaximumForSensor];
            }
            if (m_SensorLostDataCounts == null)
            {
                m_SensorLostDataCounts = new int[m_ChannelCountMaximumForSensor];
            }
            if (m_SensorBufferDataCounts == null)
            {
                m_SensorBufferDataCounts = new int[m_ChannelCountMaximumForSensor];
            }
            if (m_SensorBatteries == null)
            {
                m_SensorBatteries = new float[m_ChannelCountMaximumForSensor];
            }
            if (m_IsSensorSelecteds == null)
            {
                m_IsSensorSelecteds = new bool[m_ChannelCountMaximumForSensor];
                for (int i = 0; i < m_IsSensorSelecteds.Length; i++)
                {
                    m_IsSensorSelecteds[i] = true;
                }
            }
            for (int i = 0; i < m_ChannelCountMaximumForSensor; i++)
            {
                // Each enable flag is read from section Emg<i>. The default "false " parses to
                // false because Boolean parsing ignores surrounding white space, so a channel
                // missing from the ini starts disabled.
                m_IsSensorSelecteds[i] = Convert.ToBoolean(iniFile.Read("Emg" + i, "Enable", "false "));
            }
            for (int i = 0; i < m_ChannelCountMaximumForSensor; i++)
            {
                // The default filter type is none of the three combo items, so
                // cBFilterType_SelectedIndexChanged disables all three numeric inputs for it. The
                // numeric defaults are order 3 and cutoffs of 30 and 499.
                m_FilterTypes[i] = iniFile.Read("channelFilter" + i, "filterType", "取消");
                m_FilterNs[i] = Convert.ToInt32(iniFile.Read("channelFilter" + i, "filterN", "3"));
                m_FilterFc1s[i] = Convert.ToDouble(iniFile.Read("channelFilter" + i, "filterFc1", "30"));
                m_FilterFc2s[i] = Convert.ToDouble(iniFile.Read("channelFilter" + i, "filterFc2", "499"));
            }
            // The refresh time sets the read period. FunctionForEmgData pulls m_ScreenRefreshTime
            // × m_DataSampleRate points per call, which is 100 with the defaults of 0.1 and 1000.
            m_ScreenRefreshTime = Convert.ToSingle(iniFile.Read("ScreenRefreshTime", "value", "0.1"));
            for (int i = 0; i < m_ChannelCountMaximumForSensor; i++)
            {
                // The items are 1-based channel numbers followed by All, and the handlers subtract
                // 1 to get the array index.
                cBChannelNoForFilter.Items.Add(i + 1);
            }
            cBChannelNoForFilter.Items.Add("All");
            numericUpDownFc1.Minimum = 0;
            // The cutoff inputs are capped at half the sample rate, 500 with the default of 1000.
            // This replaces the 10000 maximum set in the designer.
            numericUpDownFc1.Maximum = Convert.ToDecimal(m_DataSampleRate / 2);
            numericUpDownFc2.Minimum = 0;
            numericUpDownFc2.Maximum = Convert.ToDecimal(m_DataSampleRate/2);
            // On a DropDownList, setting Text selects the matching item and raises
            // SelectedIndexChanged, which loads that channel's stored filter into the inputs.
            cBChannelNoForFilter.Text = iniFile.Read("FilterChannelNo", "value", "-1");


            iniFile = null;
            //------------

            //
            //------------
            //网络端口
            //------------
            if (m_IsEnableTCP == false && m_AsyncUdpClientForEmgByUDP == null)
            {
                //初始化网络
                try
                {
                    // The two numbers are ports for Other.AsyncUdpClient. The command thread
                    // starts only if the client is created without throwing.
                    m_AsyncUdpClientForEmgByUDP = new Other.AsyncUdpClient(2101, 2100);
                    lbCurrentStateForNetwork.Text = "肌电网络连接成功！";
                    if (m_ThreadForEmgCommand == null)
                    {
                        m_ThreadForEmgCommand = new Thread(FunctionForEmgCommandByUDP);
                        m_ThreadForEmgCommand.Start();
                    }
                }
                catch (Exception ex)
                {
                    lbCurrentStateForNetwork.Text = "肌电网络连接失败！";
                }
            }
            else if (m_IsEnableTCP == true && m_ThreadForConnectingForNetworkByTCP == null)
            {
                // Under TCP no socket is opened here. FunctionConnectingByTCP connects and
                // reconnects in the background, so the form opens even when the remote side is
                // down.
                m_ThreadForConnectingForNetworkByTCP = new Thread(FunctionConnectingByTCP);
                m_ThreadForConnectingForNetworkByTCP.Start(); 
            }
            //------------
            //



            //---------------------
            //数据处理和传输线程
            //---------------------
            if (m_GettingDatasByDordeTia == null)
            {
                // The acquisition gets the ports found above and the same sampling parameters that
                // FunctionForEmgData later uses to size its buffer.
                m_GettingDatasByDordeTia = new GettingDatas(m_BoxCountForSensor, m_ComPorts, "", false, m_ChannelCountPerBoxForSensor, m_ScreenRefreshTime, m_SecondPerScreen, (int)m_DataSampleRate);
                m_GettingDatasByDordeTia.EnableSensors(m_IsSensorSelecteds);
                // The acquisition and the state control start from the same array instance.
                // timer1_Tick re-sends the control's array to the acquisition on every tick, and
                // FormMain_FormClosed saves m_IsSensorSelecteds.
                this.ucSensorState1.m_IsSensorSelecteds = m_IsSensorSelecteds;
            }
            if (m_ThreadForEmgData == null)
            {
                // The data thread starts idle and reads only after a start command sets
                // m_IsReadySendingData.
                m_ThreadForEmgData = new Thread(FunctionForEmgData);
                m_ThreadForEmgData.Start();
            }
            //---------------------


            timer1.Start();
        }

        /// <summary>
        /// TCP网络连接的线程，用于接收网络命令并进行响应
        /// </summary>
        Thread m_ThreadForConnectingForNetworkByTCP = null;

        /// <summary>
        /// TCP网络连接线程是否运行
        /// </summary>
        bool m_IsConnectingForNetworkByTCP = false;

        /// <summary>
        /// 网络指令
        /// </summary>
        TcpClient m_TcpClientForNetworkCommandByTCP = null;

        /// <summary>
        /// 网络流
        /// </summary>
        NetworkStream m_NetworkStreamForNetworkCommandByTCP = null;

        /// <summary>
        /// TCP网络连接的线程，用于肌电数据的发送
        /// </summary>
        Thread m_ThreadSendingDatasForEmgByTCP = null;


        /// <summary>
        /// 网络连接
        /// </summary>
        TcpClient m_TcpClientForEmgByTCP = null;

        /// <summary>
        /// 网络流
        /// </summary>
        NetworkStream m_NetworkStreamForEmgByTCP = null;

        /// <summary>
        /// 执行TCP命令
        /// </summary>
        /// <param name="commandString">TCP命令</param>
        /// <returns></returns>
        private string RunCommandByTCP(string commandString)
        {
            // Commands are matched by substring in the order S, X, Y, T, so a message containing
            // both S and T is handled as S. Trailing zero characters from the 100-byte receive
            // buffer match none of the letters.
            if (commandString.IndexOf("S") >= 0)//开始发送
            {
                if (m_GettingDatasByDordeTia != null)
                {
                    // S starts serial reception and arms the data thread but leaves
                    // m_IsStartSendingData false. Samples are therefore read and filtered but not
                    // sent until X arrives.
                    m_GettingDatasByDordeTia.StartReceiving(ref this.lbCurrentStateForDataTransmission, false);
                }
                m_IsReadySendingData = true;
                m_IsStartSendingData = false;
                lbCurrentStateForDataTransmission.Text = "肌电准备发送数据！";
                // While these buttons are disabled, btConfig_Click cannot dispose the acquisition
                // the data thread reads from, and the form cannot be closed. T enables both again.
                btConfig.Enabled = false;
                btClose.Enabled = false;
                return "S succeed";
            }
            else if (commandString.IndexOf("X") >= 0)
            {
                // X and Y only switch transmission on and off. Reading continues, so Y pauses
                // output without stopping the receivers.
                m_IsStartSendingData = true;
                lbCurrentStateForDataTransmission.Text = "肌电开始发送数据！";
                return "X succeed";
            }
            else if (commandString.IndexOf("Y") >= 0)
            {
                m_IsStartSendingData = false;
                lbCurrentStateForDataTransmission.Text = "肌电准备发送数据！";

                return "Y succeed";
            }
            else if (commandString.IndexOf("T") >= 0)//停止发送
            {
                if (m_GettingDatasByDordeTia != null)
                {
                    // T stops serial reception and clears the ready flag, so the data thread keeps
                    // looping without reading.
                    m_GettingDatasByDordeTia.StopReceiving();
                }
                m_IsReadySendingData = false;

                lbCurrentStateForDataTransmission.Text = "肌电停止发送数据！";
                btConfig.Enabled = true;
                btClose.Enabled = true;
                return "T succeed";
            }
            // Any text that contains none of the four letters, including an all-zero buffer, gets
            // this reply.
            return "Error";
        }


        /// <summary>
        /// 用于接收网络指令，并进行服务器连接
        /// </summary>
        private void FunctionConnectingByTCP()
        {
            // The remote address comes from the ini key Remote/IP. The command channel on port
            // 7000 and the data channel on port 5000 both connect to it as clients.
            Other.IniFile iniFile = new Other.IniFile(Application.StartupPath + "\\INIFile\\System.ini");
            string localIP = iniFile.Read("Remote", "IP", "192.168.16.1");
            m_IsConnectingForNetworkByTCP = true;
            // Each pass makes sure both connections exist, services at most one command, then
            // sleeps. A failed connect sets the fields back to null so the next pass retries.
            while (m_IsConnectingForNetworkByTCP)
            {
                ///用于接收网络指令，并进行服务器连接
                ///命令通道连接
                ///数据通带连接
                try
                {
                    if (m_TcpClientForNetworkCommandByTCP == null)
                    {
                        m_TcpClientForNetworkCommandByTCP = new TcpClient();
                        try
                        {
                            m_TcpClientForNetworkCommandByTCP.Connect(localIP, 7000);
                            m_NetworkStreamForNetworkCommandByTCP = m_TcpClientForNetworkCommandByTCP.GetStream();
                        }
                        catch
                        {
                            m_TcpClientForNetworkCommandByTCP.Close();
                            m_NetworkStreamForNetworkCommandByTCP = null;
                            m_TcpClientForNetworkCommandByTCP = null;
                        }
                    }
                    //接收控制指令
                    else if (m_TcpClientForNetworkCommandByTCP != null)
                    {
                        try
                        {
                            byte[] bytes = new byte[100];
                            // Read blocks until the controller sends bytes or closes the
                            // connection. While the command channel is open, the data-channel
                            // check below therefore runs only after a command or a disconnect. A
                            // read that returns 0 bytes sends no reply.
                            if (m_NetworkStreamForNetworkCommandByTCP.Read(bytes, 0, 100) > 0)
                            {
                                // Each read is treated as one command, and the reply is the text
                                // that RunCommandByTCP returns, for example "S succeed".
                                string retValue = RunCommandByTCP(Encoding.UTF8.GetString(bytes));
                                byte[] sendData = System.Text.Encoding.UTF8.GetBytes(retValue);
                                m_NetworkStreamForNetworkCommandByTCP.Write(sendData, 0, sendData.Length);
                            }
                            // This zero-length write sends no data. If it throws, the catch drops
                            // the command client so the next pass reconnects.
                            m_NetworkStreamForNetworkCommandByTCP.Write(new byte[] { }, 0, 0);
                        }
                        catch
                        {
                            m_TcpClientForNetworkCommandByTCP.Close();
                            m_NetworkStreamForNetworkCommandByTCP = null;
                            m_TcpClientForNetworkCommandByTCP = null;
                        }
                    }

                    // Only FunctionForEmgData writes samples to this socket. This thread only
                    // opens it, probes it and updates the network label.
                    if (m_TcpClientForEmgByTCP == null)
                    {
                        m_TcpClientForEmgByTCP = new TcpClient();
                        try
                        {
                            m_TcpClientForEmgByTCP.Connect(localIP, 5000);
                            m_NetworkStreamForEmgByTCP = m_TcpClientForEmgByTCP.GetStream();
                            lbCurrentStateForNetwork.Text = "肌电网络连接成功！";
                        }
                        catch
                        {
                            m_TcpClientForEmgByTCP.Close();
                            m_NetworkStreamForEmgByTCP = null;
                            m_TcpClientForEmgByTCP = null;
                            lbCurrentStateForNetwork.Text = "肌电网络连接失败！";
                        }
                    }
                    else if (m_TcpClientForEmgByTCP != null)
                    {
                        try
                        {
                            m_NetworkStreamForEmgByTCP.Write(new byte[] { }, 0, 0);
                        }
                        catch
                        {
                            m_TcpClientForEmgByTCP.Close();
                            m_NetworkStreamForEmgByTCP = null;
                            m_TcpClientForEmgByTCP = null;
                            lbCurrentStateForNetwork.Text = "肌电网络连接失败！";
                        }
                    }
                }
                catch (Exception)
                {
                }
                // This also limits reconnection attempts to one per second while the remote side
                // is unreachable.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// UDP网络指令接收线程
        /// </summary>
        Thread m_ThreadForEmgCommand = null;


        /// <summary>
        /// UDP网络指令接收线程是否运行
        /// </summary>
        bool m_IsReceivingEmgCommand = false;

        /// <summary>
        /// 用于接收UDP网络指令
        /// </summary>
        private void FunctionForEmgCommandByUDP()
        {
            // FormMain_FormClosed clears this flag to end the loop.
            m_IsReceivingEmgCommand = true;
            while (m_IsReceivingEmgCommand)
            {
                if (m_AsyncUdpClientForEmgByUDP != null)
                {
                    // After polling, ReceiveBuffer holds the latest message text, or an empty
                    // string if nothing arrived. The buffer is reset after handling so each
                    // message is acted on once.
                    m_AsyncUdpClientForEmgByUDP.ReceiveMessages();
                    if (m_AsyncUdpClientForEmgByUDP.ReceiveBuffer != "")
                    {
                        // Unlike the TCP path, S over UDP sets both flags, so data starts flowing
                        // at once without a separate X. There are no X or Y commands on this path.
                        if (m_AsyncUdpClientForEmgByUDP.ReceiveBuffer.Trim().IndexOf("S") > -1)
                        {
                            if (m_GettingDatasByDordeTia != null)
                            {
                                m_GettingDatasByDordeTia.StartReceiving(ref this.lbCurrentStateForDataTransmission, false);
                            }
                            m_IsReadySendingData = true;
                            m_IsStartSendingData = true;
                            lbCurrentStateForDataTransmission.Text = "肌电开始发送数据！";
                            btConfig.Enabled = false;
                            btClose.Enabled = false;
                        }
                        else if (m_AsyncUdpClientForEmgByUDP.ReceiveBuffer.Trim().IndexOf("T") > -1)
                        {
                            // Acquisition is null while the config dialog is open.
                            if (m_GettingDatasByDordeTia != null)
                            {
                                m_GettingDatasByDordeTia.StopReceiving();
                            }
                            m_IsReadySendingData = false;
                            m_IsStartSendingData = false;
                            lbCurrentStateForDataTransmission.Text = "肌电停止发送数据！";
                            btConfig.Enabled = true;
                            btClose.Enabled = true;
                        }
                        m_AsyncUdpClientForEmgByUDP.ReceiveBuffer = "";
                    }
                }
            }
        }

        /// <summary>
        /// 肌电数据线程
        /// </summary>
        Thread m_ThreadForEmgData = null;


        /// <summary>
        /// 肌电数据线程是否运行
        /// </summary>
        bool m_IsReadingEmgData = false;
        /// <summary>
        /// 读取肌电数据并发送
        /// </summary>
        private void FunctionForEmgData()
        {
            m_IsReadingEmgData = true;
            // With the defaults of 0.1 s and 1000 Hz this is 100 points per channel. The buffer is
            // allocated once when the thread starts, so a later change to m_ScreenRefreshTime does
            // not resize it.
            int pointCountForReadEMGData = (int)(m_ScreenRefreshTime * m_DataSampleRate);
            float[,] emgDatasForOnePeriod = new float[m_ChannelCountMaximumForSensor, pointCountForReadEMGData];
            string emgDataStringForOnePeriod = "";
            string emgDataStringForOneRow = "";
            while (m_IsReadingEmgData)
            {
                if (m_IsReadySendingData)
                {
                    // GetEmgDatas fills the buffer with one period of samples and receives the
                    // current per-channel filter arrays, so changes from btConfirmFilter_Click are
                    // passed on the next call. When it returns false, nothing is sent.
                    if (m_GettingDatasByDordeTia.GetEmgDatas(emgDatasForOnePeriod, m_FilterFc1s, m_FilterFc2s, m_FilterNs, m_FilterTypes))
                    {
                        //内存收集数据
                        if (m_IsStartSendingData)
                        {
                            emgDataStringForOnePeriod = "";
                            // The text has one line per sample time and one tab-terminated column
                            // per channel, each value with three decimals. Two channels, for
                            // example, give rows like "0.125\t-0.040\t\r\n".
                            for (int i = 0; i < emgDatasForOnePeriod.GetLength(1); i++)
                            {
                                emgDataStringForOneRow = "";
                                for (int u = 0; u < emgDatasForOnePeriod.GetLength(0); u++)
                                {
                                    emgDataStringForOneRow += emgDatasForOnePeriod[u, i].ToString("0.000") + "\t";
                                }
                                emgDataStringForOnePeriod += emgDataStringForOneRow + "\r\n";
                            }
                            // Output goes to whichever transport exists: the UDP client under UDP,
                            // or the TCP data stream under TCP.
                            if (m_AsyncUdpClientForEmgByUDP != null)
                            {
                                m_AsyncUdpClientForEmgByUDP.SendMsg(emgDataStringForOnePeriod);
                            }

                            // Under UDP, or while the TCP data connection is down, the stream
                            // field is null. The exception this raises is caught, so the loop
                            // keeps running.
                            try
                            {
                                if (m_NetworkStreamForEmgByTCP.CanWrite)
                                {
                                    byte[] sendData= System.Text.Encoding.UTF8.GetBytes(emgDataStringForOnePeriod);
                                    m_NetworkStreamForEmgByTCP.Write(sendData, 0, sendData.Length);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // This 10 ms pause runs only while the ready flag is set, between reads of
                    // each period.
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer stops first so that no tick can use the acquisition object disposed below.
            timer1.Stop();


            //--------------
            //释放资源
            //--------------
            if (m_GettingDatasByDordeTia != null)
            {
                m_GettingDatasByDordeTia.Dispose();
                m_GettingDatasByDordeTia = null;
            }
            if (m_ThreadForEmgCommand != null)
            {
                // Each run flag is cleared before Abort is called on its thread.
                m_IsReceivingEmgCommand = false;
                m_ThreadForEmgCommand.Abort();
                m_ThreadForEmgCommand = null;
            }
            if (m_ThreadForEmgData != null)
            {
                m_IsReadingEmgData = false;
                m_ThreadForEmgData.Abort();
                m_ThreadForEmgData = null;
            }
            if (m_ThreadForConnectingForNetworkByTCP != null)
            {
                m_IsConnectingForNetworkByTCP = false;
                m_ThreadForConnectingForNetworkByTCP.Abort();
                m_ThreadForConnectingForNetworkByTCP = null;
            }
            if (m_NetworkStreamForEmgByTCP != null)
            {
                m_NetworkStreamForEmgByTCP.Close();
                m_NetworkStreamForEmgByTCP.Dispose();
                m_NetworkStreamForEmgByTCP = null;
            }
            if (m_TcpClientForEmgByTCP != null)
            {
                m_TcpClientForEmgByTCP.Close();
                m_TcpClientForEmgByTCP = null;
            }
            if (m_TcpClientForNetworkCommandByTCP != null)
            {
                // Closing the client also closes its stream.
                m_TcpClientForNetworkCommandByTCP.Close();
                m_TcpClientForNetworkCommandByTCP = null;
                m_NetworkStreamForNetworkCommandByTCP = null;
            }

            if (m_AsyncUdpClientForEmgByUDP != null)
            {
                m_AsyncUdpClientForEmgByUDP.Dispose();
                m_AsyncUdpClientForEmgByUDP = null;
            }
            //--------------
            //保存参数
            //--------------
            Other.IniFile iniFile = new Other.IniFile(Application.StartupPath + "\\INIFile\\System.ini");
            // Each enable flag is written, then read back into the array using the same "false "
            // default as the constructor.
            for (int i = 0; i < m_ChannelCountMaximumForSensor; i++)
            {
                iniFile.Write("Emg" + i, "Enable", m_IsSensorSelecteds[i].ToString());
                m_IsSensorSelecteds[i] = Convert.ToBoolean(iniFile.Read("Emg" + i, "Enable", "false "));
            }
            for (int i = 0; i < m_ChannelCountMaximumForSensor; i++)
            {
                iniFile.Write("channelFilter" + i, "filterType", m_FilterTypes[i]);
                iniFile.Write("channelFilter" + i, "filterN", m_FilterNs[i].ToString());
                iniFile.Write("channelFilter" + i, "filterFc1", m_FilterFc1s[i].ToString());
                iniFile.Write("channelFilter" + i, "filterFc2", m_FilterFc2s[i].ToString());
            }
            // The protocol is saved from m_IsEnableTCP, which btConfig_Click flips before closing.
            // A protocol change made in FormConfig therefore takes effect on the next start.
            if (m_IsEnableTCP)
            {
                iniFile.Write("NetworkProtocol", "Value", "TCP");
            }
            else
            {
                iniFile.Write("NetworkProtocol", "Value", "UDP");
            }
            // The selected filter channel, a number or All, is saved here and restored by the Text
            // assignment in the constructor.
            iniFile.Write("FilterChannelNo", "value", cBChannelNoForFilter.Text);
            iniFile.Write("ScreenRefreshTime", "value", m_ScreenRefreshTime.ToString());
            iniFile = null;

            //--------------
            //释放
            //--------------
            if (m_FilterFc1s!=null)
            {
                m_FilterFc1s = null;
            }
            if (m_FilterFc2s != null)
            {
                m_FilterFc2s = null;
            }
            if (m_FilterNs != null)
            {
                m_FilterNs = null;
            }
            if (m_FilterTypes != null)
            {
                m_FilterTypes = null;
            }
            if (m_ComPorts != null)
            {
                m_ComPorts = null;
            }
            if (m_IsSensorConnecteds != null)
            {
                m_IsSensorConnecteds = null;
            }
            if (m_SensorWifiIntensities != null)
            {
                m_SensorWifiIntensities = null;
            }
            if (m_SensorLostDataCounts != null)
            {
                m_SensorLostDataCounts = null;
            }
            if (m_SensorBufferDataCounts != null)
            {
                m_SensorBufferDataCounts = null;
            }
            if (m_SensorBatteries != null)
            {
                m_SensorBatteries = null;
            }
        }

        /// <summary>
        /// 同步盒配置
        /// </summary>
        bool m_EnableSyncBox = false; //是否使用同步盒



        /// <summary>
        /// Closing raises FormMain_FormClosed, which stops the threads and saves settings. Between
        /// S and T this button is disabled.
        /// </summary>
        private void btClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms. It forwards the channel selection, pulls status
        /// arrays by reference, converts battery readings, derives a signal level per channel,
        /// redraws the state control and rebuilds the hidden diagnostics text.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (m_GettingDatasByDordeTia != null)
            {
                int syncPointsFromBufferFromSyncBox = 0;
                m_GettingDatasByDordeTia.EnableSensors(ucSensorState1.m_IsSensorSelecteds);
                // The status fields are passed by reference for GetSensorInfo to fill. The
                // sync-point count is a local value, shown only when the sync box has channels.
                m_GettingDatasByDordeTia.GetSensorInfo(ref m_IsSensorConnecteds, ref m_SensorBufferDataCounts, ref m_SensorLostDataCounts, ref m_SensorBatteries, ref syncPointsFromBufferFromSyncBox);
                // A reading of 2300 maps to (2300 − 2100) / 400 = 0.5. Readings outside 2100–2500
                // give values below 0 or above 1 and are passed on unchanged.
                for (int i = 0; i < m_SensorBatteries.Length; i++)
                {
                    //电池电压2100~2500映射为0~1
                    m_SensorBatteries[i] = (m_SensorBatteries[i] - 2100) / (2500 - 2100);
                }

                // The label text itself serves as the state here. When it equals the text set in
                // the designer and by the T command, every channel gets level 3.
                if (this.lbCurrentStateForDataTransmission.Text == "肌电停止发送数据！")
                {
                    for (int i = 0; i < m_SensorWifiIntensities.Length; i++)
                    {
                        m_SensorWifiIntensities[i] = 3;
                    }
                }
                else
                {
                    // Otherwise, channel k of box i maps to index i × 8 + k; for example, box 1
                    // channel 3 is slot 11. It gets 0 while data is being received and 2 when not.
                    for (int i = 0; i < m_BoxCountForSensor; i++)
                    {
                        for (int k = 0; k < m_ChannelCountPerBoxForSensor; k++)
                        {
                            if (m_GettingDatasByDordeTia.m_ReadSensors[i].m_IsCurrentChannelDataReceivings[k])
                            {
                                m_SensorWifiIntensities[i * m_ChannelCountPerBoxForSensor + k] = 0;
                            }
                            else if (!m_GettingDatasByDordeTia.m_ReadSensors[i].m_IsCurrentChannelDataReceivings[k])
                            {
                                m_SensorWifiIntensities[i * m_ChannelCountPerBoxForSensor + k] = 2;
                            }
                        }
                    }
                }
                this.ucSensorState1.Drawing(m_ChannelCountMaximumForSensor, m_IsSensorConnecteds, m_SensorWifiIntensities, m_SensorBatteries);

                //参数显示
                string strTemp = "";
                string lostPackets = "";
                // Each count is padded to three digits, so 5 becomes "005". A line break follows
                // index m_ChannelCountPerBoxForSensor − 1, so with two boxes the first box's eight
                // values fill one line and the second box's fill the next.
                for (int i = 0; i < m_SensorLostDataCounts.Length; i++)
                {
                    lostPackets += (m_SensorLostDataCounts[i]).ToString("000") + " ";
                    if (i == m_ChannelCountPerBoxForSensor - 1)
                    {
                        lostPackets += "\r\n";
                    }
                }
                strTemp = "丢包:\r\n" + lostPackets;
                lostPackets = "";
                for (int i = 0; i < m_SensorBufferDataCounts.Length; i++)
                {
                    // Buffer counts are rounded down to hundreds by integer division; for example,
                    // 257 becomes 200.
                    lostPackets += ((m_SensorBufferDataCounts[i] / 100) * 100).ToString("000") + " ";
                    if (i == m_ChannelCountPerBoxForSensor - 1)
                    {
                        lostPackets += "\r\n";
                    }
                }
                strTemp += ("\r\n\r\n缓存:\r\n" + lostPackets);
                if (m_ChannelCountPerBoxForSyncBox != 0)
                {
                    strTemp += ("\r\n同步:" + ((syncPointsFromBufferFromSyncBox / 100) * 100).ToString("000"));
                }
                // llInfo is hidden by default, and FormMain_KeyDown toggles it with the P key.
                llInfo.Text = strTemp;
            }
        }

        /// <summary>
        /// 滤波下限频率
        /// </summary>
        double[] m_FilterFc1s = null;

        /// <summary>
        /// 滤波上限频率
        /// </summary>
        double[] m_FilterFc2s = null;

        /// <summary>
        /// 滤波阶数
        /// </summary>
        int[] m_FilterNs = null;

        /// <summary>
        /// 滤波方式
        /// </summary>
        string[] m_FilterTypes = null;

        /// <summary>
        /// Loads the chosen channel's stored filter into the inputs, so editing starts from the
        /// current values. All shows the settings of channel 1 (index 0). Setting cBFilterType.Text
        /// here also raises its handler, which enables the matching inputs.
        /// </summary>
        private void cBChannelNoForFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            int channelNo = -1;
            if (cBChannelNoForFilter.Text == "All")
            {
                channelNo = 0;//方便后面替换数据
            }
            else
            {
                channelNo = Convert.ToInt32(cBChannelNoForFilter.Text) - 1;
            }
            //同步已经有的值
            try
            {
                // The catch absorbs an index outside the arrays, as happens with zero channels,
                // and a stored value beyond a numeric input's range. Inputs after the failing
                // assignment keep their previous values.
                cBFilterType.Text = m_FilterTypes[channelNo];
                numericUpDownButterN.Value = m_FilterNs[channelNo];
                numericUpDownFc1.Value = (decimal)m_FilterFc1s[channelNo];
                numericUpDownFc2.Value = (decimal)m_FilterFc2s[channelNo];
            }
            catch
            {
            }
        }

        /// <summary>
        /// Enables only the inputs each type uses: low-pass uses the order and upper cutoff,
        /// high-pass the order and lower cutoff, and band-pass all three. Any other text, such as
        /// the ini default type, disables all three.
        /// </summary>
        private void cBFilterType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cBFilterType.Text == "低通")
            {
                numericUpDownButterN.Enabled = true;
                numericUpDownFc1.Enabled = false;
                numericUpDownFc2.Enabled = true;
            }
            else if (cBFilterType.Text == "高通")
            {
                numericUpDownButterN.Enabled = true;
                numericUpDownFc1.Enabled = true;
                numericUpDownFc2.Enabled = false;
            }
            else if (cBFilterType.Text == "带通")
            {
                numericUpDownButterN.Enabled = true;
                numericUpDownFc1.Enabled = true;
                numericUpDownFc2.Enabled = true;
            }
            else
            {
                numericUpDownButterN.Enabled = false;
                numericUpDownFc1.Enabled = false;
                numericUpDownFc2.Enabled = false;
            }
        }

        /// <summary>
        /// Copies the inputs into the per-channel arrays that FunctionForEmgData passes to
        /// GetEmgDatas. Nothing is written to the ini until the form closes.
        /// </summary>
        private void btConfirmFilter_Click(object sender, EventArgs e)
        {
            // Only band-pass requires Fc1 to be below Fc2. Cutoffs of 30 and 499 pass, while 500
            // and 100 are rejected and nothing is stored.
            if (numericUpDownFc1.Value >= numericUpDownFc2.Value&&cBFilterType.Text=="带通")
            {
                MessageBox.Show("滤波频率错误！");
                return;
            }
            if (cBChannelNoForFilter.Text == "All")
            {
                for (int i = 0; i < m_ChannelCountMaximumForSensor; i++)
                {
                    m_FilterTypes[i] = cBFilterType.Text;
                    m_FilterNs[i] = (int)numericUpDownButterN.Value;
                    // The values are truncated to whole hertz before being stored as doubles.
                    m_FilterFc1s[i] = (int)numericUpDownFc1.Value;
                    m_FilterFc2s[i] = (int)numericUpDownFc2.Value;
                }
            }
            // Until a channel is chosen (the ini default "-1" is none) no item is selected.
            else if (cBChannelNoForFilter.SelectedIndex >= 0)
            {
                int channelNo = Convert.ToInt32(cBChannelNoForFilter.Text) - 1;
                m_FilterTypes[channelNo] = cBFilterType.Text;
                m_FilterNs[channelNo] = (int)numericUpDownButterN.Value;
                m_FilterFc1s[channelNo] = (int)numericUpDownFc1.Value;
                m_FilterFc2s[channelNo] = (int)numericUpDownFc2.Value;
            }
        }

        /// <summary>
        /// A left double-click toggles between hidden and minimized, and shown, normal and active.
        /// Because the form has no border or control box, the tray icon is the way back once it is
        /// hidden.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button==MouseButtons.Left)
            {
                if (this.WindowState == FormWindowState.Normal && this.Visible)
                {
                    this.WindowState = FormWindowState.Minimized;
                    this.Hide();
                }
                else if (this.WindowState == FormWindowState.Minimized || !this.Visible)
                {
                    this.Show();
                    this.WindowState = FormWindowState.Normal;
                    this.Activate();
                }
            }
        }

        /// <summary>
        /// The acquisition is disposed before FormConfig opens and recreated afterwards, so no
        /// acquisition object exists while the dialog runs. During transmission this button is
        /// disabled.
        /// </summary>
        private void btConfig_Click(object sender, EventArgs e)
        {
            //网络配置和参数配置页面
            if (m_GettingDatasByDordeTia != null)
            {
                m_GettingDatasByDordeTia.Dispose();
                m_GettingDatasByDordeTia = null;
            }
            FormConfig formConfig = new FormConfig(m_IsEnableTCP);
            formConfig.ShowDialog();
            //网络更改
            if (formConfig.m_IsEnableTCP != m_IsEnableTCP)
            {
                // The flag is flipped before Close so that FormMain_FormClosed writes the new
                // protocol to the ini. The new protocol applies only after a restart.
                m_IsEnableTCP = !m_IsEnableTCP;
                MessageBox.Show("更改了网络协议，退出软件重启！");
                formConfig.Dispose();
                formConfig = null;
                Close();
                return;
            }
            formConfig.Dispose();
            formConfig = null;
            //重新创建数据采集
            if (m_GettingDatasByDordeTia == null)
            {
                // The recreated acquisition gets the channel selection on the next timer tick
                // through EnableSensors, not here.
                m_GettingDatasByDordeTia = new GettingDatas(m_BoxCountForSensor, m_ComPorts, "", false, m_ChannelCountPerBoxForSensor, m_ScreenRefreshTime, m_SecondPerScreen, (int)m_DataSampleRate);
            }
        }

        /// <summary>
        /// KeyPreview is set in the designer, so the form sees the P key even when a child control
        /// has focus. Each press toggles the diagnostics label.
        /// </summary>
        private void FormMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.ToString() == "P")
            {
                llInfo.Visible = !llInfo.Visible;
            }
        }
    }
}
