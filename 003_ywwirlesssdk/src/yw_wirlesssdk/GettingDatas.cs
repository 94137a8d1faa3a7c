/*
 * Collects EMG samples from several wireless sensor receivers and an optional 8-channel sync box,
 * each on its own serial port, and hands them to the UI in fixed-size blocks. The constructor
 * builds one ReadSensor per receiver port, plus a ReadSyncBox when the sync box is enabled. It
 * sizes every per-channel buffer as receivers × channels per box plus the sync channels.
 * StartReceiving, or StartReadFlash for replay, must run before GetEmgDatas: it stops the devices,
 * measures their time differences on parallel threads, aligns their DataId offsets and restarts
 * reception. GetEmgDatas is then polled; once every receiving channel holds the next block, it
 * copies that block out, removes it from the readers' lists, slides it into a rolling raw window
 * and filters that window per channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.IO.Ports;
using System.IO;
using System.Management;
using System.Timers;
using System.Media;
using System.Windows.Forms;

namespace yw_wirlesssdk
{
    public class GettingDatas
    {
        /// <summary>
        /// Block counter used by GetEmgDatas: the block it asks for starts at DataId m_NextId ×
        /// block length minus each channel's delete offset. StartReceiving and StartReadFlash reset
        /// it to 0. GetEmgDatas advances it both after delivering a block and when the block turns
        /// out to be already gone.
        /// </summary>
        public int m_NextId;//下一个要读取的数据文件的道数编号（从第0开始），其在缓冲区值，不一定是从0开始
        /// <summary>
        /// Initial value only; the constructor replaces it with the value from System.ini, and
        /// ChangeSensorParameter updates it and writes it back.
        /// </summary>
        int m_DataSendInterval=200;

        int m_DataSampleRate=-1;//每秒的数据采样次数，即每秒的采样频率（Hz）
        float m_ScreenRefreshTime=-1;//EMG屏幕更新（即数据读取）的时间间隔，单位为秒（s）
        int m_DataId;//数据文件的某个数据的序号，延用上一次屏幕采样数据的结束编号，不一定是从0开始
        /// <summary>
        /// Also the column count of m_CurrentTempDatas; e.g. 1000 Hz with a 0.1 s refresh gives 100
        /// samples per block.
        /// </summary>
        int m_DataCount = -1;//每次从屏幕上采（读取）的EMG数据个数 = dataSampleRate * screenRefreshTime

        string[] m_ComPortForSensors;//3个传感器接收器接入电脑的串口号
        public ReadSensor[] m_ReadSensors;//从传感器读取EMG数据的对象数组
        /// <summary>
        /// Row order matches the other per-channel collections: receiver i, channel j sits at row i
        /// × channels-per-box + j, and the sync box rows follow all sensor rows.
        /// </summary>
        float[,] m_CurrentTempDatas;//储存当前3个ReadEmg对象的所有道的n个EMG数据的二维矩阵

        /// <summary>
        /// Each entry is replaced by the filter output for every delivered block; only the newest
        /// block's slice of it is copied to the caller.
        /// </summary>
        List<double[]> m_FilterDatas;//储存最新m_RawDatas滤波后数据的1维数组，大小为dataSampleRate * 0.4，即与一道的数据个数

        /// <summary>
        /// Sliding window per channel: it fills block by block, then shifts left by one block on
        /// each call, so the newest block always sits at the end.
        /// </summary>
        List<double[]> m_RawDatas;//储存最新dataSampleRate * 0.4个原始数据的一维数组
        /// <summary>
        /// Number of blocks currently held in m_RawDatas, capped at window length / block length;
        /// the newest block starts at (counter − 1) × block length. StartReceiving and
        /// StartReadFlash reset it to 0.
        /// </summary>
        int m_CounterForFilter=-1;//计数count来进行数据移动与保存，前count次采样的数据会被移动

        int m_ChannelCountPerBoxForSensor = -1;//每个传感器接收器的EMG通道数
        /// <summary>
        /// 8 when the sync box is enabled, 0 otherwise; most methods test this value to decide
        /// whether a sync box exists.
        /// </summary>
        int m_ChannelCountPerBoxForSyncBox = -1;//同步盒的EMG通道数

        ReadSyncBox m_ReadSyncBox;

        /// <summary>
        /// Indexed by thread id: receivers use 0..n−1, and the sync box, when present, uses n. Each
        /// entry is true while that thread's device ReadingTimes call is running.
        /// </summary>
        bool[] m_IsReadingTimes;//判断3个以及同步盒是否全部开始读取一次时间差的值

        /// <summary>
        /// Shared by all time-reading threads through ref; ReadingTimes creates it when null and
        /// drops it at the end.
        /// </summary>
        Stopwatch m_StopwatchForReadTime;

        /// <summary>
        /// Passed by ref to every device so all threads update the same value; reset to −1 at the
        /// start of each ReadingTimes and copied into every device afterwards.
        /// </summary>
        long m_MaxTimeDifference = -1;//保存读取时间差过程中得到的最大的时间差

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sensorReceiverCount">传感器接收器个数</param>
        /// <param name="comPortForSensors">每个传感器接收器的串口号</param>
        /// <param name="comPortForSyncBox">同步盒的串口号</param>
        /// <param name="enableSyncBox">是否使用同步盒</param>
        /// <param name="channelCountPerBoxForSensor">每个传感器接收器的通道数</param>
        /// <param name="screenRefreshTime">EMG屏幕更新（即数据读取）的时间间隔，单位为秒（s）</param>
        /// <param name="secondPerScreen">秒/屏幕，1屏幕的秒数</param>
        /// <param name="dataSampleRate">每秒的数据采样次数，即每秒的采样频率（Hz）</param>
        public GettingDatas(int sensorReceiverCount, string[] comPortForSensors,
                            string comPortForSyncBox, bool enableSyncBox,
                            int channelCountPerBoxForSensor, float screenRefreshTime,
                            float secondPerScreen, int dataSampleRate)
        {
            m_ScreenRefreshTime = screenRefreshTime;
            m_ChannelCountPerBoxForSensor = channelCountPerBoxForSensor;
            m_DataSampleRate = dataSampleRate;

            // The sync box always contributes exactly 8 channels, placed after all sensor
            // channels.
            if (enableSyncBox == true)
            {
                m_ChannelCountPerBoxForSyncBox = 8;
            }
            else
            {
                m_ChannelCountPerBoxForSyncBox = 0;
            }

            Other.IniFile iniFile = new Other.IniFile(Application.StartupPath + "\\INIFile\\System.ini");
            // Read from the SensorDataSendInterval section of System.ini in the startup folder;
            // the stored text must parse as an integer or Convert.ToInt32 throws.
            m_DataSendInterval = Convert.ToInt32(iniFile.Read("SensorDataSendInterval", "value", "100"));
            iniFile = null;

            m_ComPortForSensors = comPortForSensors;

            // Block length in samples, e.g. 2000 Hz × 0.05 s = 100.
            m_DataCount = Convert.ToInt32(dataSampleRate * screenRefreshTime);
            if (m_CurrentTempDatas == null)
            {
                // Rows = receivers × channels per box + sync channels, e.g. 2 × 8 + 8 = 24.
                m_CurrentTempDatas = new float[sensorReceiverCount * m_ChannelCountPerBoxForSensor+ m_ChannelCountPerBoxForSyncBox, m_DataCount];
            }

            //m_FilterDatasに参加する
            if (m_FilterDatas == null)
            {
                m_FilterDatas = new List<double[]>();
                for (int i = 0; i < sensorReceiverCount * m_ChannelCountPerBoxForSensor + m_ChannelCountPerBoxForSyncBox; i++)
                {
                    // For a whole number of blocks to fit, the window length should be a multiple
                    // of m_DataCount. For example, 1000 Hz gives 400 = 4 blocks of 100. A block
                    // longer than 0.4 s makes the window one block long.
                    double[] d = new double[Math.Max((int)(dataSampleRate * 0.4f), (int)(dataSampleRate * screenRefreshTime))];
                    m_FilterDatas.Add(d);
                }
            }
            //m_RawDatasをinit

            if (m_RawDatas == null)
            {
                m_RawDatas = new List<double[]>();
                for (int i = 0; i < sensorReceiverCount * m_ChannelCountPerBoxForSensor + m_ChannelCountPerBoxForSyncBox; i++)
                {
                    // Same length as the filter window, so raw and filtered arrays line up index
                    // for index.
                    double[] k = new double[Math.Max((int)(dataSampleRate * 0.4f), (int)(dataSampleRate * screenRefreshTime))];
                    m_RawDatas.Add(k);
                }
            }

            int size=0;
            // One flag per receiver, plus one for the sync box, matching the thread count
            // ReadingTimes starts.
            if (m_ChannelCountPerBoxForSyncBox == 0)
            {
                size = sensorReceiverCount;
            }
            else
            {
                size = sensorReceiverCount + 1;
            }
            if (m_IsReadingTimes == null)
            {
                m_IsReadingTimes = new bool[size];
            }

            //m_ReadSensors动态创建（对象初始化）
            if (m_ReadSensors == null)
            {
                m_ReadSensors = new ReadSensor[sensorReceiverCount];
                for (int i = 0; i < sensorReceiverCount; i++)
                {
                    // Receiver i takes the port at index i of comPortForSensors, so that array
                    // needs at least sensorReceiverCount entries. Its sensor-ID file is
                    // SensorIdForBox{i}.ini, e.g. SensorIdForBox1.ini for the second receiver.
                    m_ReadSensors[i] = new ReadSensor(m_ComPortForSensors[i],
                                                m_ChannelCountPerBoxForSensor,
                                                m_DataSampleRate,
                                                Application.StartupPath + "\\INIFile\\SensorIdForBox" + i + ".ini",
                                                m_DataSendInterval);
                }
            }

            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                if (m_ReadSyncBox == null)
                {
                    // m_ReadSyncBox exists only when the sync box is enabled; elsewhere it is
                    // reached only behind a sync-channel check.
                    m_ReadSyncBox = new ReadSyncBox(comPortForSyncBox, m_ChannelCountPerBoxForSyncBox, dataSampleRate);
                }
            }
        }

        /// <summary>
        /// 等待指定的时间，期间处理界面消息
        /// </summary>
        /// <param name="ms">等待的时间（毫秒）</param>
        private void Wait(int ms)
        {
            // Spins on the calling thread while pumping window messages through
            // Application.DoEvents, so the UI keeps responding. The body runs at least once, so ms
            // ≤ 0 still processes one batch of messages; the loop exits once more than ms
            // milliseconds have passed.
            Stopwatch delaySw = new Stopwatch();
            delaySw.Start();
            do
            {
                Application.DoEvents();
            }
            while (delaySw.ElapsedMilliseconds <= ms);
            delaySw.Stop();
            delaySw = null;
        }

        /// <summary>
        /// 关闭和打开传感器数据的采集
        /// </summary>
        /// <param name="isUseds">每个Sensor对象是否使用：true = 使用，false = 不使用</param>
        public void EnableSensors(bool[] isUseds)
        {
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                for (int j = 0; j < m_ChannelCountPerBoxForSensor; j++)
                {
                    // isUseds is flat in channel-row order: entry i × N + j is receiver i, channel
                    // j. E.g. with 8 channels, entry 10 switches channel 2 of receiver 1. The
                    // array must cover every receiver channel; sync box channels are not part of
                    // it.
                    m_ReadSensors[i].EnableSensors(j, isUseds[i * m_ChannelCountPerBoxForSensor + j]);
                }
            }
        }

        /// <summary>
        /// 更改传感器参数
        /// </summary>
        /// <param name="type">选择要改变的模式</param>
        /// <param name="value">设置改变的值</param>
        /// <param name="enableFlash">是否使能打开Flash功能（用于记录传感器参数值，断电传感器参数不会丢失） </param>
        public void ChangeSensorParameter(string type, int value, bool enableFlash)
        {
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // Every receiver gets the command first; the two types below also update this
                // object's own state and save the value to System.ini.
                m_ReadSensors[i].ChangeSensorParameter(type, value, enableFlash);
            }

            //更改传感器的数据发送间隔时间和包大小
            if (type == "sensorDataSendInterval")
            {
                m_DataSendInterval = value;
                for (int i = 0; i < m_ReadSensors.Length; i++)
                {
                    // Packet size follows the send interval at 1.5 bytes per unit, e.g. an
                    // interval of 100 gives 150 bytes.
                    m_ReadSensors[i].m_ByteNumberPerPacket = Convert.ToInt32(m_DataSendInterval * 1.5f);
                }

                Other.IniFile iniFile = new Other.IniFile(Application.StartupPath + "\\INIFile\\System.ini");
                // Saved so the next constructor reads the same interval.
                iniFile.Write("SensorDataSendInterval", "value", value.ToString());
            }
            //更改传感器的数据采样率
            else if (type == "sensorDataSampleRate")
            {
                m_DataSampleRate = value;
                for (int i = 0; i < m_ReadSensors.Length; i++)
                {
                    // Also kept here, because GetEmgDatas takes its block length and the filters'
                    // sampling rate from m_DataSampleRate.
                    m_ReadSensors[i].m_DataSampleRate = m_DataSampleRate;
                }

                Other.IniFile iniFile = new Other.IniFile(Application.StartupPath + "\\INIFile\\System.ini");
                iniFile.Write("SensorDataSampleRate", "value", value.ToString());

            }
        }

        /// <summary>
        /// 主界面获取传感器的信息
        /// </summary>
        /// <param name="isSensorConnecteds">传感器是否连接上：1 = 未连接，0 = 已连接</param>
        /// <param name="bufferDataCounts">3个传感器的缓冲区数据</param>
        /// <param name="lostDataCounts">3个传感器丢包个数</param>
        /// <param name="batteries">3个传感器的电池电量</param>
        /// <param name="bufferDataCountForSync">同步盒的缓冲区数据</param>
        public void GetSensorInfo(ref int[] isSensorConnecteds,
                                  ref int[] bufferDataCounts,
                                  ref int[] lostDataCounts,
                                  ref float[] batteries,
                                  ref int bufferDataCountForSync)
        {
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                for (int j = 0; j < m_ChannelCountPerBoxForSensor; j++)
                {
                    // The output arrays use the flat index i × N + j and must be at least
                    // receivers × N long; values are snapshots of the readers' current state.
                    isSensorConnecteds[i * m_ChannelCountPerBoxForSensor + j] = m_ReadSensors[i].m_systemSensorInfo.ConnectStates[j];
                    bufferDataCounts[i * m_ChannelCountPerBoxForSensor + j] = m_ReadSensors[i].m_List_SensorDatas[j].Count;
                    lostDataCounts[i * m_ChannelCountPerBoxForSensor + j] = m_ReadSensors[i].m_LostDataCounts[j];
                    batteries[i * m_ChannelCountPerBoxForSensor + j] = m_ReadSensors[i].m_systemSensorInfo.Batteries[j];
                }
            }

            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                // The sync box buffer level is taken from its channel 0 list; without a sync box,
                // bufferDataCountForSync is left as the caller passed it.
                bufferDataCountForSync = m_ReadSyncBox.m_List_EmgChannelDatas[0].Count;
            }
        }

        /// <summary>
        /// 获取传感器的连接状态
        /// </summary>
        /// <param name="isSensorConnecteds">传感器是否连接上：1 = 未连接，0 = 已连接</param>
        public void GetSensorConnectionState(ref int[] isSensorConnecteds)
        {
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                for (int j = 0; j < m_ChannelCountPerBoxForSensor; j++)
                {
                    // Same flat layout as GetSensorInfo, copying only the connection flags.
                    isSensorConnecteds[i * m_ChannelCountPerBoxForSensor + j] = m_ReadSensors[i].m_systemSensorInfo.ConnectStates[j];
                }
            }
        }

        /// <summary>
        /// 重启数据收到的丢包个数为0
        /// </summary>
        public void ResetLostDataValue()
        {
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                for (int j = 0; j < m_ChannelCountPerBoxForSensor; j++)
                {
                    // Clears only the sensor receivers' lost-packet counters; the sync box has
                    // none here.
                    m_ReadSensors[i].m_LostDataCounts[j] = 0;
                }
            }
        }

        /// <summary>
        /// 断开单个传感器
        /// </summary>
        /// <param name="sensorId">传感器的ID号</param>
        public void DisConnectOneSensor(int sensorId)
        {
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // sensorId is 1-based across receivers: 1..N goes to receiver 0 and N+1..2N to
                // receiver 1, as a local ID. For example, with N = 8, ID 11 becomes sensor 3 on
                // receiver 1. IDs beyond 2N, or of a receiver not present, are ignored.
                if (i == 0 && sensorId >= 1 && sensorId <= m_ChannelCountPerBoxForSensor)
                {
                    m_ReadSensors[0].DisConnectSensor(sensorId);
                }
                else if (i == 1 && sensorId > m_ChannelCountPerBoxForSensor && sensorId <= m_ChannelCountPerBoxForSensor * 2)
                {
                    m_ReadSensors[1].DisConnectSensor(sensorId - m_ChannelCountPerBoxForSensor);
                }
            }
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                for (int j = 1; j <= m_ChannelCountPerBoxForSensor; j++)
                {
                    // Local sensor IDs run 1..N, so every sensor on every receiver gets a
                    // disconnect. The 50 ms pause after each command blocks the caller for about
                    // receivers × N × 50 ms, e.g. 2 × 8 × 50 = 800 ms.
                    m_ReadSensors[i].DisConnectSensor(j);
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// 发送给同步盒传输信号过程的持续时间和信号的延时
        /// </summary>
        /// <param name="type">设置的类型，例如高电平或低电平信号的维持时间、同步盒信号的延时</param>
        /// <param name="time">设置的时间</param>
        public void SendTrigger(string type, int time)
        {

            // Without a sync box the call does nothing.
            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                m_ReadSyncBox.SendTrigger(type, time);
            }
        }

        public void ChangeTriggerHL()
        {
            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
            }
        }

        /// <summary>
        /// 开始读取时间差的线程函数
        /// </summary>
        /// <param name="boxid">传感器接收器的编号[0, 3]</param>
        void FunctionForStartReadingTimes(Object boxid)
        {
            int id = Convert.ToInt32(boxid);
            // The sync box thread is the one whose id equals the receiver count, e.g. id 2 when
            // there are two receivers.
            if (m_ChannelCountPerBoxForSyncBox != 0 && id == m_ReadSensors.Length)//读取同步盒的时间差
            {
                m_IsReadingTimes[id] = true;
                m_ReadSyncBox.ReadingTimes(ref m_MaxTimeDifference, ref m_StopwatchForReadTime);
                m_IsReadingTimes[id] = false;
            }
            else//读取传感器的时间差
            {
                if (id == 0)
                {
                    // The flag stays true for the whole device call, so ReadingTimes can tell
                    // which threads are still measuring; receivers are dispatched by ids 0 to 3.
                    m_IsReadingTimes[id] = true;
                    m_ReadSensors[id].ReadingTimes(ref m_MaxTimeDifference, ref m_StopwatchForReadTime);
                    m_IsReadingTimes[id] = false;
                }
                else if (id == 1)
                {
                    m_IsReadingTimes[id] = true;
                    m_ReadSensors[id].ReadingTimes(ref m_MaxTimeDifference, ref m_StopwatchForReadTime);
                    m_IsReadingTimes[id] = false;
                }
                else if (id == 2)
                {
                    m_IsReadingTimes[id] = true;
                    m_ReadSensors[id].ReadingTimes(ref m_MaxTimeDifference, ref m_StopwatchForReadTime);
                    m_IsReadingTimes[id] = false;
                }
                else if (id == 3)
                {
                    m_IsReadingTimes[id] = true;
                    m_ReadSensors[id].ReadingTimes(ref m_MaxTimeDifference, ref m_StopwatchForReadTime);
                    m_IsReadingTimes[id] = false;
                }
            }
        }

        /// <summary>
        /// 读取时间差
        /// </summary>
        public void ReadingTimes()
        {
            // −1 means nothing has been measured yet, before the threads start raising the shared
            // maximum.
            m_MaxTimeDifference = -1;

            int threadSize = 0;

            if (m_ChannelCountPerBoxForSyncBox == 0)
            {
                threadSize = m_ReadSensors.Length;
            }
            else
            {
                threadSize = m_ReadSensors.Length + 1;
            }

            // One thread per receiver, plus one for the sync box; each is started with its index
            // as the argument, which FunctionForStartReadingTimes maps back to a device.
            Thread[] readTimeDifferenceThreads = new Thread[threadSize];
            for (int i = 0; i < readTimeDifferenceThreads.Length; i++)
            {
                readTimeDifferenceThreads[i] = new Thread(FunctionForStartReadingTimes);
            }

            // Started before any thread runs, so every device measures against the same clock.
            if (m_StopwatchForReadTime == null)
            {
                m_StopwatchForReadTime = new Stopwatch();
                m_StopwatchForReadTime.Start();
            }

            for (int i = 0; i < readTimeDifferenceThreads.Length; i++)
            {
                readTimeDifferenceThreads[i].Start(i);
            }

            for (int i = 0; i < readTimeDifferenceThreads.Length; i++)
            {
                // Blocks the caller until every device thread has finished.
                readTimeDifferenceThreads[i].Join();
            }

            // After the joins, the flags are polled every 100 ms until all are false.
            bool temp = true;
            while (temp)
            {
                temp = false;
                for (int i = 0; i < readTimeDifferenceThreads.Length; i++)
                {
                    if (m_IsReadingTimes[i] == true)
                    {
                        Thread.Sleep(100);
                        temp = true;
                        break;
                    }
                }
            }
            readTimeDifferenceThreads = null;
            m_StopwatchForReadTime.Stop();
            // Nulled so that the next ReadingTimes starts a fresh stopwatch.
            m_StopwatchForReadTime = null;

            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // Every receiver, and the sync box below, gets the same overall maximum rather
                // than its own measurement.
                m_ReadSensors[i].m_MaxTimeDifferenceForEverySensorChannel = m_MaxTimeDifference;
            }

            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                m_ReadSyncBox.m_MaxTimeDifferenceForSyncBox = m_MaxTimeDifference;
            }
        }

        /// <summary>
        /// 开始接收传感器请求
        /// </summary>
        /// <param name="llRecordState">接收状态显示Label</param>
        /// <param name="isEnableFlash">是否使能打开Flash功能（用于记录传感器参数值，断电传感器参数不会丢失）</param>
        public void StartReceiving(ref Label llRecordState, bool isEnableFlash)
        {
            // Runs synchronously and blocks for at least 1.8 s of fixed sleeps plus the
            // time-difference reading, setting the label text between steps.
            llRecordState.Text = "等待...";

            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // Auto-connecting stays off for the whole restart and is switched back on only at
                // the end.
                m_ReadSensors[i].EnableAutoConnecting(false);
            }

            //取消接收触发业务
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // Detaching first means the later += leaves exactly one handler per port even when
                // StartReceiving runs more than once; removing a handler that is not attached has
                // no effect.
                m_ReadSensors[i].m_SerialPort.DataReceived -= new SerialDataReceivedEventHandler(m_ReadSensors[i].m_SerialPort_DataReceived);
            }
            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                m_ReadSyncBox.m_IsCanReadCOMData = false;
                m_ReadSyncBox.m_SerialPort.DataReceived -= new SerialDataReceivedEventHandler(m_ReadSyncBox.m_SerialPort_DataReceived);
            }

            //给传感器发送停止采集的命令
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // The stop commands go out while no DataReceived handler is attached.
                m_ReadSensors[i].m_SerialPort.WriteLine("AT+SENDALL=1,z");
            }
            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                m_ReadSyncBox.m_SerialPort.WriteLine("z");
            }

            //m_CurrentTempDatasの値は変更され、波形の開始点が合格する
            for (int i = 0; i < m_CurrentTempDatas.GetLength(0); i++)
            {
                for (int j = 0; j < m_CurrentTempDatas.GetLength(1); j++)
                {
                    m_CurrentTempDatas[i, j] = 0;
                }
            }
            // Zeroing the display matrix and resetting both counters makes the first block after
            // the restart begin a fresh filter window.
            m_CounterForFilter = 0;
            m_NextId = 0;

            llRecordState.Text = "开始读取时间...";
            // Fixed pause before measuring time differences.
            Thread.Sleep(800);

            //读取传感器时间差
            ReadingTimes();

            // ReadyReceiving runs only after ReadingTimes, once each reader holds the shared
            // maximum.
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                m_ReadSensors[i].ReadyReceiving();
            }

            //设置采集命令，然后配置数据接路
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // Handlers are reattached before any start command is sent.
                m_ReadSensors[i].m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_ReadSensors[i].m_SerialPort_DataReceived);
            }
            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                m_ReadSyncBox.m_IsCanReadCOMData = true;
                m_ReadSyncBox.m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_ReadSyncBox.m_SerialPort_DataReceived);
            }

            //激活传感器开始接收实时数据
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // A 10 ms gap separates the start commands of successive receivers.
                m_ReadSensors[i].SendStartReceiveCommand(i, isEnableFlash);
                Thread.Sleep(10);
            }

            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                m_ReadSyncBox.StartReceivingCommand();
            }

            Thread.Sleep(1000);

            //需要删除的数据
            int maxDel = 99999;
            // Starting at 99999, the search finds the smallest delete offset over all sensor
            // channels and the sync box.
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                for (int j = 0; j < m_ChannelCountPerBoxForSensor; j++)
                {
                    if (m_ReadSensors[i].m_NeedDelDataCounts[j] < maxDel)
                    {
                        maxDel = m_ReadSensors[i].m_NeedDelDataCounts[j];
                    }
                }
            }
            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                if (m_ReadSyncBox.m_NeedDelDataCount < maxDel)
                {
                    maxDel = m_ReadSyncBox.m_NeedDelDataCount;
                }
            }

            //删除数据
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                for (int j = 0; j < m_ChannelCountPerBoxForSensor; j++)
                {
                    // Subtracting the smallest offset keeps the differences between channels and
                    // makes the smallest zero; e.g. offsets 5, 7 and 3 become 2, 4 and 0.
                    // GetEmgDatas shifts each channel's expected DataId by these values.
                    m_ReadSensors[i].m_NeedDelDataCounts[j] = m_ReadSensors[i].m_NeedDelDataCounts[j] - maxDel;
                }
            }
            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                m_ReadSyncBox.m_NeedDelDataCount = m_ReadSyncBox.m_NeedDelDataCount - maxDel;
            }

            //传感器接收器接收数据标志
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // Receiving flags are set only after the offsets are aligned.
                m_ReadSensors[i].m_IsAllChannelsDataReceiving = true;
            }

            //同步盒接收数据标志
            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                m_ReadSyncBox.m_IsDataReceiving = true;
            }

            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // Auto-connecting is re-enabled only once reception is running.
                m_ReadSensors[i].EnableAutoConnecting(true);
            }
        }

        /// <summary>
        /// 给传感器发送停止接收数据命令
        /// </summary>
        public void StopReceiving()
        {
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // Each receiver gets a stop command and its receiving flag is cleared, so
                // GetEmgDatas counts none of its channels afterwards.
                m_ReadSensors[i].SendStopReceiveCommand(i);
                m_ReadSensors[i].m_IsAllChannelsDataReceiving = false;
            }

            // m_ReadSyncBox exists only when the sync box is enabled, so this null check matches
            // the sync-channel checks elsewhere.
            if (m_ReadSyncBox != null)
            {
                m_ReadSyncBox.StopReceivingCommand();
            }
        }

        /// <summary>
        /// 启动读取flash业务
        /// </summary>
        public void StartReadFlash()
        {
            //m_CurrentTempDatasの値は変更され、波形の開始点が合格する
            for (int i = 0; i < m_CurrentTempDatas.GetLength(0); i++)
            {
                for (int j = 0; j < m_CurrentTempDatas.GetLength(1); j++)
                {
                    m_CurrentTempDatas[i, j] = 0;
                }
            }
            m_CounterForFilter = 0;
            m_NextId = 0;

            // Same buffer and counter reset as StartReceiving, but without stop commands, time
            // reading or handler changes.
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                m_ReadSensors[i].ReadyReceiving();
            }

            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                m_ReadSensors[i].m_IsAllChannelsDataReceiving = true;
            }

            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                // One file per receiver, needDelDataCountForBox{i}.ini in the startup folder, and
                // only its first line is used. E.g. "3\t5\t0\t" loses its last character, becoming
                // "3\t5\t0", and yields offsets [3, 5, 0]. An empty first line makes Substring
                // throw, and a non-numeric field makes Convert.ToInt32 throw.
                string[] eachRecordFiles = File.ReadAllLines(Application.StartupPath + "\\needDelDataCountForBox" + i + ".ini");
                eachRecordFiles[0] = eachRecordFiles[0].Substring(0, eachRecordFiles[0].Length - 1);
                string[] recordFiles = eachRecordFiles[0].Split('\t');
                int[] temp = new int[recordFiles.Length];
                for (int j = 0; j < temp.Length; j++)
                {
                    temp[j] = Convert.ToInt32(recordFiles[j]);
                }
                m_ReadSensors[i].SendStartReadCommand(temp);
            }
        }

        /// <summary>
        /// 从3个EMG数据存储对象中采集EM数据到当前EMG数据存储矩阵，以及用于EMG屏幕更新波形显示和存储
        /// </summary>
        /// <param name="currentTempDatas">储存当前所有道的所有数据点的二维矩阵（传递作为ref变量，方法中不需要重新赋值给此变量）</param>
        /// <param name="filterFc1s">滤波模式为带通滤波时低频参数的值，其他则设置为0</param>
        /// <param name="filterFc2s">滤波模式为带通滤波时高频参数的值，其他则设置为0</param>
        /// <param name="filterNs">滤波阶数参数的值</param>
        /// <param name="filterTypes">滤波类型：低通、高通、带通，其他则不滤波</param>
        /// <returns></returns>
        public bool GetEmgDatas(float[,] currentTempDatas, double[] filterFc1s, double[] filterFc2s, int[] filterNs, string[] filterTypes)
        {
            // Clears the caller's matrix first.
            for (int i = 0; i < currentTempDatas.GetLength(0); i++)
            {
                for (int j = 0; j < currentTempDatas.GetLength(1); j++)
                {
                    currentTempDatas[i, j] = 0;
                }
            }

            //将每个EmgData类中第0个数据与编号y，y的最低是下面计算出来的最小值，然后根据y依次读取和删除每个数据列表中的数据
            int[,] readDataPoints = new int[m_ReadSensors.Length, m_ChannelCountPerBoxForSensor];
            // For each receiver channel, readDataPoints holds the list index where this block
            // starts, or −1 when the channel is not receiving or its block is incomplete.
            int readDataPointForSync = -1;
            for (int i = 0; i < readDataPoints.GetLength(0); i++)
            {
                for (int j = 0; j < readDataPoints.GetLength(1); j++)
                {
                    readDataPoints[i, j] = -1;
                }
            }

            // Block length, e.g. 1000 Hz × 0.1 s = 100. The caller's matrix must have this many
            // columns, since the raw window is indexed by currentTempDatas.GetLength(1).
            int count = (int)(m_DataSampleRate * m_ScreenRefreshTime);

            // readNumber counts channels currently receiving; haveReadNumber counts those whose
            // whole block is buffered; greaterNumber counts those whose list is already past the
            // block's first DataId.
            int readNumber = 0;
            int haveReadNumber = 0;
            int greaterNumber = 0;
            for (int i = 0; i < m_ReadSensors.Length; i++)
            {
                for (int j = 0; j < m_ChannelCountPerBoxForSensor; j++)
                {
                    if (m_ReadSensors[i].m_IsCurrentChannelDataReceivings[j] == true)
                    {
                        readNumber++;
                        for (int p = 0; p < m_ReadSensors[i].m_List_SensorDatas[j].Count; p++)
                        {
                            // The expected first DataId is m_NextId × count − offset; e.g. count
                            // 100, m_NextId 3 and offset 20 give 280. With consecutive IDs from
                            // 250, the match is at index 30 and needs Count ≥ 130 for a full
                            // block.
                            if (m_ReadSensors[i].m_List_SensorDatas[j][p].DataId == m_NextId * count - m_ReadSensors[i].m_NeedDelDataCounts[j])
                            {
                                // A matching start with fewer than count samples from it onward
                                // counts as not ready yet, leaving the index at −1.
                                if ((m_ReadSensors[i].m_List_SensorDatas[j].Count - p) < count)
                                {
                                    break;
                                }

                                readDataPoints[i, j] = p;
                                haveReadNumber++;
                                break;
                            }
                            else if (m_ReadSensors[i].m_List_SensorDatas[j][p].DataId > m_NextId * count - m_ReadSensors[i].m_NeedDelDataCounts[j])
                            {
                                // The scan stops at the first ID past the expected one, since the
                                // block's start can no longer be found further along.
                                greaterNumber++;
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
            }

            if (m_ChannelCountPerBoxForSyncBox != 0)
            {
                // The sync box is matched on channel 0 only, and its readiness does not affect the
                // return value; if it is not ready, its rows stay zero for this block.
                for (int i = 0; i < m_ReadSyncBox.m_List_EmgChannelDatas[0].Count; i++)
                {
                    if (m_ReadSyncBox.m_List_EmgChannelDatas[0][i].DataId == m_NextId * count - m_ReadSyncBox.m_NeedDelDataCount)
                    {
                        if ((m_ReadSyncBox.m_List_EmgChannelDatas[0].Count - i) < count)
                        {
                            break;
                        }
                        readDataPointForSync = i;
                        break;
                    }
                }
            }


            // If any channel is already past the expected start, the whole block is skipped:
            // m_NextId advances, nothing is copied or removed, and the caller gets false with a
            // zeroed matrix.
            if (greaterNumber > 0)
            {
                m_NextId = m_NextId + 1;
                return false;
            }
            else  if (readNumber == haveReadNumber && readNumber > 0)
            {
                // Reached only when every receiving channel has a full block. With no receiving
                // channel, or any incomplete one, the method returns false without advancing
                // m_NextId, so the same block is tried again on the next call.
                for (int i = 0; i < m_ReadSensors.Length; i++)
                {
                    for (int j = 0; j < m_ChannelCountPerBoxForSensor; j++)
                    {
                        if (readDataPoints[i, j] != -1)
                        {
                            int tempCount = 0;
                            for (int p = readDataPoints[i, j]; p < readDataPoints[i, j] + count; p++)
                            {
                                currentTempDatas[i * m_ChannelCountPerBoxForSensor + j, tempCount] = m_ReadSensors[i].m_List_SensorDatas[j][p].DataValue;
                                tempCount++;
                            }

                            try
                            {
                                // Removes the block together with every older sample before it.
                                m_ReadSensors[i].m_List_SensorDatas[j].RemoveRange(0, readDataPoints[i, j] + count);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Channels that are not receiving deliver a zero row.
                            int tempCount = 0;
                            for (int p = 0; p < count; p++)
                            {
                                currentTempDatas[i * m_ChannelCountPerBoxForSensor + j, tempCount] = 0;
                                tempCount++;
                            }
                        }
                    }
                }

                //同步盒数据
                if (readDataPointForSync != -1)
                {
                    for (int j = 0; j < m_ChannelCountPerBoxForSyncBox; j++)
                    {
                        int tempCount = 0;
                        for (int p = readDataPointForSync; p < readDataPointForSync + count; p++)
                        {
                            currentTempDatas[m_ReadSensors.Length * m_ChannelCountPerBoxForSensor + j, tempCount] =
                                m_ReadSyncBox.m_List_EmgChannelDatas[j][p].DataValue;
                            tempCount++;
                        }
                        // Every sync channel uses the index found on channel 0, so the sync
                        // channel lists are expected to stay aligned with each other.
                        m_ReadSyncBox.m_List_EmgChannelDatas[j].RemoveRange(0, readDataPointForSync + count);
                    }
                }

                // Window fill for a 400-sample window and 100-sample blocks: the first four blocks
                // raise the counter from 1 to 4 and land at 0, 100, 200 and 300. From the fifth
                // block on, the counter stays at 4, samples 100..399 shift to 0..299, and the new
                // block is written at 300..399.
                if (m_CounterForFilter == (m_RawDatas[0].Length / currentTempDatas.GetLength(1)))
                {
                    for (int i = 0; i < currentTempDatas.GetLength(0); i++)
                    {
                        for (int j = 0; j < m_RawDatas[i].Length - currentTempDatas.GetLength(1); j++)
                        {
                            m_RawDatas[i][j] = m_RawDatas[i][currentTempDatas.GetLength(1) + j];
                        }
                    }
                }
                else
                {
                    m_CounterForFilter = m_CounterForFilter + 1;
                }

                // Writes the newest block at the end of the filled part of the window, at (counter
                // − 1) × block length.
                for (int i = 0; i < currentTempDatas.GetLength(0); i++)
                {
                    for (int j = 0; j < currentTempDatas.GetLength(1); j++)
                    {
                        m_RawDatas[i][(m_CounterForFilter - 1) * currentTempDatas.GetLength(1) + j] = currentTempDatas[i, j];
                    }
                }
                // Each row's filter runs over its whole window, so it sees up to a window's worth
                // of history, and only the newest block's slice is copied back. filterTypes,
                // filterFc1s, filterFc2s and filterNs need one entry per row.
                for (int i = 0; i < currentTempDatas.GetLength(0); i++)
                {
                    // The low-pass branch takes its cutoff from filterFc2s.
                    if (filterTypes[i] == "低通")
                    {
                        double fc1 = filterFc1s[i];
                        double fc2 = filterFc2s[i];

                        m_FilterDatas[i] = Other.EmgMath.FilterButterLowPass(m_RawDatas[i], fc2, filterNs[i], m_DataSampleRate);
                        int temp1 = (m_CounterForFilter - 1) * currentTempDatas.GetLength(1);
                        for (int j = temp1; j < m_CounterForFilter * currentTempDatas.GetLength(1); j++)
                        {
                            currentTempDatas[i, j - temp1] = (float)m_FilterDatas[i][j];
                        }
                    }
                    else if (filterTypes[i] == "高通")
                    {
                        double fc1 = filterFc1s[i];
                        // A zero high-pass cutoff is replaced by 0.2 Hz.
                        if (filterFc1s[i] == 0)
                        {
                            fc1 = 0.2f;
                        }
                        m_FilterDatas[i] = Other.EmgMath.FilterButterHighPass(m_RawDatas[i], fc1, filterNs[i], m_DataSampleRate);
                        int temp1 = (m_CounterForFilter - 1) * currentTempDatas.GetLength(1);
                        for (int j = temp1; j < m_CounterForFilter * currentTempDatas.GetLength(1); j++)
                        {
                            currentTempDatas[i, j - temp1] = (float)m_FilterDatas[i][j];
                        }
                    }
                    else if (filterTypes[i] == "带通")
                    {
                        double fc1 = filterFc1s[i];
                        double fc2 = filterFc2s[i];
                        if (filterFc1s[i] == 0)
                        {
                            fc1 = 0.2f;
                        }
                        // The upper band edge is clamped below half the rate using integer
                        // division, e.g. at 1000 Hz any fc2 ≥ 500 becomes 499.8.
                        if (filterFc2s[i] >= m_DataSampleRate/2)
                        {
                            fc2 = m_DataSampleRate / 2 - 0.2f;
                        }
                        // The band-pass is a high-pass followed by a low-pass on its output, both
                        // of the same order.
                        m_FilterDatas[i] = Other.EmgMath.FilterButterHighPass(m_RawDatas[i], fc1, filterNs[i], m_DataSampleRate);
                        m_FilterDatas[i] = Other.EmgMath.FilterButterLowPass(m_FilterDatas[i], fc2, filterNs[i], m_DataSampleRate);
                        int temp1 = (m_CounterForFilter - 1) * currentTempDatas.GetLength(1);
                        for (int j = temp1; j < m_CounterForFilter * currentTempDatas.GetLength(1); j++)
                        {
                            currentTempDatas[i, j - temp1] = (float)m_FilterDatas[i][j];
                        }
                    }
                    else
                    {
                        // Any other type text copies the raw window slice unfiltered.
                        int temp1 = (m_CounterForFilter - 1) * currentTempDatas.GetLength(1);
                        for (int j = temp1; j < m_CounterForFilter * currentTempDatas.GetLength(1); j++)
                        {
                            currentTempDatas[i, j - temp1] = (float)m_RawDatas[i][j];
                        }
                    }
                }
                // Advancing m_NextId makes the next call look for the block starting count IDs
                // later.
                m_NextId = m_NextId + 1;
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// 获取所有传感器的时间差
        /// </summary>
        /// <returns></returns>
        public string GetT()
        {
            string allTValue = "";
            for (int i = 0; i < this.m_ReadSensors.Length; i++)
            {
               
                // One line per receiver with m_T1, m_T2 and m_T3 separated by spaces, each line
                // ending in CRLF; the result is an empty string when there are no receivers.
                allTValue += m_ReadSensors[i].m_T1 + " " + m_ReadSensors[i].m_T2 + " " + m_ReadSensors[i].m_T3 + "\r\n";

            }
            return allTValue;
        }
        /// <summary>
        /// Dispose the resources
        /// </summary>
        public void Dispose()
        {
            if (this.m_ReadSensors != null)
            {
                for (int i = 0; i < this.m_ReadSensors.Length; i++)
                {
                    // Each reader is disposed and its slot set to null while the array itself
                    // stays, so the other methods, which loop over m_ReadSensors, cannot be used
                    // after Dispose.
                    this.m_ReadSensors[i].Dispose();
                    this.m_ReadSensors[i] = null;
                }
            }

            if (this.m_CurrentTempDatas != null)
            {
                this.m_CurrentTempDatas = null;
            }

            if (this.m_FilterDatas != null)
            {
                this.m_FilterDatas.Clear();
                this.m_FilterDatas = null;
            }
            if (this.m_RawDatas != null)
            {
                this.m_RawDatas.Clear();
                this.m_RawDatas = null;
            }


            if (this.m_IsReadingTimes != null)
            {
                this.m_IsReadingTimes = null;
            }

            if (this.m_ReadSyncBox != null)
            {
                // The sync box is disposed only if it was created, which happens only when it was
                // enabled in the constructor.
                this.m_ReadSyncBox.Dispose();
                this.m_ReadSyncBox = null;
            }
        }
    }
}
