/*
 * Opens the sync box's serial port in the constructor and turns its byte stream into per-channel
 * lists of numbered voltage samples. ReadingTimes measures the smallest nonzero host-minus-box
 * clock offset, and StartReceivingCommand resets all per-channel counters before sending X. The
 * DataReceived handler runs on the port's event thread and appends bytes to m_List_AllBuffers
 * under that list's lock. While m_IsDataReceiving is false, the handler looks for the first time
 * frame to set m_NeedDelDataCount. Afterwards it cuts out whole packets for AddDatas, which
 * numbers them, fills gaps and decodes them through AddData. This class never sets
 * m_IsCanReadCOMData, and never sets m_IsDataReceiving to true, so both must be set from outside.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;

namespace yw_wirlesssdk
{
    /// <summary>
    /// 同步盒读取。同步盒直接接在串口上，命令是接收器 AT+SENDALL 命令去掉前缀的部分（z 停止，t9 读时间，X 开始，P 停止），
    /// 回复与传感器帧相同但没有 +DATA 包装：时间帧 "@T" + ch + F1(2) + F2(2)，数据包 "$M" + ch + id低 + id高 + 每 3 字节 2 个 12 位采样。
    /// 通道 = ch 低半字节 - 1；数据编号与 ReadSensor 相同，(包序号 - 1) * 每包点数 + n。
    /// </summary>
    public class ReadSyncBox
    {
        public SerialPort m_SerialPort;
        /// <summary>
        /// One list per channel; the index is the packet's low nibble minus 1. Lists are filled
        /// only by AddData, under the m_List_AllBuffers lock.
        /// </summary>
        public List<ReadSensor.SensorData>[] m_List_EmgChannelDatas;
        public Boolean m_IsCanReadCOMData;
        public Boolean m_IsDataReceiving;
        /// <summary>
        /// Stays -1 until the first time frame after StartReceivingCommand; while it is -1,
        /// AddDatas drops every packet.
        /// </summary>
        public Int32 m_NeedDelDataCount = -1;
        /// <summary>
        /// Subtracted from this box's offset when the handler computes m_NeedDelDataCount;
        /// ReadingTimes raises the ref value it is given, not this field.
        /// </summary>
        public Int64 m_MaxTimeDifferenceForSyncBox = -1;
        /// <summary>
        /// Sentinel meaning that no offset has been measured; ReadingTimes resets to it before
        /// measuring.
        /// </summary>
        private Int64 m_TimeDifference = 999999999999;
        private Int32 m_ChannelCount = -1;
        private Int32 m_DataSampleRate = -1;
        private Int32 m_DataSendInterval = 100;
        /// <summary>
        /// 150 bytes are 50 three-byte groups, which hold 100 samples; this is why each packet
        /// advances data ids by m_DataSendInterval.
        /// </summary>
        private Int32 m_ByteNumberPerPacket = 150;
        /// <summary>
        /// A raw 12-bit value r maps to 2.46 * r - 5025; for example, r = 2048 gives about 13.08.
        /// </summary>
        private Single m_VoltageK = 2.46f;
        private Single m_VoltageB = -5025;
        /// <summary>
        /// Holds bytes not yet consumed and is also the lock shared by StartReceivingCommand and
        /// the handler, so a reset never interleaves with parsing.
        /// </summary>
        private List<Byte> m_List_AllBuffers = new List<Byte>();
        private Byte[] m_tempBuffers = new Byte[800000];
        /// <summary>
        /// Per-channel numbering state: the first packet id seen, the last id, the wrap count and
        /// the next expected data id.
        /// </summary>
        private Int32[] m_StartIds;
        private Int32[] m_LastIds;
        private Int32[] m_cycleNos;
        private Int32[] m_NextDataIds;

        public ReadSyncBox(String comPort, Int32 channelCount, Int32 dataSampleRate)
        {
            m_ChannelCount = channelCount;
            m_DataSampleRate = dataSampleRate;
            m_List_EmgChannelDatas = new List<ReadSensor.SensorData>[m_ChannelCount];
            for (Int32 i = 0; i < m_ChannelCount; i++)
            {
                m_List_EmgChannelDatas[i] = new List<ReadSensor.SensorData>();
            }
            m_StartIds = new Int32[m_ChannelCount];
            m_LastIds = new Int32[m_ChannelCount];
            m_cycleNos = new Int32[m_ChannelCount];
            m_NextDataIds = new Int32[m_ChannelCount];
            m_SerialPort = new SerialPort();
            m_SerialPort.PortName = comPort;
            m_SerialPort.DataBits = 8;
            m_SerialPort.StopBits = StopBits.One;
            m_SerialPort.Parity = Parity.None;
            m_SerialPort.ReceivedBytesThreshold = 1;
            // WriteLine appends this, so every command sent ends with CR LF.
            m_SerialPort.NewLine = "\r\n";
            m_SerialPort.BaudRate = 921600;
            m_SerialPort.ReadTimeout = 200;
            m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
            // From here the handler can fire, but it discards bytes until m_IsCanReadCOMData is
            // true.
            m_SerialPort.Open();
        }

        /// <summary>
        /// 读取同步盒时间差：发送 t9，逐字节读取 9 个时间帧（最多 4 s），取最小的（主机毫秒 - 同步盒毫秒），并提高最大时间差
        /// </summary>
        public void ReadingTimes(ref Int64 maxTimeDifference, ref Stopwatch stopwatchForReadTime)
        {
            m_TimeDifference = 999999999999;
            // Samples per millisecond; 2000 Hz gives 2.
            Single dataCountFor1ms = (Single)m_DataSampleRate / 1000;
            List<Byte> received = new List<Byte>();
            Int32 frameCount = 0;
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                m_SerialPort.WriteLine("t9");
                // ReadByte blocks for up to 200 ms, so the 4 s limit is checked only between
                // bytes. A timeout throws, and the empty catch ends the loop while keeping the
                // frames already seen.
                while (stopwatch.ElapsedMilliseconds <= 4000 && frameCount < 9)
                {
                    received.Add(Convert.ToByte(m_SerialPort.ReadByte()));
                    // A frame is 7 bytes, so once 7 bytes are buffered, the window starting 7 back
                    // is tested for '@' (64) and 'T' (84).
                    Int32 pos = received.Count - 7;
                    if (pos >= 0 && received[pos] == 64 && received[pos + 1] == 84)
                    {
                        // F1 and F2 are big-endian. Example at 2000 Hz: F1 = 3 and F2 = 500 give
                        // 1500 + 250 = 1750 box ms, so a host reading of 5000 ms yields a delay of
                        // 3250.
                        Int64 delay = stopwatchForReadTime.ElapsedMilliseconds - Convert.ToInt64(((received[pos + 3] << 8) + received[pos + 4]) * 1000 / dataCountFor1ms + ((received[pos + 5] << 8) + received[pos + 6]) / dataCountFor1ms);
                        if (delay != 0 && delay < m_TimeDifference)
                        {
                            m_TimeDifference = delay;
                        }
                        // Clearing here also drops any bytes that came before the frame.
                        received.Clear();
                        frameCount++;
                    }
                }
            }
            catch
            {
            }
            // With no frame seen, the caller's maximum is left alone; otherwise it can only grow.
            if (m_TimeDifference != 999999999999 && m_TimeDifference > maxTimeDifference)
            {
                maxTimeDifference = m_TimeDifference;
            }
        }

        /// <summary>
        /// 清空缓冲并开始采集，之后第一个时间帧决定 m_NeedDelDataCount
        /// </summary>
        public void StartReceivingCommand()
        {
            lock (m_List_AllBuffers)
            {
                m_List_AllBuffers.Clear();
                for (Int32 i = 0; i < m_ChannelCount; i++)
                {
                    m_List_EmgChannelDatas[i].Clear();
                    m_StartIds[i] = -1;
                    m_LastIds[i] = -1;
                    m_cycleNos[i] = 0;
                    m_NextDataIds[i] = 1;
                }
                // Back to -1, so packets are ignored until the next time frame sets a threshold.
                m_NeedDelDataCount = -1;
            }
            m_SerialPort.WriteLine("X");
        }

        public void StopReceivingCommand()
        {
            m_SerialPort.WriteLine("P");
            // Later bytes go back to the time-frame search path in the handler.
            m_IsDataReceiving = false;
        }

        /// <summary>
        /// 设置触发信号：类型（如高、低电平维持时间或延时的命令字母）后接时间
        /// </summary>
        public void SendTrigger(String type, Int32 time)
        {
            // For example, "x" with time 50 sends "x50" followed by CR LF.
            m_SerialPort.WriteLine(type + time.ToString());
        }

        public void m_SerialPort_DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                lock (m_List_AllBuffers)
                {
                    // The port is read even while reading is disabled, so bytes that are not
                    // wanted are drained rather than left waiting.
                    Int32 count = m_SerialPort.Read(m_tempBuffers, 0, m_SerialPort.BytesToRead);
                    if (!m_IsCanReadCOMData)
                    {
                        return;
                    }
                    for (Int32 i = 0; i < count; i++)
                    {
                        m_List_AllBuffers.Add(m_tempBuffers[i]);
                    }
                    if (!m_IsDataReceiving)
                    {
                        // 第一个时间帧：需要删除的点数 = 时间差 - 最大时间差 + 同步盒首个时间
                        for (Int32 iPos = 0; iPos + 6 < m_List_AllBuffers.Count; iPos++)
                        {
                            // The loop bound makes sure all 7 bytes of a frame are present before
                            // it is tested.
                            if (m_List_AllBuffers[iPos] == 64 && m_List_AllBuffers[iPos + 1] == 84)
                            {
                                Single dataCountFor1ms = (Single)m_DataSampleRate / 1000;
                                Int64 timeFirst = Convert.ToInt64(((m_List_AllBuffers[iPos + 3] << 8) + m_List_AllBuffers[iPos + 4]) / dataCountFor1ms * 1000d + ((m_List_AllBuffers[iPos + 5] << 8) + m_List_AllBuffers[iPos + 6]) / dataCountFor1ms);
                                // Example: an offset of 1200, a maximum of 1500 and timeFirst of
                                // 400 give 100, so samples with ids below 100 are dropped later.
                                m_NeedDelDataCount = Convert.ToInt32(m_TimeDifference - m_MaxTimeDifferenceForSyncBox + timeFirst);
                                // If no frame is found, the buffer keeps growing until one
                                // arrives.
                                m_List_AllBuffers.RemoveRange(0, iPos + 7);
                                break;
                            }
                        }
                        return;
                    }
                    // 数据包：包头 "$M"，下一个包头在 +N+5 处时才解析
                    Int32 lastPos = -1;
                    // The bound keeps iPos + N + 6 inside the buffer, so a packet is parsed only
                    // after the next packet's header has arrived; the last packet waits for a
                    // later call.
                    for (Int32 iPos = 0; iPos + m_ByteNumberPerPacket + 6 < m_List_AllBuffers.Count; iPos++)
                    {
                        if (m_List_AllBuffers[iPos] == 36 && m_List_AllBuffers[iPos + 1] == 77 && m_List_AllBuffers[iPos + m_ByteNumberPerPacket + 5] == 36 && m_List_AllBuffers[iPos + m_ByteNumberPerPacket + 6] == 77)
                        {
                            // A channel byte of 0x31 gives channel 0. A nibble of 0, or one above
                            // the channel count, is skipped, but its packet is still consumed.
                            Int32 channel = (m_List_AllBuffers[iPos + 2] & 0x0F) - 1;
                            if (channel >= 0 && channel < m_ChannelCount)
                            {
                                AddDatas(channel, iPos);
                            }
                            // lastPos is this packet's final byte; the loop's iPos++ then lands on
                            // the next header.
                            lastPos = iPos + m_ByteNumberPerPacket + 4;
                            iPos = lastPos;
                        }
                    }
                    if (lastPos >= 0)
                    {
                        // Removes every parsed packet along with any unmatched bytes before them.
                        m_List_AllBuffers.RemoveRange(0, lastPos + 1);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 一个数据包转换为采样点；包序号回绕时周期加 1，丢失的包补 0；编号小于 m_NeedDelDataCount 的点丢弃
        /// </summary>
        private void AddDatas(Int32 channel, Int32 startPos)
        {
            if (m_NeedDelDataCount == -1)
            {
                return;
            }
            // The id is little-endian: byte 3 is low and byte 4 is high.
            Int32 id = (m_List_AllBuffers[startPos + 4] << 8) + m_List_AllBuffers[startPos + 3];
            if (m_StartIds[channel] == -1)
            {
                m_StartIds[channel] = id;
            }
            else if (id < m_LastIds[channel])
            {
                // An id smaller than the previous one is counted as a wrap.
                m_cycleNos[channel]++;
            }
            m_LastIds[channel] = id;
            // Example: with start 10 and id 12, (12 - 10) * 100 + 1 = 201. After one wrap with id
            // 5, (65001 + 5 - 10) * 100 + 1 = 6499601. A channel's first packet always gets 1.
            Int32 dataId = (m_cycleNos[channel] * 65001 + id - m_StartIds[channel]) * m_DataSendInterval + 1;
            // Fills the ids from the expected one up to this packet's first with 0; for example,
            // expected 301 and dataId 401 add zeros for 301 through 400.
            for (; m_NextDataIds[channel] < dataId; m_NextDataIds[channel]++)
            {
                AddData(channel, m_NextDataIds[channel], 0);
            }
            // Each group a, b, f holds two samples. Example: a = 0x00, b = 0x10 and f = 0x28 give
            // raw values 0x800 = 2048 and 0x210 = 528.
            for (Int32 i = 0; i < m_ByteNumberPerPacket / 3; i++)
            {
                Byte a = m_List_AllBuffers[startPos + 5 + i * 3];
                Byte b = m_List_AllBuffers[startPos + 6 + i * 3];
                Byte f = m_List_AllBuffers[startPos + 7 + i * 3];
                AddData(channel, dataId + i * 2, m_VoltageK * (((f & 0x0F) << 8) + a) + m_VoltageB);
                AddData(channel, dataId + i * 2 + 1, m_VoltageK * (((f >> 4) << 8) + b) + m_VoltageB);
            }
            m_NextDataIds[channel] = dataId + m_DataSendInterval;
        }

        private void AddData(Int32 channel, Int32 dataId, Single value)
        {
            // Zero-filled points are held to the same threshold, so early gaps are dropped as
            // well.
            if (dataId >= m_NeedDelDataCount)
            {
                ReadSensor.SensorData data = new ReadSensor.SensorData();
                data.DataId = dataId;
                data.DataValue = value;
                m_List_EmgChannelDatas[channel].Add(data);
            }
        }

        public void Dispose()
        {
            // A new delegate for the same method and target still removes the original
            // subscription.
            m_SerialPort.DataReceived -= new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
            m_SerialPort.Close();
            m_SerialPort.Dispose();
            m_SerialPort = null;
            m_List_EmgChannelDatas = null;
        }
    }
}
