// Stands in for the EMG receiver device: one serial receiver box with up to 8 wireless EMG sensors,
// as yw-wirlesssdk (ReadSensor, GettingDatas, FormConfig) talks to it. It plays the receiver on one
// end of a pty pair: answers the AT commands, links sensors, reports battery and sensor clocks and
// streams "$M" sample packets in real time, one known waveform per sensor.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace EmgReceiver
{
    /// <summary>The signal each sensor samples.</summary>
    public enum Waveform
    {
        /// <summary>raw = 2048 + 800 sin(2π f n / 1000), f = 10 Hz × (slot + 1).</summary>
        Sine,
        /// <summary>raw = (n + 1) mod 4096, the same on every slot (raw = DataId mod 4096).</summary>
        Ramp
    }

    /// <summary>
    /// One receiver. Slot k holds the k-th configured sensor address; a linked sensor uses
    /// receiver channel k ('0'-'7') and channel byte 0x31 + k in its frames, so the address list
    /// must follow the order of the program's SensorIdForBox&lt;i&gt;.ini.
    /// </summary>
    public sealed class Receiver : IDisposable
    {
        public const int SampleRate = 1000;
        public const int MaxPacketId = 65000;
        public const int SlotCount = 8;

        /// <summary>The addresses of the shipped SensorIdForBox0.ini, slots 0-3.</summary>
        public static readonly string[] DefaultAddresses = { "A1B2C3D40001", "A1B2C3D40002", "A1B2C3D40003", "A1B2C3D40004" };

        private readonly string m_DevicePath;
        private readonly string[] m_Addresses = new string[SlotCount];
        private readonly int m_Interval;
        private readonly bool[] m_Linked = new bool[SlotCount];
        private readonly object m_StateLock = new object();
        private readonly object m_WriteLock = new object();
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private FileStream m_Input;
        private FileStream m_Output;
        private Thread m_ReadThread;
        private volatile bool m_Running;
        private volatile int m_StreamGeneration;
        private long m_PacketCount;
        private bool m_IsDropping;

        public Receiver(string devicePath) : this(devicePath, DefaultAddresses, 100)
        {
        }

        /// <param name="devicePath">This receiver's end of the pty pair.</param>
        /// <param name="addresses">12-character sensor addresses for slots 0.. (at most 8); a null
        /// or empty entry leaves that slot without a sensor.</param>
        /// <param name="dataSendInterval">Samples per packet, as System.ini's
        /// [SensorDataSendInterval]; even, so a packet carries interval × 1.5 bytes.</param>
        public Receiver(string devicePath, string[] addresses, int dataSendInterval)
        {
            if (addresses.Length > SlotCount)
            {
                throw new ArgumentException("at most 8 sensor addresses", "addresses");
            }
            if (dataSendInterval < 2 || dataSendInterval % 2 != 0 || dataSendInterval * 3 / 2 + 5 > 999)
            {
                throw new ArgumentException("the interval must be even, 2 to 662", "dataSendInterval");
            }
            for (int i = 0; i < addresses.Length; i++)
            {
                if (!String.IsNullOrEmpty(addresses[i]))
                {
                    if (addresses[i].Length != 12)
                    {
                        throw new ArgumentException("a sensor address has 12 characters: " + addresses[i], "addresses");
                    }
                    m_Addresses[i] = addresses[i].ToUpperInvariant();
                }
            }
            m_DevicePath = devicePath;
            m_Interval = dataSendInterval;
            BackAddresses = new string[0];
            Wave = Waveform.Sine;
        }

        /// <summary>Sensors of the back group (scan numbers 9-16), listed by AT+SCAN=1 only.</summary>
        public string[] BackAddresses { get; set; }

        /// <summary>Packet id of the first packet after each start (ids count up, 65000 → 0).</summary>
        public int FirstPacketId { get; set; }

        public Waveform Wave { get; set; }

        /// <summary>Where commands and replies are logged; null for none.</summary>
        public TextWriter Log { get; set; }

        public bool IsRunning
        {
            get { return m_Running; }
        }

        public bool IsStreaming
        {
            get { return m_StreamGeneration % 2 == 1; }
        }

        /// <summary>Packets sent since Start, all slots together.</summary>
        public long PacketCount
        {
            get { return Interlocked.Read(ref m_PacketCount); }
        }

        public bool IsLinked(int slot)
        {
            lock (m_StateLock)
            {
                return m_Linked[slot];
            }
        }

        /// <summary>
        /// The sample a sensor takes at sample n after the start command (n = DataId − 1), before the
        /// receiver moves it by at most 3 counts to keep frame markers out of a packet.
        /// </summary>
        public static int RawSample(Waveform wave, int slot, long n)
        {
            if (wave == Waveform.Ramp)
            {
                return (int)((n + 1) % 4096);
            }
            return 2048 + (int)Math.Round(800 * Math.Sin(2 * Math.PI * 10 * (slot + 1) * (n % SampleRate) / SampleRate));
        }

        /// <summary>The value the program makes of a raw sample (ReadSensor's 2.46 raw − 5025).</summary>
        public static float ToValue(int raw)
        {
            return 2.46f * raw - 5025f;
        }

        public void Start()
        {
            if (m_Running)
            {
                return;
            }
            m_Input = new FileStream(m_DevicePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            m_Output = new FileStream(m_DevicePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            m_Running = true;
            m_ReadThread = new Thread(FunctionReading);
            m_ReadThread.IsBackground = true;
            m_ReadThread.Name = "EmgReceiver " + m_DevicePath;
            m_ReadThread.Start();
            WriteLog("listening on " + m_DevicePath + ", sensors " + String.Join(",", Array.ConvertAll(m_Addresses, a => a ?? "-")));
        }

        public void Stop()
        {
            if (m_ReadThread == null)
            {
                return;
            }
            m_Running = false;
            StopStreaming();
            if (Thread.CurrentThread != m_ReadThread)
            {
                m_ReadThread.Join(1000);
            }
            m_ReadThread = null;
            lock (m_WriteLock)
            {
                m_Output.Dispose();
            }
            m_Input.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);

        private const short POLLIN = 1;
        private const short POLLOUT = 4;
        private const short POLLERR = 8;
        private const short POLLHUP = 16;

        /// <summary>Drains the pty as bytes come (waking every 100 ms to see Stop) and runs each CR LF ended command.</summary>
        private void FunctionReading()
        {
            PollFd[] fds = new PollFd[1];
            fds[0].Fd = m_Input.SafeFileHandle.DangerousGetHandle().ToInt32();
            fds[0].Events = POLLIN;
            byte[] buffer = new byte[4096];
            List<byte> line = new List<byte>();
            try
            {
                while (m_Running)
                {
                    fds[0].Revents = 0;
                    if (poll(fds, (UIntPtr)1, 100) <= 0)
                    {
                        continue;
                    }
                    int count = (fds[0].Revents & (POLLHUP | POLLERR)) == 0 ? m_Input.Read(buffer, 0, buffer.Length) : 0;
                    if (count <= 0)
                    {
                        WriteLog("the pty has hung up");
                        break;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        if (buffer[i] == 0x0A)
                        {
                            if (line.Count > 0 && line[line.Count - 1] == 0x0D)
                            {
                                line.RemoveAt(line.Count - 1);
                            }
                            RunCommand(Encoding.ASCII.GetString(line.ToArray()));
                            line.Clear();
                        }
                        else
                        {
                            line.Add(buffer[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Running)
                {
                    WriteLog("reading stopped: " + ex.Message);
                }
            }
            m_Running = false;
            StopStreaming();
        }

        private void RunCommand(string command)
        {
            if (command.Length == 0)
            {
                return;
            }
            if (command.StartsWith("AT+SENDALL=8,"))
            {
                // Binary settings (interval, rate); the program never sends them and needs no reply.
                WriteLog("< AT+SENDALL=8,... (binary, ignored)");
                return;
            }
            WriteLog("< " + command);
            if (command == "AT+CHINFO")
            {
                SendChannelInfo();
            }
            else if (command.StartsWith("AT+LECCONN="))
            {
                Connect(command.Substring("AT+LECCONN=".Length));
            }
            else if (command.StartsWith("AT+LEDISC="))
            {
                Disconnect(command.Substring("AT+LEDISC=".Length));
            }
            else if (command == "AT+SENDALL=1,P" || command == "AT+SENDALL=1,z")
            {
                StopStreaming();
            }
            else if (command == "AT+SENDALL=1,b")
            {
                SendBatteries();
            }
            else if (command.StartsWith("AT+SENDALL=2,t"))
            {
                int frames;
                if (Int32.TryParse(command.Substring("AT+SENDALL=2,t".Length), out frames) && frames > 0)
                {
                    RunInBackground(() => SendClocks(frames));
                }
            }
            else if (command == "AT+SENDALL=1,X" || command == "AT+SENDALL=1,f")
            {
                StartStreaming();
            }
            else if (command == "AT+REBOOT")
            {
                StopStreaming();
                lock (m_StateLock)
                {
                    Array.Clear(m_Linked, 0, SlotCount);
                }
                Send("OK");
            }
            else if (command == "AT+SCAN=1")
            {
                RunInBackground(SendScanList);
            }
        }

        /// <summary>8 lines "+CHINFO=c,x,y,address" (zeros for a free channel), then OK, in one write.</summary>
        private void SendChannelInfo()
        {
            StringBuilder reply = new StringBuilder();
            lock (m_StateLock)
            {
                for (int c = 0; c < SlotCount; c++)
                {
                    reply.Append("\r\n+CHINFO=").Append(c).Append(m_Linked[c] ? ",1,0," : ",0,0,");
                    reply.Append(m_Linked[c] ? m_Addresses[c] : "000000000000").Append("\r\n");
                }
            }
            reply.Append("\r\nOK\r\n");
            Write(Encoding.ASCII.GetBytes(reply.ToString()), null);
        }

        /// <summary>Links the sensor with that address on its slot's channel; no reply for an unknown one.</summary>
        private void Connect(string address)
        {
            if (address.Length < 12)
            {
                return;
            }
            address = address.Substring(0, 12).ToUpperInvariant();
            int slot = Array.IndexOf(m_Addresses, address);
            if (slot < 0)
            {
                WriteLog("  no sensor " + address + " here");
                return;
            }
            lock (m_StateLock)
            {
                m_Linked[slot] = true;
            }
            Send("+GCONNSTA=" + slot + ",3");
        }

        private void Disconnect(string channel)
        {
            int c;
            if (!Int32.TryParse(channel, out c) || c < 0 || c >= SlotCount)
            {
                return;
            }
            lock (m_StateLock)
            {
                m_Linked[c] = false;
            }
            Send("+GCONNSTA=" + c + ",1");
        }

        /// <summary>"+DATA=c,008,BAT:dddd" per linked sensor; the charge drops slowly from near 2500.</summary>
        private void SendBatteries()
        {
            int minutes = (int)(m_Clock.ElapsedMilliseconds / 60000);
            foreach (int slot in LinkedSlots())
            {
                int battery = Math.Max(2100, 2480 - 40 * slot - minutes);
                Send(Wrap(slot, Encoding.ASCII.GetBytes("BAT:" + battery.ToString("0000"))));
            }
        }

        /// <summary>
        /// Each sensor's clock in ms (sensor k powered on 1000 × (k + 1) ms before the receiver),
        /// wrapping at 3000 s so its 4 bytes never form a frame marker.
        /// </summary>
        private long SensorTime(int slot)
        {
            return (m_Clock.ElapsedMilliseconds + 1000 * (slot + 1)) % 3000000;
        }

        /// <summary>"@T", channel byte, seconds (2 bytes) and ms (2 bytes) of the sensor clock.</summary>
        private byte[] ClockFrame(int slot)
        {
            long time = SensorTime(slot);
            long seconds = time / 1000;
            long ms = time % 1000;
            return new byte[] { 0x40, 0x54, (byte)(0x31 + slot), (byte)(seconds >> 8), (byte)seconds, (byte)(ms >> 8), (byte)ms };
        }

        /// <summary>Answers t&lt;frames&gt;: that many clock frames per linked sensor, a few ms apart.</summary>
        private void SendClocks(int frames)
        {
            List<int> slots = LinkedSlots();
            for (int i = 0; i < frames; i++)
            {
                Thread.Sleep(2);
                foreach (int slot in slots)
                {
                    Send(Wrap(slot, ClockFrame(slot)));
                }
            }
            WriteLog("> " + frames + " clock frames for each of " + slots.Count + " sensors");
        }

        /// <summary>One line per sensor not linked: "EMGnn,0,address", front nn = slot + 1, back 9-16.</summary>
        private void SendScanList()
        {
            List<string> lines = new List<string>();
            lock (m_StateLock)
            {
                for (int slot = 0; slot < SlotCount; slot++)
                {
                    if (m_Addresses[slot] != null && !m_Linked[slot])
                    {
                        lines.Add("EMG" + (slot + 1).ToString("00") + ",0," + m_Addresses[slot]);
                    }
                }
            }
            for (int i = 0; i < BackAddresses.Length && i < SlotCount; i++)
            {
                if (!String.IsNullOrEmpty(BackAddresses[i]))
                {
                    lines.Add("EMG" + (9 + i).ToString("00") + ",0," + BackAddresses[i].ToUpperInvariant());
                }
            }
            foreach (string line in lines)
            {
                Thread.Sleep(50);
                Send(line);
            }
        }

        private void StartStreaming()
        {
            List<int> slots = LinkedSlots();
            int generation;
            lock (m_StateLock)
            {
                m_StreamGeneration += m_StreamGeneration % 2 == 1 ? 2 : 1;
                generation = m_StreamGeneration;
            }
            RunInBackground(() => FunctionStreaming(slots, generation));
        }

        private void StopStreaming()
        {
            lock (m_StateLock)
            {
                if (m_StreamGeneration % 2 == 1)
                {
                    m_StreamGeneration++;
                }
            }
        }

        /// <summary>
        /// Sends each sensor's first-sample clock frame, then one packet per sensor every interval
        /// ms (interval samples at 1000 Hz), until P, z, a new start or Stop.
        /// </summary>
        private void FunctionStreaming(List<int> slots, int generation)
        {
            foreach (int slot in slots)
            {
                Write(Wrap(slot, ClockFrame(slot)), generation);
            }
            Stopwatch stopwatch = Stopwatch.StartNew();
            long packetIndex = 0;
            int packetId = FirstPacketId % (MaxPacketId + 1);
            while (m_StreamGeneration == generation)
            {
                long wait = (packetIndex + 1) * m_Interval - stopwatch.ElapsedMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep((int)Math.Min(wait, 50));
                    continue;
                }
                foreach (int slot in slots)
                {
                    if (IsLinked(slot) && Write(Wrap(slot, BuildPacket(Wave, slot, packetId, packetIndex * m_Interval, m_Interval)), generation))
                    {
                        Interlocked.Increment(ref m_PacketCount);
                    }
                }
                packetIndex++;
                packetId = packetId == MaxPacketId ? 0 : packetId + 1;
                if (packetIndex % (10000 / m_Interval) == 0)
                {
                    WriteLog("> " + packetIndex + " packets for each of " + slots.Count + " sensors");
                }
            }
        }

        /// <summary>
        /// "$M", channel byte, id (low, high), then interval/2 groups A, B, F of two 12-bit samples:
        /// s1 = (F &amp; 0x0F) &lt;&lt; 8 | A, s2 = (F &gt;&gt; 4) &lt;&lt; 8 | B. A sample pair that would form
        /// CR LF, "$M", "@T" or "BAT" with the bytes before it is moved by a count or two.
        /// </summary>
        public static byte[] BuildPacket(Waveform wave, int slot, int packetId, long firstSample, int interval)
        {
            byte[] packet = new byte[interval * 3 / 2 + 5];
            packet[0] = 0x24;
            packet[1] = 0x4D;
            packet[2] = (byte)(0x31 + slot);
            packet[3] = (byte)packetId;
            packet[4] = (byte)(packetId >> 8);
            int[] nudges = { 0, 1, -1, 2, -2, 3, -3 };
            for (int g = 0; g < interval / 2; g++)
            {
                int s1 = RawSample(wave, slot, firstSample + 2 * g);
                int s2 = RawSample(wave, slot, firstSample + 2 * g + 1);
                int pos = 5 + 3 * g;
                bool placed = false;
                for (int i = 0; i < nudges.Length * nudges.Length && !placed; i++)
                {
                    int t1 = Math.Min(4095, Math.Max(0, s1 + nudges[i % nudges.Length]));
                    int t2 = Math.Min(4095, Math.Max(0, s2 + nudges[i / nudges.Length]));
                    packet[pos] = (byte)t1;
                    packet[pos + 1] = (byte)t2;
                    packet[pos + 2] = (byte)(((t2 >> 8) << 4) | (t1 >> 8));
                    placed = !HasMarker(packet, pos, pos + 3);
                }
            }
            return packet;
        }

        /// <summary>Whether a CR LF, "$M", "@T" or "BAT" ends at an index from first to end − 1.</summary>
        private static bool HasMarker(byte[] bytes, int first, int end)
        {
            for (int i = Math.Max(1, first); i < end; i++)
            {
                byte a = bytes[i - 1];
                byte b = bytes[i];
                if ((a == 0x0D && b == 0x0A) || (a == 0x24 && b == 0x4D) || (a == 0x40 && b == 0x54)
                    || (i >= 2 && bytes[i - 2] == 0x42 && a == 0x41 && b == 0x54))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>"\r\n+DATA=c,LLL," + payload + "\r\n": the receiver's wrapper for sensor bytes.</summary>
        private static byte[] Wrap(int slot, byte[] payload)
        {
            byte[] head = Encoding.ASCII.GetBytes("\r\n+DATA=" + slot + "," + payload.Length.ToString("000") + ",");
            byte[] message = new byte[head.Length + payload.Length + 2];
            Buffer.BlockCopy(head, 0, message, 0, head.Length);
            Buffer.BlockCopy(payload, 0, message, head.Length, payload.Length);
            message[message.Length - 2] = 0x0D;
            message[message.Length - 1] = 0x0A;
            return message;
        }

        private List<int> LinkedSlots()
        {
            List<int> slots = new List<int>();
            lock (m_StateLock)
            {
                for (int slot = 0; slot < SlotCount; slot++)
                {
                    if (m_Linked[slot])
                    {
                        slots.Add(slot);
                    }
                }
            }
            return slots;
        }

        private void Send(string body)
        {
            WriteLog("> " + body);
            Write(Encoding.ASCII.GetBytes("\r\n" + body + "\r\n"), null);
        }

        private void Send(byte[] message)
        {
            Write(message, null);
        }

        /// <summary>Writes one whole message; a stream's packet only while that stream still runs.</summary>
        private bool Write(byte[] message, int? generation)
        {
            lock (m_WriteLock)
            {
                if (!m_Running || (generation.HasValue && generation.Value != m_StreamGeneration))
                {
                    return false;
                }
                // Like the device, which sends whether or not anyone reads, a message the pty cannot
                // take within 50 ms (nobody has the other end open) is lost rather than waited for.
                PollFd[] fds = new PollFd[1];
                fds[0].Fd = m_Output.SafeFileHandle.DangerousGetHandle().ToInt32();
                fds[0].Events = POLLOUT;
                bool canWrite = poll(fds, (UIntPtr)1, 50) > 0 && (fds[0].Revents & POLLOUT) != 0;
                if (canWrite == m_IsDropping)
                {
                    m_IsDropping = !canWrite;
                    WriteLog(canWrite ? "the pty takes data again" : "the pty is full, messages are lost");
                }
                if (!canWrite)
                {
                    return false;
                }
                try
                {
                    m_Output.Write(message, 0, message.Length);
                    m_Output.Flush();
                    return true;
                }
                catch (IOException ex)
                {
                    WriteLog("write failed: " + ex.Message);
                    return false;
                }
            }
        }

        private void RunInBackground(ThreadStart function)
        {
            Thread thread = new Thread(function);
            thread.IsBackground = true;
            thread.Start();
        }

        private void WriteLog(string text)
        {
            TextWriter log = Log;
            if (log != null)
            {
                lock (log)
                {
                    log.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss.fff") + " " + m_DevicePath + " " + text);
                    log.Flush();
                }
            }
        }
    }
}
