/*
 * Keeps a UDP link to the EMG server on a background thread. Start parses the JSON config, asks
 * ProgramMonitor to keep the external SDK process running and launches MainCommunication. That
 * loop waits up to five seconds, opens the socket and sends the start command. It then polls every
 * few milliseconds and hands each datagram, decoded as UTF-8, to udpClient_MessageReceived. Stop
 * ends the loop through _shutdownEvent, and lockobj serialises every use of _udpClient.
 */
using ZenreVex.Core.Interfaces;
using ZenreVex.Core.MotorModel;
using ZenreVex.Core.Tool;
using ZenreVex.Sensors.Model;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZenreVex.Sensors
{
    public partial class EMGSensor : ICommunication
    {
        private const string StartCommand = "S";
        private const string StopCommand = "T";
        private const string BatteryLimitCommand = "B";
        /// <summary>
        /// This is the process name ProgramMonitor looks for, so it must match the executable
        /// launched in Start.
        /// </summary>
        private const string processName= "yw-wirlesssdk";
        private UdpClient _udpClient;

        /// <summary>
        /// 上一次错误信息
        /// </summary>
        private string _lastError = string.Empty;

        /// <summary>
        /// 工作开关
        /// </summary>
        private bool _start = true;

        /// <summary>
        /// 最近执行命令时间
        /// </summary>
        private static DateTime _commandTimer = DateTime.Now;

        public event EventHandler<CommunicationControlEvent> ControlEventHandler;
        public event EventHandler<CommunicationDataEvent> DataEventHandler;

        private EmgSensorConfig config;

        object lockobj = new object();

        /// <summary>
        /// 工作连接线程
        /// </summary>
        private Thread MainCommunicationThread;

        /// <summary>
        /// Each Start creates this event and Stop sets it; the loop ends only through this signal,
        /// since _start stays true.
        /// </summary>
        private AutoResetEvent _shutdownEvent;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EMGSensor()
        {
        }

        public EmgSensorConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        public bool Start(String param)
        {
            config = JsonConvert.DeserializeObject<EmgSensorConfig>(param)!;
            ProgramMonitor.EnsureProcessRunningWithRetryAsync(processName, @"C:\EMGSDK\yw-wirlesssdk.exe", 3, 1500, true);
            _shutdownEvent = new AutoResetEvent(false);
            MainCommunicationThread = new Thread(MainCommunication);
            MainCommunicationThread.IsBackground = true;
            MainCommunicationThread.Start();
            return true;
        }

        private void MainCommunication()
        {
            // 处理消息循环
            bool shutdownSignal = false;
            // Built once and passed by ref to Receive, which overwrites it with each datagram's
            // sender, so it names the server only until the first receive.
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(config.ServerIpEndPoint.IpAddr), config.ServerIpEndPoint.Port);
            shutdownSignal = _shutdownEvent.WaitOne(5000);
            if (shutdownSignal) return;  // Stop came during the wait: the event is spent, so end here
            // A failure here is only logged and leaves _udpClient null, so each pass then ends in
            // the general catch below.
            ReOpenUdpPort();
            while (_start)
            {
                try
                {
                    lock (lockobj)
                    {
                        if (ToolClass.TimeDiff(_commandTimer) > config.CommandTimeOut)
                        {
                            _commandTimer = DateTime.Now;
                        }

                        // Available is checked first so the blocking Receive runs only when a
                        // datagram is already queued. This keeps the lock short and lets the 2 ms
                        // wait drive the polling rate.
                        if (_udpClient.Client.Available > 0)
                        {
                            _commandTimer = DateTime.Now;
                            var ReceiveBytes = _udpClient.Receive(ref remoteEP);
                            string receivedMessage = Encoding.UTF8.GetString(ReceiveBytes);
                            udpClient_MessageReceived(receivedMessage);   //处理消息
                        }
                    }
                    // The 2 ms wait sits outside the lock so SentStopCommand can get in between
                    // polls, and it doubles as the shutdown check.
                    shutdownSignal = _shutdownEvent.WaitOne(2);
                }
                catch (ThreadInterruptedException ex)
                {
                    LogHelper.Debug(ex);
                    LogHelper.Debug("数据连接线程终止！");
                }
                catch (Exception ex)
                {
                    // An exception is logged only when its message differs from the previous one,
                    // so a repeating failure writes one entry; the loop then backs off 200 ms.
                    if (_lastError != ex.Message)
                    {
                        LogHelper.Error(ex);
                    }
                    _lastError = ex.Message;
                    shutdownSignal = _shutdownEvent.WaitOne(200);
                }

                // 检查是否收到关闭信号
                if (shutdownSignal)
                {
                    LogHelper.Debug("收到关闭信号，退出工作循环。");
                    break; // 退出循环
                }
            }

            LogHelper.Info("Comunication Thread Stoped!");

        }

        /// <summary>
        /// Closes any previous socket and binds a new one to LocalIpEndPoint.Port on all local
        /// addresses. It then sends the start command to the server endpoint. If binding, parsing
        /// or sending throws, it logs the error and returns false.
        /// </summary>
        private bool ReOpenUdpPort()
        {
            try
            {
                lock (lockobj)
                {
                    if (this._udpClient != null)
                    {
                        this._udpClient.Close();
                        this._udpClient = null;
                    }

                    this._udpClient = new UdpClient(config.LocalIpEndPoint.Port);
                    byte[] send_buffer = Encoding.UTF8.GetBytes(EMGSensor.StartCommand);
                    _udpClient.Send(send_buffer, send_buffer.Length, new IPEndPoint(IPAddress.Parse(config.ServerIpEndPoint.IpAddr), config.ServerIpEndPoint.Port));

                    return true;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return false;

        }
        private void PublishControlMessage(CommunicationControlEvent message)
        {
            if (this.ControlEventHandler == null)
            {
                return;
            }
            this.ControlEventHandler?.Invoke(this, message);
        }

        private void PublishDataMessage(CommunicationDataEvent message)
        {
            if (this.DataEventHandler == null)
            {
                return;
            }
            this.DataEventHandler?.Invoke(this, message);
        }


        /// <summary>
        /// Start must have run first, since _shutdownEvent is created there. The loop sees the
        /// signal at its next wait, and after 2000 ms Stop returns whether or not the thread has
        /// ended.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            if (MainCommunicationThread != null && MainCommunicationThread.IsAlive)
            {
                if (!MainCommunicationThread.Join(2000))
                {
                    Console.WriteLine("工作线程未正常退出，尝试请求线程停止。");
                }
            }
            _udpClient?.Close();
            _udpClient = null;
        }

        /// <summary>
        /// Uses the socket opened by the loop; taking lockobj keeps the send from overlapping a
        /// receive or a reopen.
        /// </summary>
        public void SentStopCommand()
        {
            lock (lockobj)
            {
                byte[] send_buffer = Encoding.UTF8.GetBytes(EMGSensor.StopCommand);
                _udpClient.Send(send_buffer, send_buffer.Length, new IPEndPoint(IPAddress.Parse(config.ServerIpEndPoint.IpAddr), config.ServerIpEndPoint.Port));
            }
        }
    }
}
