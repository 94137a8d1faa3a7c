/*
 * Drives a serial-attached wireless receiver for a box of sensor channels. It opens the port,
 * sends text commands, and turns the receiver's replies into per-channel lists of scaled samples
 * with sequence ids. Two background threads run beside the port's receive event: one dials used
 * sensors that are not connected and refreshes the channel table, the other watches per-channel
 * sample counters and flags channels that stop delivering. The receive handler frames raw bytes
 * into CR LF messages, routes status, channel-info and data messages, and appends data payloads to
 * per-channel byte buffers, which a format-specific parser then cuts into packets. A capture is
 * prepared through ReadyReceiving() (reset), ReadyReceiving(boxId) (detach the handler and verify
 * connected sensors), ReadingTimes (measure clock offsets by reading the port directly) and
 * FinishedReceiving (reattach the handler and switch the parsers from battery and timing records
 * to sample packets).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace yw_wirlesssdk
{
    /// <summary>
    /// One instance owns one port and one box of m_ChannelCountPerBox channels. The per-channel
    /// arrays below all have that length. Some are indexed by sensor slot, which is the line number
    /// in the id file, and others by receiver channel number.
    /// </summary>
    public class ReadSensor
    {
        /// <summary>
        /// Keeps the connect thread's outer loop running; Dispose clears it before aborting that
        /// thread.
        /// </summary>
        private Boolean m_IsConnectingSensor = true;
        public Thread m_ThreadForConnectingSensor;
        /// <summary>
        /// Latest connection status posted by the receive handler: "Connecting", "Connected" or
        /// "DisConnected". The connect thread blanks it before each dial and then polls it, so the
        /// serial event thread and the connect thread share this field.
        /// </summary>
        private String m_ReturnMessage = "";
        private Boolean m_IsCheckingConnectionQuality = true;
        public Thread m_ThreadForCheckingConnectionQuality;
        /// <summary>
        /// Samples per second. Divided by 1000 it gives samples per millisecond, which converts
        /// sensor time values to ms. Multiplied by 0.4 it gives the spread in buffered samples that
        /// the quality thread tolerates between channels.
        /// </summary>
        public Int32 m_DataSampleRate = -1;
        /// <summary>
        /// Sizes every per-channel array and the sensor table, and bounds the channel ids read from
        /// packets and records.
        /// </summary>
        private Int32 m_ChannelCountPerBox = -1;
        /// <summary>
        /// Gain and offset that turn a 12-bit raw sample into a value: value = 2.46 × raw − 5025.
        /// Raw 0 gives −5025, and raw 2048 gives about 13.08.
        /// </summary>
        private Single m_VoltageK = 2.46f;
        private Single m_VoltageB = -5025;

        /// <summary>
        /// Raw port bytes not yet consumed; the receive handler appends to it, frames it into
        /// messages and trims it from the front.
        /// </summary>
        private List<Byte> m_List_AllBuffers;
        /// <summary>
        /// Payload bytes of data messages, one list per receiver channel number taken from the
        /// message. The packet parsers cut complete packets from the front of each list.
        /// </summary>
        public List<Byte>[] m_List_ChannelDatas;
        /// <summary>
        /// Decoded samples per sensor channel in arrival order, with zero-valued fillers standing
        /// in for lost packets; callers read these lists directly.
        /// </summary>
        public List<SensorData>[] m_List_SensorDatas;
        /// <summary>
        /// Samples per packet as set on the sensors. It fixes m_ByteNumberPerPacket and scales
        /// packet ids into sample ids.
        /// </summary>
        private Int32 m_DataSendInterval = -1;

        /// <summary>
        /// Opened in the constructor. Its DataReceived handler is detached and reattached around
        /// the steps that read the port directly.
        /// </summary>
        public SerialPort m_SerialPort;
        [StructLayout(LayoutKind.Sequential)]
        public struct SensorData
        {
            /// <summary>
            /// Scaled sample, or 0 for a filler in place of a lost packet.
            /// </summary>
            public Single DataValue;
            /// <summary>
            /// Sample id within the channel, built from the wrap count, the relative packet id and
            /// the position in the packet, so fillers take the ids the lost samples would have had.
            /// </summary>
            public Int32 DataId;
        }
        public systemSensorInfo m_systemSensorInfo;
        [StructLayout(LayoutKind.Sequential)]
        public struct systemSensorInfo
        {
            /// <summary>
            /// One entry per sensor slot, taken from the id file with "0" appended; MACs parsed
            /// from receiver replies get the same suffix before they are compared.
            /// </summary>
            public String[] Addresses;
            /// <summary>
            /// Receiver channel as a one-character hex digit string, or "-1" while the slot is not
            /// connected.
            /// </summary>
            public String[] ChannelNos;
            /// <summary>
            /// 1 = not connected, 2 = connecting, 3 = connected, as set by the connect thread and
            /// the receive handler.
            /// </summary>
            public Int32[] ConnectStates;
            /// <summary>
            /// Set by both ReadyReceiving overloads for the slots that were connected at that
            /// moment.
            /// </summary>
            public Boolean[] IsDataCapturings;
            /// <summary>
            /// Four-digit battery reading taken from battery records that arrive before
            /// FinishedReceiving.
            /// </summary>
            public Single[] Batteries;
            /// <summary>
            /// Set by EnableSensors. The connect thread dials only used slots and disconnects
            /// connected slots that are not used.
            /// </summary>
            public Boolean[] IsUseds;       
        }
        /// <summary>
        /// Payload bytes per packet: 1.5 × the send interval. For example, 20 samples give 30
        /// bytes, as 10 groups of 3 bytes with two 12-bit samples each.
        /// </summary>
        public Int32 m_ByteNumberPerPacket = -1;
        /// <summary>
        /// Per sensor channel, the smallest sample id to keep; samples with lower ids are dropped.
        /// A value of −1 makes the packet parsers ignore that channel's packets.
        /// </summary>
        public Int32[] m_NeedDelDataCounts;
        private Boolean m_IsCanConnectingSensor = true;
        /// <summary>
        /// Largest clock offset across sensors, used when turning each channel's offset into a skip
        /// count. This class only reads it.
        /// </summary>
        public Int64 m_MaxTimeDifferenceForEverySensorChannel = -1;
        /// <summary>
        /// Running sample-slot counter per channel, used by the 16-bit parser.
        /// </summary>
        private Int32[] m_DataIds;
        /// <summary>
        /// Packets counted as missing per channel, summed from id gaps and wraps.
        /// </summary>
        public Int32[] m_LostDataCounts;
        /// <summary>
        /// Relative id of the packet being parsed; −1 until the channel's first packet arrives.
        /// </summary>
        private Int32[] m_CurrentEmgIds;
        /// <summary>
        /// Relative id of the last accepted packet; a gap against it measures loss.
        /// </summary>
        private Int32[] m_LastEmgIds;
        /// <summary>
        /// Scratch for one port Read; its bytes are copied into m_List_AllBuffers.
        /// </summary>
        private Byte[] m_tempBuffers = new Byte[800000];
        /// <summary>
        /// Scratch position list shared by the receive handler (message starts) and the packet
        /// parsers (packet starts). The handler is done with it before it calls a parser, which
        /// clears it first.
        /// </summary>
        private List<Int32> m_StartSignPoses;
        /// <summary>
        /// Position of the line feed that ends each complete message, in step with the starts
        /// above.
        /// </summary>
        private List<Int32> m_EndSignPoses;
        /// <summary>
        /// False while capture is prepared, when channel buffers carry battery and timing records.
        /// FinishedReceiving sets it; from then on the buffers are parsed as sample packets, the
        /// quality thread runs its checks, and the connect thread stops sending its two per-pass
        /// commands.
        /// </summary>
        public Boolean m_IsAllChannelsDataReceiving;
        /// <summary>
        /// Per channel, whether samples are arriving. The parsers and the quality thread set it,
        /// and the quality thread or a disconnect status clears it.
        /// </summary>
        public Boolean[] m_IsCurrentChannelDataReceivings;
        /// <summary>
        /// Samples kept per channel since the last reset. The quality thread compares successive
        /// readings of it to see progress.
        /// </summary>
        private Int32[] m_DataCounterForPerChannels;
        /// <summary>
        /// Per sensor channel, host time minus sensor time in ms, as measured by ReadingTimes. The
        /// value 999999999999 marks a channel with no timing reply.
        /// </summary>
        public Int64[] m_TimeDifferenceForEverySensorChannels;
        /// <summary>
        /// Sensor time in ms carried by the channel's timing record.
        /// </summary>
        public Int64[] m_TimeFirstForEveryEmgChannels;
        /// <summary>
        /// Packet-id cycle length; a wrap adds this many packets' worth of ids to every later
        /// sample id.
        /// </summary>
        private Int32 m_MaxSensorDataId = 65001;
        private Int32 m_ReceivedDataCount;
        /// <summary>
        /// Number of times the packet id has wrapped, per channel.
        /// </summary>
        private Int32[] m_cycleNos;
        /// <summary>
        /// Raw id of the channel's first packet, so relative ids count from 1; −1 until that packet
        /// is seen.
        /// </summary>
        private Int32[] m_StartIds;
        /// <summary>
        /// Forward-jump ids held until the jump is confirmed as a real gap.
        /// </summary>
        private List<Int32>[] m_EmgIdForBigs;
        /// <summary>
        /// Backward-jump ids held until they are confirmed as a wrap.
        /// </summary>
        private List<Int32>[] m_EmgIdForSmalls;
        /// <summary>
        /// True from SendStartReadCommand until SendStopReceiveCommand.
        /// </summary>
        public Boolean m_IsReadingFlash;
        /// <summary>
        /// Selects the packet parser: "244D" runs the 244D layout, and any other value runs the 24
        /// layout.
        /// </summary>
        private String m_DataFormat = "244D";
        private Boolean m_Is16bit;
        public String m_T1 = "";
        /// <summary>
        /// Per receiver buffer, whether a valid timing record was handled; until then the parsers
        /// look for one on each call.
        /// </summary>
        private Boolean[] m_IsTimeHasArriveds;
        /// <summary>
        /// True while the connect thread is inside a pass; EnableAutoConnecting(false) waits for it
        /// to drop.
        /// </summary>
        private Boolean m_InConnectingSensorActiving = false;
        /// <summary>
        /// Channel digit from the latest status message, read by the connect thread after a dial.
        /// </summary>
        private String m_CurrentConnectedChannelNoByReceiver = " -1";
        /// <summary>
        /// Reply buffer for ReadingTimes; it holds up to 2200 bytes per attempt.
        /// </summary>
        private Byte[] m_ReceivedBytesForAll = new Byte[2200];
        private Int32 m_ReadTimes = 2;
        public Int32 m_T2 = 0;
        public Int32 m_T3 = 0;
        /// <summary>
        /// Scratch bytes for one three-byte sample group: two low bytes and one byte holding both
        /// high nibbles.
        /// </summary>
        private Byte m_A, m_B, m_C, m_D, m_F;
        /// <summary>
        /// The constructor reads the ini file, then the id file, then opens the port, in that
        /// order. A failure in any of them throws out of the constructor before either thread has
        /// started.
        /// </summary>
        public ReadSensor(String comPort, Int32 channelCountPerBox, Int32 dataSampleRate, String sensorIdFilePath, Int32 dataSendInterval)
        {
            m_ChannelCountPerBox = channelCountPerBox;
            m_DataSampleRate = dataSampleRate;
            m_DataSendInterval = dataSendInterval;
            // The first line of this ini file must parse as an integer; otherwise the constructor
            // throws here, before anything else is set up.
            m_ReadTimes =Convert.ToInt32(File.ReadAllLines(Application.StartupPath + @"\INIFile\m_ReadTimes.ini")[0]);
            // These fields are null on a new instance, so each block below allocates one slot per
            // channel.
            if (m_DataIds == null)
            {
                m_DataIds = new Int32[m_ChannelCountPerBox];
            }
            if (m_NeedDelDataCounts == null)
            {
                m_NeedDelDataCounts = new Int32[m_ChannelCountPerBox];
            }
            if (m_List_AllBuffers == null)
            {
                m_List_AllBuffers = new List<Byte>();
            }
            if (m_List_ChannelDatas == null)
            {
                m_List_ChannelDatas = new List<Byte>[m_ChannelCountPerBox];
                for (Int32 iChannel = 0; iChannel < m_ChannelCountPerBox; iChannel++)
                {
                    m_List_ChannelDatas[iChannel] = new List<Byte>();
                }
            }
            if (m_List_SensorDatas == null)
            {
                m_List_SensorDatas = new List<SensorData>[m_ChannelCountPerBox];
                for (Int32 i = 0; i < m_List_SensorDatas.Length; i++)
                {
                    m_List_SensorDatas[i] = new List<SensorData>();
                }
            }
            if (m_EmgIdForBigs == null)
            {
                m_EmgIdForBigs = new List<Int32>[m_ChannelCountPerBox];
                for (Int32 i = 0; i < m_EmgIdForBigs.Length; i++)
                {
                    m_EmgIdForBigs[i] = new List<Int32>();
                }
            }
            if (m_EmgIdForSmalls == null)
            {
                m_EmgIdForSmalls = new List<Int32>[m_ChannelCountPerBox];
                for (Int32 i = 0; i < m_EmgIdForSmalls.Length; i++)
                {
                    m_EmgIdForSmalls[i] = new List<Int32>();
                }
            }
            if (m_StartIds == null)
            {
                m_StartIds = new Int32[m_ChannelCountPerBox];
            }
            if (m_cycleNos == null)
            {
                m_cycleNos = new Int32[m_ChannelCountPerBox];
            }
            if (m_LostDataCounts == null)
            {
                m_LostDataCounts = new Int32[m_ChannelCountPerBox];
            }
            if (m_CurrentEmgIds == null)
            {
                m_CurrentEmgIds = new Int32[m_ChannelCountPerBox];
            }
            if (m_LastEmgIds == null)
            {
                m_LastEmgIds = new Int32[m_ChannelCountPerBox];
            }
            // With m_Is16bit false, packets hold 1.5 bytes per sample, so an interval of 20 gives
            // 30 bytes; the other branch gives 2 bytes per sample, or 40 bytes.
            if (!m_Is16bit)
            {
                m_ByteNumberPerPacket = Convert.ToInt32(m_DataSendInterval * 1.5f);
            }
            else
            {
                m_ByteNumberPerPacket = Convert.ToInt32(m_DataSendInterval * 2f);
            }
            if (m_StartSignPoses == null)
            {
                m_StartSignPoses = new List<Int32>();
            }
            if (m_EndSignPoses == null)
            {
                m_EndSignPoses = new List<Int32>();
            }
            if (m_IsCurrentChannelDataReceivings == null)
            {
                m_IsCurrentChannelDataReceivings = new Boolean[m_ChannelCountPerBox];
            }
            if (m_DataCounterForPerChannels == null)
            {
                m_DataCounterForPerChannels = new Int32[m_ChannelCountPerBox];
            }
            if (m_TimeDifferenceForEverySensorChannels == null)
            {
                m_TimeDifferenceForEverySensorChannels = new Int64[m_ChannelCountPerBox];
                // Every offset starts at the no-reply sentinel, so no channel gets a computed skip
                // count until ReadingTimes measures it.
                for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                {
                    m_TimeDifferenceForEverySensorChannels[i] = 999999999999;
                }
            }
            if (m_TimeFirstForEveryEmgChannels == null)
            {
                m_TimeFirstForEveryEmgChannels = new Int64[m_ChannelCountPerBox];
            }
            if (m_IsTimeHasArriveds == null)
            {
                m_IsTimeHasArriveds = new Boolean[m_ChannelCountPerBox];
            }
            m_systemSensorInfo = new systemSensorInfo();
            m_systemSensorInfo.Addresses = new String[m_ChannelCountPerBox];
            m_systemSensorInfo.ChannelNos = new String[m_ChannelCountPerBox];
            m_systemSensorInfo.ConnectStates = new Int32[m_ChannelCountPerBox];
            m_systemSensorInfo.Batteries = new float[m_ChannelCountPerBox];
            m_systemSensorInfo.IsDataCapturings = new Boolean[m_ChannelCountPerBox];
            m_systemSensorInfo.IsUseds = new Boolean[m_ChannelCountPerBox];
            // Slot i takes line i of the id file, decoded as GB2312.
            String[] sensorMacs = File.ReadAllLines(sensorIdFilePath, Encoding.GetEncoding("GB2312"));
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                // When the file has fewer lines than channels, sensorMacs[i] throws for the
                // remaining slots. The catch then gives those slots a fixed address starting with
                // "E", which the connect loop skips; their other defaults match the try branch.
                try
                {
                    // The "0" suffix matches the suffix added to MACs parsed from channel-info
                    // replies, so the two can be compared directly.
                    m_systemSensorInfo.Addresses[i] = sensorMacs[i] + "0";
                    m_systemSensorInfo.ConnectStates[i] = 1;
                    m_systemSensorInfo.IsDataCapturings[i] = false;
                    m_systemSensorInfo.ChannelNos[i] = "-1";
                    m_systemSensorInfo.Batteries[i] = 0;
                    m_systemSensorInfo.IsUseds[i] = false;
                }
                catch
                {
                    m_systemSensorInfo.Addresses[i] = "EC0D30C87B5E0";
                    m_systemSensorInfo.ConnectStates[i] = 1;
                    m_systemSensorInfo.IsDataCapturings[i] = false;
                    m_systemSensorInfo.ChannelNos[i] = "-1";
                    m_systemSensorInfo.Batteries[i] = 0;
                    m_systemSensorInfo.IsUseds[i] = false;
                }
                
            }
            // The handler is attached before Open, so the reply to the channel-info request sent
            // just after opening reaches it.
            m_SerialPort = new SerialPort();
            m_SerialPort.PortName = comPort;
            m_SerialPort.DataBits = 8;
            m_SerialPort.StopBits = StopBits.One;
            m_SerialPort.Parity = Parity.None;
            m_SerialPort.ReceivedBytesThreshold = 1;
            // WriteLine ends every text command with CR LF.
            m_SerialPort.NewLine = "\r\n";
            m_SerialPort.BaudRate = 921600;
            m_SerialPort.ReadBufferSize = 8192;
            m_SerialPort.WriteBufferSize = 8192;
            m_SerialPort.WriteTimeout = 40;
            // ReadByte in ReadingTimes throws a TimeoutException after 200 ms without a byte, and
            // that ends the attempt.
            m_SerialPort.ReadTimeout = 200;
            m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
            m_SerialPort.Open();
            // Requests the channel table at once; the handler marks sensors listed as already
            // connected with state 3.
            m_SerialPort.WriteLine("AT+CHINFO");
            if (m_ThreadForConnectingSensor == null)
            {
                //连接传感器的线程
                m_ThreadForConnectingSensor = new Thread(FunctionConnectingSensor);
                // Both threads start last, after the port and all arrays exist, because both loops
                // read them.
                m_ThreadForConnectingSensor.Start();
            }

            if (m_ThreadForCheckingConnectionQuality == null)
            {
                //检查连接质量的线程
                m_ThreadForCheckingConnectionQuality = new Thread(FunctionCheckingConnectionQuality);
                m_ThreadForCheckingConnectionQuality.Start();
            }
        }
        /// <summary>
        /// Builds a fixed command with a two-byte value and writes it several times, 200 ms apart.
        /// Type strings other than the two below do nothing.
        /// </summary>
        public void ChangeSensorParameter(String type, Int32 value, Boolean enableFlash)
        {
            if (type == "sensorDataSendInterval")
            {
                // Bytes 0–16 are a fixed command prefix that differs between the two types only at
                // byte 16. Bytes 17–18 carry the value, and bytes 19–20 are CR LF.
                Byte[] commandBytes = new Byte[21];
                commandBytes[0] = 65;
                commandBytes[1] = 84;
                commandBytes[2] = 43;
                commandBytes[3] = 83;
                commandBytes[4] = 69;
                commandBytes[5] = 78;
                commandBytes[6] = 68;
                commandBytes[7] = 65;
                commandBytes[8] = 76;
                commandBytes[9] = 76;
                commandBytes[10] = 61;
                commandBytes[11] = 56;
                commandBytes[12] = 44;
                commandBytes[13] = 36;
                commandBytes[14] = 77;
                commandBytes[15] = 60;
                commandBytes[16] = 52;
                // BitConverter returns the low byte first on a little-endian machine, so the value
                // goes out high byte first: 40 is sent as 0x00, 0x28. Only the low 16 bits are
                // sent.
                Byte[] value_bytes = BitConverter.GetBytes(value);
                commandBytes[17] = value_bytes[1];
                commandBytes[18] = value_bytes[0];
                commandBytes[19] = 13;
                commandBytes[20] = 10;
                // Four writes 200 ms apart, so the call blocks about 800 ms.
                for (Int32 i = 0; i < 4; i++)
                {
                    m_SerialPort.Write(commandBytes, 0, commandBytes.Length);
                    Thread.Sleep(200);
                }
                m_DataSendInterval = value;
                // The packet size follows the new interval: 40 samples per packet gives 60 bytes,
                // which both parsers use to find packet boundaries.
                m_ByteNumberPerPacket = Convert.ToInt32(m_DataSendInterval * 1.5f);
            }
            else if (type == "sensorDataSampleRate")
            {
                Byte[] commandBytes = new Byte[21];
                commandBytes[0] = 65;
                commandBytes[1] = 84;
                commandBytes[2] = 43;
                commandBytes[3] = 83;
                commandBytes[4] = 69;
                commandBytes[5] = 78;
                commandBytes[6] = 68;
                commandBytes[7] = 65;
                commandBytes[8] = 76;
                commandBytes[9] = 76;
                commandBytes[10] = 61;
                commandBytes[11] = 56;
                commandBytes[12] = 44;
                commandBytes[13] = 36;
                commandBytes[14] = 77;
                commandBytes[15] = 60;
                commandBytes[16] = 51;
                // Only these six rates fill bytes 17–18; any other value leaves them 0.
                if (value == 1000)
                {
                    //3E8=1000Hz
                    commandBytes[17] = 3;
                    commandBytes[18] = 232;
                }
                else if (value == 2000)
                {
                    //7D0=2000Hz
                    commandBytes[17] = 7;
                    commandBytes[18] = 208;
                }
                else if (value == 3000)
                {
                    //BB8=3000Hz
                    commandBytes[17] = 11;
                    commandBytes[18] = 184;
                }
                else if (value == 4000)
                {
                    //FA4=4000Hz
                    commandBytes[17] = 15;
                    commandBytes[18] = 160;
                }
                else if (value == 6000)
                {
                    //1770=6000Hz
                    commandBytes[17] = 23;
                    commandBytes[18] = 112;
                }
                else if (value == 8000)
                {
                    //1F40=8000Hz
                    commandBytes[17] = 31;
                    commandBytes[18] = 64;
                }
                commandBytes[19] = 13;
                commandBytes[20] = 10;
                // Two writes 200 ms apart, so the call blocks about 400 ms.
                for (Int32 i = 0; i < 2; i++)
                {
                    m_SerialPort.Write(commandBytes, 0, commandBytes.Length);
                    Thread.Sleep(200);
                }
            }
        }
        /// <summary>
        /// sensorId is a zero-based slot index. The connect thread acts on the change during its
        /// next pass.
        /// </summary>
        public void EnableSensors(Int32 sensorId, Boolean isUsed)
        {
            m_systemSensorInfo.IsUseds[sensorId] = isUsed;
        }
        /// <summary>
        /// sensorId is one-based here, so 1 addresses slot 0. Only a connected slot gets the
        /// command, and the slot's state changes later, when the handler sees the receiver's status
        /// reply.
        /// </summary>
        public void DisConnectSensor(Int32 sensorId)
        {
            if (m_systemSensorInfo.ConnectStates[sensorId - 1] == 3)
            {
                m_SerialPort.WriteLine("AT+LEDISC=" + m_systemSensorInfo.ChannelNos[sensorId - 1]);
            }
        }
        /// <summary>
        /// With false, the call clears the permission flag, then polls every 10 ms until the
        /// connect thread leaves its current pass and waits 100 ms more. A pass can last several
        /// seconds for each sensor it dials.
        /// </summary>
        public void EnableAutoConnecting(Boolean isAutoConnecting)
        {
            if (!isAutoConnecting)
            {
                m_IsCanConnectingSensor = false;
                do { Thread.Sleep(10); } while (m_InConnectingSensorActiving);
                Thread.Sleep(100);
            }
            else
            {
                m_IsCanConnectingSensor = true;
            }
        }
        /// <summary>
        /// Each pass dials used, not-connected slots one at a time and waits for the status the
        /// receive handler posts. It also disconnects connected slots that are not used and sends
        /// per-pass commands. Passes repeat with at least 1.2 s between them.
        /// </summary>
        private void FunctionConnectingSensor()
        {
            // The one-second start delay gives the constructor's channel-info reply time to mark
            // connected slots with state 3 before any slot is dialed.
            Thread.Sleep(1000);
            m_IsConnectingSensor = true;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Int32 timer1sCounter = 0;
            while (m_IsConnectingSensor)
            {
                if (m_IsCanConnectingSensor)
                {
                    m_InConnectingSensorActiving = true;
                    for (Int32 iSensor = 0; iSensor < m_ChannelCountPerBox; iSensor++)
                    {
                        // Slots whose address starts with "E" are not dialed, and this includes
                        // the fixed address given to slots missing from the id file.
                        if (m_systemSensorInfo.IsUseds[iSensor] && m_systemSensorInfo.ConnectStates[iSensor] == 1 && m_systemSensorInfo.Addresses[iSensor].Substring(0, 1) != "E")
                        {
                            // Both fields are cleared first, so any status read below came after
                            // this dial.
                            m_CurrentConnectedChannelNoByReceiver = "-1";
                            m_ReturnMessage = "";
                            m_SerialPort.WriteLine("AT+LECCONN=" + m_systemSensorInfo.Addresses[iSensor]);
                            stopwatch.Restart();
                            // Spins for 200 ms while the first status reply arrives.
                            do
                            {
                                Application.DoEvents();
                            } while (stopwatch.ElapsedMilliseconds <= 200);
                            stopwatch.Restart();
                            // While the status is "Connecting", the slot is marked 2 with the
                            // posted channel, and the loop spins for up to 6 s. "Connected" marks
                            // the slot 3, "DisConnected" marks it 1, and any other value, such as
                            // a still-empty status, ends the wait at once with the state
                            // unchanged.
                            while (true)
                            {
                                if (m_ReturnMessage == "Connecting")
                                {
                                    m_systemSensorInfo.ConnectStates[iSensor] = 2;
                                    m_systemSensorInfo.ChannelNos[iSensor] = m_CurrentConnectedChannelNoByReceiver;
                                    Application.DoEvents();
                                    if (stopwatch.ElapsedMilliseconds >= 6000)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (m_ReturnMessage == "Connected")
                                    {
                                        m_systemSensorInfo.ConnectStates[iSensor] = 3;
                                        m_systemSensorInfo.ChannelNos[iSensor] = m_CurrentConnectedChannelNoByReceiver;
                                        // Bytes left in the channel's buffer from before the
                                        // connection are dropped.
                                        m_List_ChannelDatas[Convert.ToInt32(m_CurrentConnectedChannelNoByReceiver)].Clear();
                                    }
                                    else if (m_ReturnMessage == "DisConnected")
                                    {
                                        m_systemSensorInfo.ConnectStates[iSensor] = 1;
                                        m_systemSensorInfo.ChannelNos[iSensor] = "-1";
                                    }
                                    break;
                                }
                            }
                            stopwatch.Restart();
                            // Leaves a 1.3 s gap after each dial before the next slot.
                            while (stopwatch.ElapsedMilliseconds <= 1300)
                            {
                                Application.DoEvents();
                            }
                        }
                        else if (m_systemSensorInfo.IsUseds[iSensor] == false && m_systemSensorInfo.ConnectStates[iSensor] == 3 && m_systemSensorInfo.Addresses[iSensor].Substring(0, 1) != "E")
                        {
                            // Disconnects a connected slot that is no longer used, then waits 100
                            // ms. The slot's state changes when the handler sees the status reply.
                            m_SerialPort.WriteLine("AT+LEDISC=" + m_systemSensorInfo.ChannelNos[iSensor]);
                            Thread.Sleep(100);
                        }
                    }
                    // Until FinishedReceiving sets the flag, each pass also sends these two
                    // commands, 200 ms apart.
                    if (!m_IsAllChannelsDataReceiving)
                    {
                        m_SerialPort.WriteLine("AT+SENDALL=1,P");
                        Thread.Sleep(200);
                        m_SerialPort.WriteLine("AT+SENDALL=1,b");
                        Thread.Sleep(200);
                    }
                    timer1sCounter++;
                    // Every fifth pass requests the channel table again, and the handler refreshes
                    // ChannelNos and states from the reply.
                    if (timer1sCounter >= 5)
                    {
                        m_SerialPort.WriteLine("AT+CHINFO");
                        timer1sCounter = 0;
                    }
                    m_InConnectingSensorActiving = false;
                    // Keeps at least 1.2 s between passes, pumping events while it waits.
                    stopwatch.Restart();
                    while (stopwatch.ElapsedMilliseconds < 1200)
                    {
                        Application.DoEvents();
                    }
                }
                else
                {
                    // While connecting is disabled, the permission flag is checked every 100 ms.
                    Thread.Sleep(100);
                }

            }
        }

        /// <summary>
        /// Runs every 100 ms, or every 300 ms when the send interval is 1000, while collection is
        /// running. A channel that gains 50 or fewer samples between checks counts toward
        /// badMaxCount, and at that count it is marked as not receiving. Each channel keeps its own
        /// count in checkCounter1s.
        /// </summary>
        private void FunctionCheckingConnectionQuality()
        {
            Int32[] dataCountersForPerEmgChannels = new Int32[m_ChannelCountPerBox];
            Int32[] dataCountersForPerEmgChannelsOld = new Int32[m_ChannelCountPerBox];
            Int32[] badCountsForPerChannels = new Int32[m_ChannelCountPerBox];
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                badCountsForPerChannels[i] = 0;
            }
            m_IsCheckingConnectionQuality = true;
            Int32 timeInterval = 100;
            // The allowed spread is 0.4 of the sample rate in buffered samples: at 2000 Hz, that
            // is 800 samples.
            Single dataLostPercent = 0.4f;
            Int32 badMaxCount = 10;
            // For an interval of 1000, only the period changes, to 300 ms; the loss share and the
            // bad count stay the same.
            if (m_DataSendInterval == 1000)
            {
                timeInterval = 300;
                dataLostPercent = 0.4f;
                badMaxCount = 10;
            }
            Int32[] checkCounter1s = new Int32[m_ChannelCountPerBox];
            Int32 checkCounter2 = 0;
            while (m_IsCheckingConnectionQuality)
            {
                // The checks run only after FinishedReceiving; before that the thread only sleeps.
                if (m_IsAllChannelsDataReceiving)
                {
                    for (Int32 iChannel = 0; iChannel < m_ChannelCountPerBox; iChannel++)
                    {
                        dataCountersForPerEmgChannels[iChannel] = m_DataCounterForPerChannels[iChannel];
                        // The gain is measured against the counter value from the previous check.
                        // For example, 1200 followed by 1230 is a gain of 30, which counts as a
                        // bad check.
                        if (dataCountersForPerEmgChannels[iChannel] - dataCountersForPerEmgChannelsOld[iChannel] <= 50)
                        {
                            checkCounter1s[iChannel]++;
                            // At 100 ms per check, ten bad checks in a row are about one second of
                            // little data. A single good check resets the count and marks the
                            // channel receiving again.
                            if (m_IsCurrentChannelDataReceivings[iChannel] && checkCounter1s[iChannel] >= badMaxCount)
                            {
                                m_IsCurrentChannelDataReceivings[iChannel] = false;
                                checkCounter1s[iChannel] = 0;
                            }
                        }
                        else
                        {
                            checkCounter1s[iChannel] = 0;
                            m_IsCurrentChannelDataReceivings[iChannel] = true;
                        }
                        dataCountersForPerEmgChannelsOld[iChannel] = dataCountersForPerEmgChannels[iChannel];
                    }
                    // The spread test below runs only while every used channel is marked
                    // receiving.
                    Boolean hasSomeChannelWrong = false;
                    for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                    {
                        if (m_systemSensorInfo.IsUseds[i] && !m_IsCurrentChannelDataReceivings[i])
                        {
                            hasSomeChannelWrong = true;
                            break;
                        }
                    }
                    if (!hasSomeChannelWrong)
                    {
                        // Among connected slots, finds the longest and the shortest sample lists;
                        // on a tie for the shortest, the lowest slot is kept.
                        Int32 maxCount = -99999;
                        Int32 minCount = 99999;
                        Int32 minIndex = -1;
                        Int32 countDif = (Int32)(m_DataSampleRate * dataLostPercent);
                        for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                        {
                            if (m_systemSensorInfo.ConnectStates[i] == 3)
                            {
                                if (m_List_SensorDatas[i].Count > maxCount)
                                {
                                    maxCount = m_List_SensorDatas[i].Count;

                                }
                                if (m_List_SensorDatas[i].Count < minCount)
                                {
                                    minCount = m_List_SensorDatas[i].Count;
                                    minIndex = i;
                                }
                            }
                        }
                        if (minIndex != -1)
                        {
                            // If the shortest list trails the longest by more than countDif, that
                            // slot gets a bad mark; otherwise all bad marks reset. For example, at
                            // 2000 Hz, counts 5000 and 4100 differ by 900, which is more than 800,
                            // so the shorter slot is marked.
                            if (maxCount - minCount > countDif)
                            {
                                badCountsForPerChannels[minIndex]++;
                            }
                            else
                            {
                                for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                                {
                                    badCountsForPerChannels[i] = 0;
                                }
                            }
                            // On a slot's sixth bad mark, the running total in m_T3 goes up by one
                            // and that slot's marks start over.
                            if (badCountsForPerChannels[minIndex] > 5)
                            {
                                checkCounter2++;
                                m_T3 = checkCounter2;
                                badCountsForPerChannels[minIndex] = 0;
                            }
                        }
                    }
                    // m_T1 becomes a text of the receiving flags, such as "True False True True "
                    // for four channels.
                    m_T1 = "";
                    for (Int32 iChannel = 0; iChannel < m_ChannelCountPerBox; iChannel++)
                    {
                        m_T1 = m_T1 + m_IsCurrentChannelDataReceivings[iChannel] + " ";
                    }
                }
                Thread.Sleep(timeInterval);
            }
        }
        /// <summary>
        /// Requests timing replies from all sensors and reads the port byte by byte, keeping the
        /// smallest non-zero host-minus-sensor time per channel. Because it calls ReadByte
        /// directly, the DataReceived handler must be detached, as ReadyReceiving(boxId) leaves it.
        /// Host time is stopwatchForReadTime's elapsed ms. The ref maximum only grows: it ends as
        /// the larger of its input and the measured offsets.
        /// </summary>
        public void ReadingTimes(ref Int64 maxTimeDifferenceForEverySensorChannel, ref Stopwatch stopwatchForReadTime)
        {
            // Offsets reset to the no-reply sentinel, so a sensor that does not answer this time
            // keeps no earlier offset.
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                m_TimeDifferenceForEverySensorChannels[i] = 999999999999;
            }
            Int32 channelId = -1;
            // The total timing replies expected, 9 for each connected sensor.
            Int32 expectedReplyCount = 0;
            Int32 dataLengthPerReading = 9;
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                if (m_systemSensorInfo.ConnectStates[i] == 3)
                {
                    expectedReplyCount += dataLengthPerReading;
                }
            }
            Int32 receivedReplyCount = 0;
            Int32 receivedByteCount = 0;
            Int32 searchPos = 0;
            Int32 failedReadCount = 0;
            Int32 searchStartPos = 0;
            Int32 readCounter = 0;
            Int64[,] delayTimes = null;
            Int32[] receivedCounts = null;
            // Samples per millisecond, for example 2.0 at 2000 Hz.
            Single dataCountFor1ms = (Single)m_DataSampleRate / 1000;
            delayTimes = new Int64[m_ChannelCountPerBox, dataLengthPerReading];
            receivedCounts = new Int32[m_ChannelCountPerBox];
            Int64 hostTime = 0;
            Stopwatch stopwatchForReplies = new Stopwatch();
            Boolean isRetrying = true;
            // Up to three attempts: an exception in the first or second attempt sets isRetrying,
            // and a third failure ends the loop.
            while (isRetrying)
            {
                isRetrying = false;
                // This inner loop runs once per attempt; each pass clears the reply tables first.
                for (readCounter = 0; readCounter < 1; readCounter++)
                {
                    receivedByteCount = 0;
                    receivedReplyCount = 0;
                    searchStartPos = 0;
                    for (Int32 iBox = 0; iBox < m_ChannelCountPerBox; iBox++)
                    {
                        for (Int32 iDelay = 0; iDelay < dataLengthPerReading; iDelay++)
                        {
                            delayTimes[iBox, iDelay] = 0;
                        }
                        receivedCounts[iBox] = 0;
                    }
                    stopwatchForReplies.Restart();
                    try
                    {
                        // Asks every sensor for dataLengthPerReading timing replies.
                        m_SerialPort.WriteLine("AT+SENDALL=2,t" + dataLengthPerReading.ToString());
                        // Reads until every expected reply is parsed or 4 s have passed. Each
                        // ReadByte blocks for up to the 200 ms read timeout.
                        while (stopwatchForReplies.ElapsedMilliseconds <= 4000 && receivedReplyCount < expectedReplyCount)
                        {
                            m_ReceivedBytesForAll[receivedByteCount] = Convert.ToByte(m_SerialPort.ReadByte());
                            receivedByteCount++;
                            // After each byte, rescans from the last reply found. A reply header
                            // matches only when its six following bytes are already in the buffer.
                            for (searchPos = searchStartPos; searchPos < receivedByteCount - 6; searchPos++)
                            {
                                if (m_ReceivedBytesForAll[searchPos] == 64 && m_ReceivedBytesForAll[searchPos + 1] == 84)
                                {
                                    hostTime = stopwatchForReadTime.ElapsedMilliseconds;
                                    // The low nibble of the third byte, minus one, is the channel:
                                    // a nibble of 3 gives channel 2.
                                    channelId = (m_ReceivedBytesForAll[searchPos + 2] & 0x0F) - 1;
                                    if (channelId >= 0 && channelId < m_ChannelCountPerBox)
                                    {
                                        // Sensor time in ms = first big-endian 16-bit value × 1000
                                        // / samples per ms + second 16-bit value / samples per ms.
                                        // At 2000 Hz, values 3 and 500 give 1500 + 250 = 1750 ms,
                                        // and with a host time of 5000 the offset is 3250.
                                        delayTimes[channelId, receivedCounts[channelId]] = hostTime - Convert.ToInt64(Convert.ToSingle((m_ReceivedBytesForAll[searchPos + 3] << 8) + m_ReceivedBytesForAll[searchPos + 4]) * 1000 / dataCountFor1ms + Convert.ToInt64((m_ReceivedBytesForAll[searchPos + 5] << 8) + m_ReceivedBytesForAll[searchPos + 6]) / dataCountFor1ms);
                                        receivedCounts[channelId]++;
                                    }
                                    // Later scans start at this reply's last byte.
                                    searchStartPos = searchPos + 6;
                                    receivedReplyCount++;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // A timeout or any other exception fails the attempt. The break skips the
                        // merge below, so the attempt's partial replies are not kept.
                        failedReadCount++;
                        if (failedReadCount < 3)
                        {
                            isRetrying = true;
                        }
                        break;
                    }
                    // Keeps the smallest offset per channel. A 0 marks an unfilled slot in the
                    // table and is skipped.
                    for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                    {
                        for (Int32 j = 0; j < dataLengthPerReading; j++)
                        {
                            if (delayTimes[i, j] != 0 && delayTimes[i, j] < m_TimeDifferenceForEverySensorChannels[i])
                            {
                                m_TimeDifferenceForEverySensorChannels[i] = delayTimes[i, j];
                            }
                        }
                    }
                }
            }
            stopwatchForReplies.Stop();
            stopwatchForReplies = null;
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                // Raises the caller's maximum to the largest measured offset, ignoring channels
                // still at the sentinel.
                if (m_TimeDifferenceForEverySensorChannels[i] != 999999999999 && m_TimeDifferenceForEverySensorChannels[i] > maxTimeDifferenceForEverySensorChannel)
                {
                    maxTimeDifferenceForEverySensorChannel = m_TimeDifferenceForEverySensorChannels[i];
                }
            }
        }
        /// <summary>
        /// Decodes one 16-bit packet: a packet id at offsets 3–4 (low byte first), then big-endian
        /// 16-bit samples from offset 5. This method compares raw packet ids, without a base id,
        /// and uses m_DataIds as a running sample-slot counter.
        /// </summary>
        private void AddDatas1000For16bit(Int32 channelIdForRealChannel, Int32 channelIdForBufferChannel, Int32 startPos)
        {
            m_IsCurrentChannelDataReceivings[channelIdForRealChannel] = true;
            // The channel's first packet only records its id as the starting point.
            if (m_CurrentEmgIds[channelIdForRealChannel] == -1)
            {
                m_CurrentEmgIds[channelIdForRealChannel] = (m_List_ChannelDatas[channelIdForBufferChannel][startPos + 4] << 8) + m_List_ChannelDatas[channelIdForBufferChannel][startPos + 3];
                m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
            }
            else
            {
                m_CurrentEmgIds[channelIdForRealChannel] = (m_List_ChannelDatas[channelIdForBufferChannel][startPos + 4] << 8) + m_List_ChannelDatas[channelIdForBufferChannel][startPos + 3];
                Int32 lostCount = 0;
                // A jump of more than one counts the packets in between as lost: ids 10 then 14
                // lose 3.
                if (m_CurrentEmgIds[channelIdForRealChannel] - m_LastEmgIds[channelIdForRealChannel] > 1)
                {
                    lostCount = m_CurrentEmgIds[channelIdForRealChannel] - m_LastEmgIds[channelIdForRealChannel] - 1;
                    m_LostDataCounts[channelIdForRealChannel] += lostCount;
                }
                else if (m_CurrentEmgIds[channelIdForRealChannel] < m_LastEmgIds[channelIdForRealChannel] && (m_LastEmgIds[channelIdForRealChannel] - m_CurrentEmgIds[channelIdForRealChannel] > 3000))
                {
                    // A drop of more than 3000 is read as a wrap at 65000: last 64990 and current
                    // 5 give 65000 − 64990 + 5 − 1 = 14 lost.
                    lostCount = 65000 - m_LastEmgIds[channelIdForRealChannel] + m_CurrentEmgIds[channelIdForRealChannel] - 1;
                    m_LostDataCounts[channelIdForRealChannel] += lostCount;
                }
                m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
                // Each lost packet adds 2 × (m_ByteNumberPerPacket / 3) zero samples, with ids
                // taken from the running counter.
                if (lostCount > 0)
                {
                    SensorData tempData = new SensorData();
                    Int32 dataCountTemp = 0;
                    for (Int32 i = 0; i < lostCount; i++)
                    {
                        dataCountTemp = 0;
                        for (Int32 j = 0; j < m_ByteNumberPerPacket / 3; j++)
                        {
                            tempData = new SensorData();
                            tempData.DataValue = 0;
                            tempData.DataId = m_DataIds[channelIdForRealChannel];
                            m_List_SensorDatas[channelIdForRealChannel].Add(tempData);
                            m_DataIds[channelIdForRealChannel]++;
                            dataCountTemp++;
                            tempData = new SensorData();
                            tempData.DataValue = 0;
                            tempData.DataId = m_DataIds[channelIdForRealChannel];
                            m_List_SensorDatas[channelIdForRealChannel].Add(tempData);
                            m_DataIds[channelIdForRealChannel]++;
                            dataCountTemp++;
                        }
                    }
                }
                
            }          
            Int32 counterTemp = 0;
            // Samples whose slot counter is below the channel's skip count are not stored, but the
            // counter still advances for them.
            for (Int32 i = 0; i < m_ByteNumberPerPacket / 2; i++)
            {
                if (m_DataIds[channelIdForRealChannel] >= m_NeedDelDataCounts[channelIdForRealChannel])
                {
                    SensorData tempData = new SensorData();
                    Byte dataByte1 = m_List_ChannelDatas[channelIdForBufferChannel][startPos + 5 + i * 2];//取高位数
                    Byte dataByte2 = m_List_ChannelDatas[channelIdForBufferChannel][startPos + 6 + i * 2];//取低位数
                    // Scales raw 0–65535 to 0–3300 and then by 1.754: raw 32768 gives 0.5 × 3300 ×
                    // 1.754 ≈ 2894.1.
                    tempData.DataValue = Convert.ToSingle((dataByte1 << 8) + dataByte2) / 65536 * 3300 * 1.754f;
                    // The stored id is the slot counter plus the skip count.
                    tempData.DataId = m_DataIds[channelIdForRealChannel] + m_NeedDelDataCounts[channelIdForRealChannel];                   
                    m_List_SensorDatas[channelIdForRealChannel].Add(tempData);                  
                    m_DataCounterForPerChannels[channelIdForRealChannel]++;
                    counterTemp++;
                }             
                m_DataIds[channelIdForRealChannel]++;
            }
        }
        /// <summary>
        /// Decodes one packet of the 24 layout: a packet id at offsets 2–3 (low byte first), then
        /// three-byte groups from offset 4, each holding two 12-bit samples. An id jump counts only
        /// once the next packet's id follows it; the packet that showed the jump is dropped.
        /// </summary>
        private void AddDatasFor24(Int32 channelIdForRealChannel, Int32 channelIdForBufferChannel, Int32 startPos)
        {
            // A skip count of −1 drops the whole packet before any state changes.
            if (m_NeedDelDataCounts[channelIdForRealChannel] == -1)
            {
                return;
            }
            Int32 tempStartId = ((m_List_ChannelDatas[channelIdForBufferChannel][startPos + 3] << 8) + m_List_ChannelDatas[channelIdForBufferChannel][startPos + 2]);
            // The first packet seen fixes the base, so relative ids count from 1: a first raw id
            // of 500 gives 1, and a later raw 503 gives 4.
            if (m_StartIds[channelIdForRealChannel] == -1)
            {
                m_StartIds[channelIdForRealChannel] = tempStartId;
            }
            tempStartId = tempStartId - m_StartIds[channelIdForRealChannel] + 1;
            if (m_CurrentEmgIds[channelIdForRealChannel] == -1)
            {
                m_CurrentEmgIds[channelIdForRealChannel] = tempStartId;
                m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
            }
            else
            {
                Int32 lostCount = 0;
                // A forward jump goes into m_EmgIdForBigs, and the packet is dropped unless the
                // list's first two ids are consecutive. For example, after last 5, ids 9 then 10
                // confirm the jump at 10 and count 10 − 5 − 1 = 4 lost. A non-consecutive pair
                // removes the oldest entry.
                if (tempStartId - m_LastEmgIds[channelIdForRealChannel] > 1)
                {
                    m_EmgIdForBigs[channelIdForRealChannel].Add(tempStartId);
                    if (m_EmgIdForBigs[channelIdForRealChannel].Count <= 1)
                    {
                        return;
                    }
                    for (Int32 i = 1; i > 0; i--)
                    {
                        if (m_EmgIdForBigs[channelIdForRealChannel][i] - m_EmgIdForBigs[channelIdForRealChannel][i - 1] != 1)
                        {
                            m_EmgIdForBigs[channelIdForRealChannel].RemoveAt(0);
                            return;
                        }
                    }
                    m_CurrentEmgIds[channelIdForRealChannel] = tempStartId;
                    lostCount = m_CurrentEmgIds[channelIdForRealChannel] - m_LastEmgIds[channelIdForRealChannel] - 1;
                    m_LostDataCounts[channelIdForRealChannel] += lostCount;
                    m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
                }
                else if (tempStartId < m_LastEmgIds[channelIdForRealChannel])
                {
                    // A backward id is taken as a wrap once two consecutive backward ids have
                    // arrived. The wrap count then grows, and loss across the wrap is 65001 − last
                    // + current − 1; last 65000 and current 2 give 2.
                    m_EmgIdForSmalls[channelIdForRealChannel].Add(tempStartId);
                    if (m_EmgIdForSmalls[channelIdForRealChannel].Count <= 1)
                    {
                        return;
                    }
                    for (Int32 i = 1; i > 0; i--)
                    {
                        if (m_EmgIdForSmalls[channelIdForRealChannel][i] - m_EmgIdForSmalls[channelIdForRealChannel][i - 1] != 1)
                        {
                            m_EmgIdForSmalls[channelIdForRealChannel].RemoveAt(0);
                            return;
                        }
                    }
                    m_cycleNos[channelIdForRealChannel]++;
                    m_CurrentEmgIds[channelIdForRealChannel] = tempStartId;
                    lostCount = m_MaxSensorDataId - m_LastEmgIds[channelIdForRealChannel] + m_CurrentEmgIds[channelIdForRealChannel] - 1;
                    m_LostDataCounts[channelIdForRealChannel] += lostCount;
                    m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
                }
                else
                {
                    // An in-order id clears both candidate lists, so a lone stray id does not
                    // count toward a later confirmation.
                    m_EmgIdForBigs[channelIdForRealChannel].Clear();
                    m_EmgIdForSmalls[channelIdForRealChannel].Clear();
                    m_CurrentEmgIds[channelIdForRealChannel] = tempStartId;
                    m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
                }
                // Fills zero samples for the lost packets' ids, ending just before this packet's
                // first id. With interval 20, packet 10 and 4 lost, dataIdStart is 181, and the
                // fillers take ids 101–180.
                if (lostCount > 0)
                {
                    Int32 dataIdStart = m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + 1;
                    for (Int32 i = dataIdStart - lostCount * m_DataSendInterval; i < dataIdStart; i++)
                    {
                        SensorData tempData = new SensorData();
                        tempData.DataValue = 0;
                        tempData.DataId = i;
                        m_List_SensorDatas[channelIdForRealChannel].Add(tempData);
                    }
                }
            }
            // Reached only when the packet was accepted; a dropped jump packet returns earlier and
            // does not set this.
            m_IsCurrentChannelDataReceivings[channelIdForRealChannel] = true;
            Int32 tempCounter1 = 1;
            // Each three-byte group gives two samples: (low nibble of the third byte << 8) + the
            // first byte, then (high nibble << 8) + the second byte. For example, bytes 0x34,
            // 0x12, 0xAB give 0xB34 and 0xA12.
            for (Int32 i = 0; i < m_ByteNumberPerPacket / 3; i++)
            {
                m_A = m_List_ChannelDatas[channelIdForBufferChannel][startPos + 4 + i * 3];
                m_B = m_List_ChannelDatas[channelIdForBufferChannel][startPos + 5 + i * 3];
                m_F = m_List_ChannelDatas[channelIdForBufferChannel][startPos + 6 + i * 3];
                m_C = (Byte)(m_F >> 4);
                m_D = (Byte)(m_F & 0x0F);
                // Sample id = wraps × 65001 × interval + (packet − 1) × interval + position, where
                // position runs from 1 to interval. Ids below the skip count are dropped. With
                // interval 20, no wrap and packet 3, the ids are 41–60.
                if ((m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + tempCounter1) >= m_NeedDelDataCounts[channelIdForRealChannel])
                {
                    SensorData tempData = new SensorData();
                    tempData.DataValue = m_VoltageK * ((m_D << 8) + m_A) + m_VoltageB;
                    tempData.DataId = m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + tempCounter1;
                    m_List_SensorDatas[channelIdForRealChannel].Add(tempData);
                    m_DataCounterForPerChannels[channelIdForRealChannel] += 1;
                }
                tempCounter1++;
                if ((m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + tempCounter1) >= m_NeedDelDataCounts[channelIdForRealChannel])
                {
                    SensorData tempData = new SensorData();
                    tempData.DataValue = m_VoltageK * ((m_C << 8) + m_B) + m_VoltageB;
                    tempData.DataId = m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + tempCounter1;
                    m_List_SensorDatas[channelIdForRealChannel].Add(tempData);
                    m_DataCounterForPerChannels[channelIdForRealChannel] += 1;
                }
                tempCounter1++;
            }
        }
        /// <summary>
        /// Parses each receiver buffer with the 24 layout. Before FinishedReceiving, it takes at
        /// most one battery record per buffer per call, plus one timing record until one is
        /// handled. After FinishedReceiving, it cuts complete sample packets and passes them to
        /// AddDatasFor24.
        /// </summary>
        private void GetDataFromChannelForEmgBuffersFor24()
        {
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                Int32 firstSign = -1;
                Int32 endSign = -1;
                Int32 startPos = -1;
                Int32 realChannelId = -1;
                if (!m_IsAllChannelsDataReceiving)
                {
                    for (Int32 iPos = 0; iPos < m_List_ChannelDatas[i].Count; iPos++)
                    {
                        // A battery record is three fixed marker bytes in 8 bytes in all. The low
                        // nibbles of bytes 4–7 are decimal digits, so nibbles 3, 9, 5 and 0 give
                        // 3950.
                        if (iPos + 7 < m_List_ChannelDatas[i].Count && String.Format("{0:X2}", m_List_ChannelDatas[i][iPos]) == "42" && String.Format("{0:X2}", m_List_ChannelDatas[i][iPos + 1]) == "41" && String.Format("{0:X2}", m_List_ChannelDatas[i][iPos + 2]) == "54")
                        {
                            Int32 electricLevelByte1 = m_List_ChannelDatas[i][iPos + 4] & 0x0F;
                            Int32 electricLevelByte2 = m_List_ChannelDatas[i][iPos + 5] & 0x0F;
                            Int32 electricLevelByte3 = m_List_ChannelDatas[i][iPos + 6] & 0x0F;
                            Int32 electricLevelByte4 = m_List_ChannelDatas[i][iPos + 7] & 0x0F;
                            for (Int32 j = 0; j < m_ChannelCountPerBox; j++)
                            {
                                // The reading goes to the slot whose channel number equals this
                                // buffer's index, and the 8 record bytes are then removed.
                                if (Convert.ToInt32(m_systemSensorInfo.ChannelNos[j]) == i)
                                {
                                    m_systemSensorInfo.Batteries[j] = (electricLevelByte1 * 1000 + electricLevelByte2 * 100 + electricLevelByte3 * 10 + electricLevelByte4);                                   
                                    break;
                                }
                            }
                            m_List_ChannelDatas[i].RemoveRange(iPos, 8);
                            break;
                        }
                    }
                    if (!m_IsTimeHasArriveds[i])
                    {
                        for (Int32 iPos = 0; iPos < m_List_ChannelDatas[i].Count; iPos++)
                        {
                            // A timing record is two marker bytes, a channel nibble and two
                            // big-endian 16-bit time values, 7 bytes in all, removed after
                            // reading.
                            if (iPos + 6 < m_List_ChannelDatas[i].Count && m_List_ChannelDatas[i][iPos] == 64 && m_List_ChannelDatas[i][iPos + 1] == 84)
                            {
                                Int32 firstPosInBuffer = iPos;
                                Int32 lastPosInBuffer = iPos + 6;
                                Int32 tempChannelId = (m_List_ChannelDatas[i][iPos + 2] & 0x0F) - 1;
                                // With four channels per box, channel values above 3 fold down by
                                // 4, so 5 becomes 1.
                                if (m_ChannelCountPerBox == 4 && tempChannelId > 3)
                                {
                                    tempChannelId = tempChannelId - 4;
                                }
                                Byte timeByte1 = m_List_ChannelDatas[i][iPos + 3];
                                Byte timeByte2 = m_List_ChannelDatas[i][iPos + 4];
                                Byte timeByte3 = m_List_ChannelDatas[i][iPos + 5];
                                Byte timeByte4 = m_List_ChannelDatas[i][iPos + 6];
                                if (tempChannelId >= 0 && tempChannelId < m_ChannelCountPerBox)
                                {
                                    Single tempValueForDataCountFor1ms = (Single)m_DataSampleRate / 1000;
                                    // Uses the same time scale as ReadingTimes, so the skip count
                                    // below compares like with like.
                                    m_TimeFirstForEveryEmgChannels[tempChannelId] = Convert.ToInt64(Convert.ToSingle((timeByte1 << 8) + timeByte2) * 1000 / tempValueForDataCountFor1ms + Convert.ToInt64((timeByte3 << 8) + timeByte4) / tempValueForDataCountFor1ms);
                                    // A skip count is computed only for sensors that ReadingTimes
                                    // measured; the others keep their current value.
                                    if (m_TimeDifferenceForEverySensorChannels[tempChannelId] != 999999999999)
                                    {
                                        m_NeedDelDataCounts[tempChannelId] = Convert.ToInt32(m_TimeDifferenceForEverySensorChannels[tempChannelId] - m_MaxTimeDifferenceForEverySensorChannel + m_TimeFirstForEveryEmgChannels[tempChannelId]);
                                    }
                                    // The buffer is marked done only for a valid channel. An
                                    // out-of-range record is still removed, and the search runs
                                    // again on the next call.
                                    m_IsTimeHasArriveds[i] = true;
                                }
                                m_List_ChannelDatas[i].RemoveRange(firstPosInBuffer, lastPosInBuffer - firstPosInBuffer + 1);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    m_StartSignPoses.Clear();
                    // The bound keeps the read at iPos + m_ByteNumberPerPacket + 5 inside the
                    // list.
                    for (Int32 iPos = 0; iPos < m_List_ChannelDatas[i].Count - m_ByteNumberPerPacket - 5; iPos++)
                    {
                        // m_T2 gets the distance between the first two packet markers found. When
                        // packets are back to back, this equals the packet length,
                        // m_ByteNumberPerPacket + 4.
                        if (iPos + 1 < m_List_ChannelDatas[i].Count && m_List_ChannelDatas[i][iPos] == 36 && m_List_ChannelDatas[i][iPos + 1] >= 65 && m_List_ChannelDatas[i][iPos + 1] <= 80 && firstSign == -1)
                        {
                            firstSign = iPos;
                        }
                        else if (iPos + 1 < m_List_ChannelDatas[i].Count && m_List_ChannelDatas[i][iPos] == 36 && m_List_ChannelDatas[i][iPos + 1] >= 65 && m_List_ChannelDatas[i][iPos + 1] <= 80 && endSign == -1)
                        {
                            endSign = iPos;
                            m_T2 = endSign - firstSign;
                        }
                        // A packet counts only when the next packet's marker sits right after it,
                        // so the newest packet waits for its successor. The jump plus the loop's
                        // increment lands on that successor.
                        if (m_List_ChannelDatas[i][iPos] == 36 && m_List_ChannelDatas[i][iPos + m_ByteNumberPerPacket + 4] == 36 && m_List_ChannelDatas[i][iPos + m_ByteNumberPerPacket + 5] >= 65
                            && m_List_ChannelDatas[i][iPos + m_ByteNumberPerPacket + 5] <= 80)
                        {
                            m_StartSignPoses.Add(iPos);
                            iPos = iPos + m_ByteNumberPerPacket + 3;
                        }
                    }
                    startPos = -1;
                    realChannelId = -1;
                    for (Int32 iData = 0; iData < m_StartSignPoses.Count; iData++)
                    {
                        startPos = m_StartSignPoses[iData];
                        // The channel is the low nibble of the marker's second byte, minus one.
                        realChannelId = (m_List_ChannelDatas[i][startPos + 1] & 0x0F) - 1;
                        if (realChannelId >= 0 && realChannelId < m_ChannelCountPerBox)
                        {
                            if (m_ChannelCountPerBox == 4 && realChannelId > 3)
                            {
                                realChannelId = realChannelId - 4;
                            }
                            AddDatasFor24(realChannelId, i, startPos);
                        }
                    }
                    if (m_StartSignPoses.Count > 0)
                    {
                        startPos = 0;
                        // Removes everything through the end of the last parsed packet, including
                        // any bytes before the first one; a packet still waiting for its successor
                        // stays.
                        Int32 lastPosInBuffer = m_StartSignPoses[m_StartSignPoses.Count - 1] + m_ByteNumberPerPacket + 3;
                        m_List_ChannelDatas[i].RemoveRange(startPos, lastPosInBuffer - startPos + 1);
                    }
                }
            }
        }
        /// <summary>
        /// Decodes one packet of the 244D layout: two marker bytes, a channel byte, a packet id at
        /// offsets 3–4 (low byte first), then three-byte sample groups from offset 5. An id jump or
        /// wrap counts only after three consecutive ids, and the packets before confirmation are
        /// dropped.
        /// </summary>
        private void AddDatasFor244D(Int32 channelIdForRealChannel, Int32 channelIdForBufferChannel, Int32 startPos)
        {
            if (m_NeedDelDataCounts[channelIdForRealChannel] == -1)
            {
                return;
            }
            Int32 tempStartId = ((m_List_ChannelDatas[channelIdForBufferChannel][startPos + 4] << 8) + m_List_ChannelDatas[channelIdForBufferChannel][startPos + 3]);//数据包序号
            if (m_StartIds[channelIdForRealChannel] == -1)
            {
                m_StartIds[channelIdForRealChannel] = tempStartId;
            }
            // Relative id from the first packet's raw id: a first raw id of 1200 gives 1, and a
            // later 1205 gives 6.
            tempStartId = tempStartId - m_StartIds[channelIdForRealChannel] + 1;
            if (m_CurrentEmgIds[channelIdForRealChannel] == -1)
            {
                m_CurrentEmgIds[channelIdForRealChannel] = tempStartId;
                m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
            }
            else
            {
                Int32 lostCount = 0;
                // For example, after last 5, ids 9, 10 and 11 arrive. Packets 9 and 10 are held
                // and dropped, and 11 confirms the jump and counts 11 − 5 − 1 = 5 lost. A
                // non-consecutive pair among the first three entries removes the oldest.
                if (tempStartId - m_LastEmgIds[channelIdForRealChannel] > 1)
                {
                    m_EmgIdForBigs[channelIdForRealChannel].Add(tempStartId);
                    if (m_EmgIdForBigs[channelIdForRealChannel].Count <= 2)
                    {
                        return;
                    }
                    for (Int32 i = 2; i > 0; i--)
                    {
                        if (m_EmgIdForBigs[channelIdForRealChannel][i] - m_EmgIdForBigs[channelIdForRealChannel][i - 1] != 1)
                        {
                            m_EmgIdForBigs[channelIdForRealChannel].RemoveAt(0);
                            return;
                        }
                    }
                    m_CurrentEmgIds[channelIdForRealChannel] = tempStartId;
                    lostCount = m_CurrentEmgIds[channelIdForRealChannel] - m_LastEmgIds[channelIdForRealChannel] - 1;
                    m_LostDataCounts[channelIdForRealChannel] += lostCount;
                    m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
                }
                else if (tempStartId < m_LastEmgIds[channelIdForRealChannel])
                {
                    // Backward ids need the same three-in-a-row confirmation before the wrap count
                    // grows. Loss across the wrap is 65001 − last + current − 1.
                    m_EmgIdForSmalls[channelIdForRealChannel].Add(tempStartId);
                    if (m_EmgIdForSmalls[channelIdForRealChannel].Count <= 2)
                    {
                        return;
                    }
                    for (Int32 i = 2; i > 0; i--)
                    {
                        if (m_EmgIdForSmalls[channelIdForRealChannel][i] - m_EmgIdForSmalls[channelIdForRealChannel][i - 1] != 1)
                        {
                            m_EmgIdForSmalls[channelIdForRealChannel].RemoveAt(0);
                            return;
                        }
                    }
                    m_cycleNos[channelIdForRealChannel]++;
                    m_CurrentEmgIds[channelIdForRealChannel] = tempStartId;
                    lostCount = m_MaxSensorDataId - m_LastEmgIds[channelIdForRealChannel] + m_CurrentEmgIds[channelIdForRealChannel] - 1;                    
                    m_LostDataCounts[channelIdForRealChannel] += lostCount;
                    m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
                }
                else
                {
                    m_EmgIdForBigs[channelIdForRealChannel].Clear();
                    m_EmgIdForSmalls[channelIdForRealChannel].Clear();
                    m_CurrentEmgIds[channelIdForRealChannel] = tempStartId;
                    m_LastEmgIds[channelIdForRealChannel] = m_CurrentEmgIds[channelIdForRealChannel];
                }
                // With lostCount 0 the loop adds nothing. With interval 20, packet 11 and 5 lost,
                // the fillers take ids 101–200, which are the ids packets 6–10 would have had.
                if (lostCount >= 0)
                {
                    Int32 dataIdStart = m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + 1 - lostCount * m_DataSendInterval;
                    for (Int32 i = 0; i < lostCount * m_DataSendInterval; i++)
                    {
                        SensorData tempData = new SensorData();
                        tempData.DataValue = 0;
                        tempData.DataId = dataIdStart + i;
                        m_List_SensorDatas[channelIdForRealChannel].Add(tempData);
                    }                   
                }
            }
            m_IsCurrentChannelDataReceivings[channelIdForRealChannel] = true;
            Int32 tempCounter1 = 1;
            // Same sample layout as AddDatasFor24, one byte further in. Interval 20 means 30
            // payload bytes, 10 groups and 20 samples; ids at or above the skip count are stored.
            for (Int32 i = 0; i < m_ByteNumberPerPacket / 3; i++)
            {
                m_A = m_List_ChannelDatas[channelIdForBufferChannel][startPos + 5 + i * 3];
                m_B = m_List_ChannelDatas[channelIdForBufferChannel][startPos + 6 + i * 3];
                m_F = m_List_ChannelDatas[channelIdForBufferChannel][startPos + 7 + i * 3];
                m_C = (Byte)(m_F >> 4);
                m_D = (Byte)(m_F & 0x0F);
                if ((m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + tempCounter1) >= m_NeedDelDataCounts[channelIdForRealChannel])
                {
                    SensorData tempData = new SensorData();
                    tempData.DataValue = m_VoltageK * ((m_D << 8) + m_A) + m_VoltageB;
                    tempData.DataId = m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + tempCounter1;
                    m_List_SensorDatas[channelIdForRealChannel].Add(tempData);
                    m_DataCounterForPerChannels[channelIdForRealChannel] += 1;
                }
                tempCounter1++;
                if ((m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + tempCounter1) >= m_NeedDelDataCounts[channelIdForRealChannel])
                {
                    SensorData tempData = new SensorData();
                    tempData.DataValue = m_VoltageK * ((m_C << 8) + m_B) + m_VoltageB;
                    tempData.DataId = m_cycleNos[channelIdForRealChannel] * m_MaxSensorDataId * m_DataSendInterval + (m_CurrentEmgIds[channelIdForRealChannel] - 1) * m_DataSendInterval + tempCounter1;
                    m_List_SensorDatas[channelIdForRealChannel].Add(tempData);
                    m_DataCounterForPerChannels[channelIdForRealChannel] += 1;
                }
                tempCounter1++;
            }
        }
        /// <summary>
        /// Works like GetDataFromChannelForEmgBuffersFor24 in the same two phases, but for the 244D
        /// layout, whose packets are m_ByteNumberPerPacket + 5 bytes long and start with a two-byte
        /// marker.
        /// </summary>
        private void GetDataFromChannelForEmgBuffersFor244D()
        {
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                Int32 firstSign = -1;
                Int32 endSign = -1;
                Int32 startPos = -1;
                Int32 realChannelId = -1;
                if (!m_IsAllChannelsDataReceiving)
                {
                    for (Int32 iPos = 0; iPos < m_List_ChannelDatas[i].Count; iPos++)
                    {
                        // Before FinishedReceiving, takes at most one battery record per buffer
                        // per call, with the same 8-byte layout as the 24 parser.
                        if (iPos + 7 < m_List_ChannelDatas[i].Count && String.Format("{0:X2}", m_List_ChannelDatas[i][iPos]) == "42" && String.Format("{0:X2}", m_List_ChannelDatas[i][iPos + 1]) == "41" && String.Format("{0:X2}", m_List_ChannelDatas[i][iPos + 2]) == "54")
                        {
                            Int32 electricLevelByte1 = m_List_ChannelDatas[i][iPos + 4] & 0x0F;
                            Int32 electricLevelByte2 = m_List_ChannelDatas[i][iPos + 5] & 0x0F;
                            Int32 electricLevelByte3 = m_List_ChannelDatas[i][iPos + 6] & 0x0F;
                            Int32 electricLevelByte4 = m_List_ChannelDatas[i][iPos + 7] & 0x0F;
                            for (Int32 j = 0; j < m_ChannelCountPerBox; j++)
                            {
                                if (Convert.ToInt32(m_systemSensorInfo.ChannelNos[j]) == i)
                                {
                                    m_systemSensorInfo.Batteries[j] = (electricLevelByte1 * 1000 + electricLevelByte2 * 100 + electricLevelByte3 * 10 + electricLevelByte4);
                                    break;
                                }
                            }
                            m_List_ChannelDatas[i].RemoveRange(iPos, 8);
                            break;
                        }
                    }
                    if (!m_IsTimeHasArriveds[i])
                    {
                        // The timing-record search repeats on each call until a valid record is
                        // handled for this buffer.
                        for (Int32 iPos = 0; iPos < m_List_ChannelDatas[i].Count; iPos++)
                        {
                            if (iPos + 6 < m_List_ChannelDatas[i].Count && m_List_ChannelDatas[i][iPos] == 64 && m_List_ChannelDatas[i][iPos + 1] == 84)
                            {
                                Int32 firstPosInBuffer = iPos;
                                Int32 lastPosInBuffer = iPos + 6;
                                Int32 tempChannelId = (m_List_ChannelDatas[i][iPos + 2] & 0x0F) - 1;
                                if (m_ChannelCountPerBox == 4 && tempChannelId > 3)
                                {
                                    tempChannelId = tempChannelId - 4;
                                }
                                Byte timeByte1 = m_List_ChannelDatas[i][iPos + 3];
                                Byte timeByte2 = m_List_ChannelDatas[i][iPos + 4];
                                Byte timeByte3 = m_List_ChannelDatas[i][iPos + 5];
                                Byte timeByte4 = m_List_ChannelDatas[i][iPos + 6];
                                if (tempChannelId >= 0 && tempChannelId < m_ChannelCountPerBox)
                                {
                                    Single tempValueForDataCountFor1ms = (Single)m_DataSampleRate / 1000;
                                    // At 2000 Hz, time values 3 and 500 give 3 / 2 × 1000 + 500 /
                                    // 2 = 1750 ms.
                                    m_TimeFirstForEveryEmgChannels[tempChannelId] = Convert.ToInt64(Convert.ToDouble((timeByte1 << 8) + timeByte2) / tempValueForDataCountFor1ms * 1000d + Convert.ToDouble((timeByte3 << 8) + timeByte4) / tempValueForDataCountFor1ms);
                                    // The samples to skip = this channel's offset - the largest
                                    // offset + the sensor's first timestamp. The channel with the
                                    // latest clock then starts at its own first time, and the
                                    // others skip more. For example, with offsets 1000 and 1200
                                    // and first time 50, the first channel skips 1000 - 1200 + 50
                                    // = -150, so nothing is skipped. A channel whose timing reply
                                    // failed has no offset and keeps -1.
                                    if (m_TimeDifferenceForEverySensorChannels[tempChannelId] != 999999999999)
                                    {
                                        m_NeedDelDataCounts[tempChannelId] = Convert.ToInt32(m_TimeDifferenceForEverySensorChannels[tempChannelId] - m_MaxTimeDifferenceForEverySensorChannel + m_TimeFirstForEveryEmgChannels[tempChannelId]);
                                    }
                                    m_IsTimeHasArriveds[i] = true;
                                }
                                m_List_ChannelDatas[i].RemoveRange(firstPosInBuffer, lastPosInBuffer - firstPosInBuffer + 1);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    m_StartSignPoses.Clear();
                    for (Int32 iPos = 0; iPos < m_List_ChannelDatas[i].Count; iPos++)
                    {
                        // m_T2 records the gap between the first two markers: 35 when 30-byte
                        // packets are back to back.
                        if (iPos + 1 < m_List_ChannelDatas[i].Count && m_List_ChannelDatas[i][iPos] == 36 && m_List_ChannelDatas[i][iPos + 1] == 77 && firstSign == -1)
                        {
                            firstSign = iPos;
                        }
                        else if (iPos + 1 < m_List_ChannelDatas[i].Count && m_List_ChannelDatas[i][iPos] == 36 && m_List_ChannelDatas[i][iPos + 1] == 77 && endSign == -1)
                        {
                            endSign = iPos;
                            m_T2 = endSign - firstSign;
                        }
                        // A packet is taken only when the next marker pair starts right after it,
                        // at iPos + m_ByteNumberPerPacket + 5. The jump plus the loop's increment
                        // lands there, and the newest packet waits for its successor.
                        if (iPos + m_ByteNumberPerPacket + 6 < m_List_ChannelDatas[i].Count && m_List_ChannelDatas[i][iPos] == 36 && m_List_ChannelDatas[i][iPos + 1] == 77 && m_List_ChannelDatas[i][iPos + m_ByteNumberPerPacket + 5] == 36 && m_List_ChannelDatas[i][iPos + m_ByteNumberPerPacket + 6] == 77)
                        {
                            m_StartSignPoses.Add(iPos);
                            iPos = iPos + m_ByteNumberPerPacket + 4;
                        }
                    }
                    startPos = -1;
                    realChannelId = -1;
                    for (Int32 iData = 0; iData < m_StartSignPoses.Count; iData++)
                    {
                        startPos = m_StartSignPoses[iData];
                        // The channel comes from the low nibble of the third byte, minus one, and
                        // is folded for four-channel boxes before the range check.
                        realChannelId = (m_List_ChannelDatas[i][startPos + 2] & 0x0F) - 1;
                        if (m_ChannelCountPerBox == 4 && realChannelId > 3)
                        {
                            realChannelId = realChannelId - 4;
                        }
                        if (realChannelId >= 0 && realChannelId < m_ChannelCountPerBox)
                        {
                            AddDatasFor244D(realChannelId, i, startPos);
                        }
                    }
                    if (m_StartSignPoses.Count > 0)
                    {
                        startPos = 0;
                        // Drops bytes from 0 through the last parsed packet's end. With 30 data
                        // bytes and packets at 0, 35 and 70, and only the first two parsed, bytes
                        // 0–69 go, and the packet at 70 stays until its successor arrives.
                        Int32 lastPosInBuffer = m_StartSignPoses[m_StartSignPoses.Count - 1] + m_ByteNumberPerPacket + 4;
                        m_List_ChannelDatas[i].RemoveRange(startPos, lastPosInBuffer - startPos + 1);
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the serial port's event thread. Appends every byte read to m_List_AllBuffers,
        /// splits that buffer into complete CR LF framed messages, routes each message by its
        /// header, drops the consumed bytes, then parses the per-channel buffers. Any exception is
        /// swallowed. The complete messages of the failed pass are dropped as well, so a malformed
        /// message is not parsed again on every later event.
        /// </summary>
        public void m_SerialPort_DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {   
            try
            {
                if (m_SerialPort.BytesToRead > 0)
                {
                    // Reads only what is waiting. If nothing is waiting, the handler returns
                    // without parsing.
                    m_ReceivedDataCount = m_SerialPort.Read(m_tempBuffers, 0, m_SerialPort.BytesToRead);                    
                    for (Int32 i = 0; i < m_ReceivedDataCount; i++)
                    {
                        m_List_AllBuffers.Add(m_tempBuffers[i]);
                    }
                }
                else
                {
                    return;
                }
                m_StartSignPoses.Clear();
                m_EndSignPoses.Clear();
                // A message starts at a CR LF followed by a non-CR byte. It ends at a CR LF that
                // is either last in the buffer or followed by a CR, so back-to-back messages meet
                // as CR LF CR LF.
                Boolean isFindStart = true;
                for (Int32 pos = 0; pos < m_List_AllBuffers.Count; pos++)
                {
                    if (isFindStart && pos + 2 < m_List_AllBuffers.Count)
                    {
                        if (m_List_AllBuffers[pos] == 0x0D && m_List_AllBuffers[pos + 1] == 0x0A && m_List_AllBuffers[pos + 2] != 0x0D)
                        {
                            m_StartSignPoses.Add(pos);
                            isFindStart = false;
                        }
                    }
                    else if (!isFindStart && pos + 1 < m_List_AllBuffers.Count)
                    {
                        if (m_List_AllBuffers[pos] == 0x0D && m_List_AllBuffers[pos + 1] == 0x0A)
                        {
                            if (pos + 2 == m_List_AllBuffers.Count || m_List_AllBuffers[pos + 2] == 0x0D)
                            {
                                m_EndSignPoses.Add(pos + 1);
                                isFindStart = true;
                            }
                        }
                    }
                }
                // A start with no end yet is dropped from the list. Its bytes stay in the buffer
                // for the next event.
                if (!isFindStart)
                {
                    m_StartSignPoses.RemoveAt(m_StartSignPoses.Count - 1);
                }
                if (m_StartSignPoses.Count == 0)
                {
                    return;
                }
                Int32 startPos = -1;
                for (Int32 iMessage = 0; iMessage < m_StartSignPoses.Count; iMessage++)
                {
                    startPos = m_StartSignPoses[iMessage];
                    // Status reply: byte 14 selects Connecting, Connected or a disconnect, and the
                    // low hex digit of byte 12 is the receiver channel, so 0x35 gives "5".
                    if (m_List_AllBuffers[startPos + 2] == 0x2B && m_List_AllBuffers[startPos + 3] == 0x47 && m_List_AllBuffers[startPos + 11] == 0x3D)
                    {
                        if (m_List_AllBuffers[startPos + 13] == 0x2C)
                        {
                            if (m_List_AllBuffers[startPos + 14] == 0x32)
                            {
                                m_CurrentConnectedChannelNoByReceiver = m_List_AllBuffers[startPos + 12].ToString("X2").Substring(1, 1);
                                m_ReturnMessage = "Connecting";
                            }
                            else if (m_List_AllBuffers[startPos + 14] == 0x33)
                            {
                                m_CurrentConnectedChannelNoByReceiver = m_List_AllBuffers[startPos + 12].ToString("X2").Substring(1, 1);
                                m_ReturnMessage = "Connected";
                            }
                            else if (m_List_AllBuffers[startPos + 14] == 0x31)
                            {
                                // A disconnect that arrives while a dial is in progress is
                                // reported to the connect thread. Any slot on that channel is
                                // reset to not connected and not receiving.
                                if (m_ReturnMessage == "Connecting")
                                {
                                    m_CurrentConnectedChannelNoByReceiver = m_List_AllBuffers[startPos + 12].ToString("X2").Substring(1, 1);
                                    m_ReturnMessage = "DisConnected";
                                }
                                for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                                {
                                    if (m_systemSensorInfo.ChannelNos[i] == m_List_AllBuffers[startPos + 12].ToString("X2").Substring(1, 1))
                                    {
                                        m_systemSensorInfo.ChannelNos[i] = "-1";
                                        m_systemSensorInfo.ConnectStates[i] = 1;
                                        m_IsCurrentChannelDataReceivings[i] = false;
                                        m_ReturnMessage = "DisConnected";
                                    }
                                }
                            }
                        }
                    }
                    else if (m_List_AllBuffers[startPos + 2] == 0x2B && m_List_AllBuffers[startPos + 3] == 0x43 && m_List_AllBuffers[startPos + 9] == 0x3D)
                    {
                        // Channel-info line: the 12 MAC characters at offsets 16–27, with "0"
                        // appended, are matched against the sensor table. A matching slot gets the
                        // channel digit from offset 10 and state 3.
                        Byte[] getMacBytes = new Byte[12] { m_List_AllBuffers[startPos + 16], m_List_AllBuffers[startPos + 17], m_List_AllBuffers[startPos + 18], m_List_AllBuffers[startPos + 19], m_List_AllBuffers[startPos + 20], m_List_AllBuffers[startPos + 21], m_List_AllBuffers[startPos + 22], m_List_AllBuffers[startPos + 23], m_List_AllBuffers[startPos + 24], m_List_AllBuffers[startPos + 25], m_List_AllBuffers[startPos + 26], m_List_AllBuffers[startPos + 27] };
                        String channelNo = m_List_AllBuffers[startPos + 10].ToString("X2").Substring(1, 1);
                        String tempMac = Encoding.Default.GetString(getMacBytes) + "0";
                        for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                        {
                            if (m_systemSensorInfo.Addresses[i] == tempMac)
                            {
                                m_systemSensorInfo.ChannelNos[i] = channelNo;
                                m_systemSensorInfo.ConnectStates[i] = 3;
                            }
                        }
                    }
                    else if (m_List_AllBuffers[startPos + 2] == 0x2B && m_List_AllBuffers[startPos + 3] == 0x44 && m_List_AllBuffers[startPos + 4] == 0x41 && m_List_AllBuffers[startPos + 5] == 0x54)
                    {
                        // Data message: the channel digit is at offset 8, and the payload starts
                        // at offset 14. The length is three decimal digits taken from the low hex
                        // digits at offsets 10–12, so digits 0, 3 and 5 give 35.
                        Int32 channelNo = Convert.ToInt32(m_List_AllBuffers[startPos + 8].ToString("X2").Substring(1, 1));
                        Int32 length = Convert.ToInt32(m_List_AllBuffers[startPos + 10].ToString("X2").Substring(1, 1)) * 100 + Convert.ToInt32(m_List_AllBuffers[startPos + 11].ToString("X2").Substring(1, 1)) * 10 + Convert.ToInt32(m_List_AllBuffers[startPos + 12].ToString("X2").Substring(1, 1));
                        Int32 tempI = 0;
                        try
                        {
                            for (tempI = startPos + 14; tempI < (startPos + 14 + length); tempI++)
                            {
                                m_List_ChannelDatas[channelNo].Add(m_List_AllBuffers[tempI]);
                            }
                        }
                        catch
                        {
                            // If the stated length runs past the buffer, the bytes already copied
                            // stay and one zero byte is appended.
                            m_List_ChannelDatas[channelNo].Add(0);
                        }
                    }
                }
                // Consumed bytes are removed through the last complete message. This must happen
                // before the parsers below, which clear and reuse m_StartSignPoses.
                if (m_StartSignPoses.Count > 0)
                {
                    Int32 tempLastPos = m_EndSignPoses[m_EndSignPoses.Count - 1];
                    m_List_AllBuffers.RemoveRange(0, tempLastPos + 1);
                    m_EndSignPoses.Clear();
                }
                // Parsing runs on this event thread, right after framing, so a channel buffer is
                // updated and consumed within one event.
                if (m_DataFormat == "244D")
                {
                    GetDataFromChannelForEmgBuffersFor244D();
                }
                else
                {
                    GetDataFromChannelForEmgBuffersFor24();
                }

            }
            catch
            {
                if (m_EndSignPoses.Count > 0)
                {
                    m_List_AllBuffers.RemoveRange(0, m_EndSignPoses[m_EndSignPoses.Count - 1] + 1);
                    m_EndSignPoses.Clear();
                }
            }
        }    
        /// <summary>
        /// Starts streaming with one of two command variants, chosen by isEnableFlash.
        /// </summary>
        public void SendStartReceiveCommand(Int32 boxId, Boolean isEnableFlash)
        {
            if (isEnableFlash)
            {
                m_SerialPort.WriteLine("AT+SENDALL=1,f");
            }
            else
            {
                m_SerialPort.WriteLine("AT+SENDALL=1,X");
            }
        }
        /// <summary>
        /// Loads skip counts; the array must not be longer than the channel count. It then marks
        /// every timing record as handled, so the parsers stop looking for one, and starts the
        /// read.
        /// </summary>
        public void SendStartReadCommand(Int32[] needDelDataCountByInts)
        {
            for (Int32 i = 0; i < needDelDataCountByInts.Length; i++)
            {
                m_NeedDelDataCounts[i] = needDelDataCountByInts[i];
            }
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                m_IsTimeHasArriveds[i] = true;
            }
            m_SerialPort.WriteLine("AT+SENDALL=1,Y");
            m_IsReadingFlash = true;
        }
        /// <summary>
        /// Stops streaming, resets the offsets to the sentinel, and writes the skip counts as text
        /// under the startup folder in a file named after boxId, each value followed by a tab, such
        /// as 100 then −1.
        /// </summary>
        public void SendStopReceiveCommand(Int32 boxId)
        {
            m_SerialPort.WriteLine("AT+SENDALL=1,P");
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                m_TimeDifferenceForEverySensorChannels[i] = 999999999999;
            }
            String tempString = "";
            for (Int32 i = 0; i < m_NeedDelDataCounts.Length; i++)
            {
                tempString = tempString + m_NeedDelDataCounts[i].ToString("") + "\t";
            }
            File.WriteAllText(Application.StartupPath + @"\needDelDataCountForBox" + boxId.ToString() + ".ini", tempString, Encoding.GetEncoding("GB2312"));
            m_IsReadingFlash = false;
            Thread.Sleep(200);
        }
        /// <summary>
        /// Detaches the receive handler and reads the channel table directly. The reply must be
        /// exactly 246 characters. Each CHINFO line whose two characters eight from its end are not
        /// "00" gives a MAC after its last comma. Returns true only when the number of matched
        /// connected slots equals the number of connected slots; on true the handler stays detached
        /// until FinishedReceiving, and on false it is reattached here.
        /// </summary>
        public Boolean ReadyReceiving(Int32 boxId)
        {
            m_SerialPort.DataReceived -= new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);            
            // Waits 500 ms after detaching, then 200 ms after the request, before reading what has
            // arrived.
            Thread.Sleep(500);
            Int32 connectedCount = 0;
            for (Int32 iChannel = 0; iChannel < m_ChannelCountPerBox; iChannel++)
            {
                if (m_systemSensorInfo.ConnectStates[iChannel] == 3)
                {
                    m_systemSensorInfo.IsDataCapturings[iChannel] = true;
                    connectedCount++;
                }
                else
                {
                    m_systemSensorInfo.IsDataCapturings[iChannel] = false;
                }
            }
            m_SerialPort.WriteLine("AT+CHINFO");
            Thread.Sleep(200);
            String tempMac = "";
            Int32 checkCounter = 0;
            tempMac = m_SerialPort.ReadExisting();
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                // All skip counts become −1 first, so slots not matched here have their packets
                // ignored.
                m_NeedDelDataCounts[i] = -1;
            }
            checkCounter = 0;
            if (tempMac.Length == 246)
            {
                String[] allMacs = tempMac.Split(new String[1] { "\r\n" }, StringSplitOptions.None);
                for (Int32 j = 0; j < allMacs.Length; j++)
                {
                    if (allMacs[j].IndexOf("CHINFO=") >= 0 && allMacs[j].Substring(allMacs[j].Length - 8, 2) != "00")
                    {
                        String tempMacFromReceived = allMacs[j].Substring(allMacs[j].LastIndexOf(',') + 1, 12) + "0";
                        for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                        {
                            if (m_systemSensorInfo.Addresses[i].IndexOf(tempMacFromReceived) >= 0 && m_systemSensorInfo.ConnectStates[i] == 3)
                            {
                                // A skip count of 100 drops samples with ids below 100 until a
                                // timing record for a measured sensor sets a computed value.
                                m_NeedDelDataCounts[i] = 100;
                                checkCounter++;
                                break;
                            }
                        }
                    }
                }
                if (connectedCount != checkCounter)
                {
                    m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
                    return false;
                }
                return true;
            }
            m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
            return false;
        }
        /// <summary>
        /// Switches the parsers to sample packets and the quality thread to its checks, then
        /// reattaches the handler. Call it after ReadyReceiving(boxId) has returned true, which
        /// leaves the handler detached; each += adds another subscription.
        /// </summary>
        public void FinishedReceiving()
        {
            m_IsAllChannelsDataReceiving = true;
            m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
        }
        /// <summary>
        /// Resets per-channel capture state: buffers and sample lists are cleared, and ids go back
        /// to −1, so the next packet becomes the base. Skip counts go to −1, so no packet is taken
        /// until ReadyReceiving(boxId) or a timing record sets them, and timing records are
        /// expected again.
        /// </summary>
        public void ReadyReceiving()
        {
            for (Int32 iChannel = 0; iChannel < m_ChannelCountPerBox; iChannel++)
            {
                if (m_systemSensorInfo.ConnectStates[iChannel] == 3)
                {
                    m_systemSensorInfo.IsDataCapturings[iChannel] = true;
                }
                else
                {
                    m_systemSensorInfo.IsDataCapturings[iChannel] = false;
                }
            }          
            m_List_AllBuffers.Clear();   
            for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
            {
                m_List_ChannelDatas[i].Clear();
                m_List_SensorDatas[i].Clear();
                m_EmgIdForBigs[i].Clear();
                m_EmgIdForSmalls[i].Clear();
                m_LostDataCounts[i] = 0;
                m_CurrentEmgIds[i] = -1;
                m_StartIds[i] = -1;
                m_cycleNos[i] = 0;
                m_LastEmgIds[i] = -1;
                m_IsCurrentChannelDataReceivings[i] = false;
                m_DataCounterForPerChannels[i] = 0;
                m_TimeFirstForEveryEmgChannels[i] = -1;
                m_NeedDelDataCounts[i] = -1;
                m_DataIds[i] = 0;
                m_IsTimeHasArriveds[i] = false;
            }

        }
        /// <summary>
        /// Stops both threads, detaches and closes the port, then clears and drops the buffers and
        /// arrays; the instance cannot be used after this.
        /// </summary>
        public void Dispose()
        {
            if (m_ThreadForConnectingSensor != null)
            {
                m_IsConnectingSensor = false;
                m_ThreadForConnectingSensor.Abort();
                m_ThreadForConnectingSensor = null;
            }
            if (m_ThreadForCheckingConnectionQuality != null)
            {
                m_IsCheckingConnectionQuality = false;
                m_ThreadForCheckingConnectionQuality.Abort();
                m_ThreadForCheckingConnectionQuality = null;
            }
            m_SerialPort.DataReceived -= new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
            m_SerialPort.Close();
            m_SerialPort.Dispose();
            m_SerialPort = null;
            if (m_IsTimeHasArriveds != null)
            {
                m_IsTimeHasArriveds = null;
            }
            if (m_List_AllBuffers != null)
            {
                m_List_AllBuffers.Clear();
                m_List_AllBuffers = null;
            }
            if (m_List_ChannelDatas != null)
            {
                for (Int32 i = 0; i < m_ChannelCountPerBox; i++)
                {
                    m_List_ChannelDatas[i].Clear();
                }
                m_List_ChannelDatas = null;
            }
            if (m_List_SensorDatas != null)
            {
                for (Int32 i = 0; i < m_List_SensorDatas.Length; i++)
                {
                    m_List_SensorDatas[i].Clear();
                }
                m_List_SensorDatas = null;
            }
            if (m_EmgIdForBigs != null)
            {
                for (Int32 i = 0; i < m_EmgIdForBigs.Length; i++)
                {
                    m_EmgIdForBigs[i].Clear();
                }
                m_EmgIdForBigs = null;
            }
            if (m_EmgIdForSmalls != null)
            {
                for (Int32 i = 0; i < m_EmgIdForSmalls.Length; i++)
                {
                    m_EmgIdForSmalls[i].Clear();
                }
                m_EmgIdForSmalls = null;
            }
            if (m_StartIds != null)
            {
                m_StartIds = null;
            }
            if (m_cycleNos != null)
            {
                m_cycleNos = null;
            }
            if (m_LostDataCounts != null)
            {
                m_LostDataCounts = null;
            }
            if (m_CurrentEmgIds != null)
            {
                m_CurrentEmgIds = null;
            }
            if (m_LastEmgIds != null)
            {
                m_LastEmgIds = null;
            }           
            if (m_StartSignPoses != null)
            {
                m_StartSignPoses.Clear();
                m_StartSignPoses = null;
            }
            if (m_EndSignPoses != null)
            {
                m_EndSignPoses.Clear();
                m_EndSignPoses = null;
            }
            if (m_IsCurrentChannelDataReceivings != null)
            {
                m_IsCurrentChannelDataReceivings = null;
            }
            if (m_DataCounterForPerChannels != null)
            {
                m_DataCounterForPerChannels = null;
            }
            if (m_DataIds != null)
            {
                m_DataIds = null;
            }
            if (m_NeedDelDataCounts != null)
            {
                m_NeedDelDataCounts = null;
            }
            if (m_TimeDifferenceForEverySensorChannels != null)
            {
                m_TimeDifferenceForEverySensorChannels = null;
            }
            if (m_TimeFirstForEveryEmgChannels != null)
            {
                m_TimeFirstForEveryEmgChannels = null;
            }
            
        }
    }
}
