// Stands in for System.IO.Ports.SerialPort under Mono, built into part 003 only where the build is
// not on Windows. Mono's throws on ReceivedBytesThreshold, never raises DataReceived and cannot open
// a pty. This one opens PortName as a device path (e.g. a socat pty link), puts it in raw mode,
// reads on a background thread into a buffer and raises DataReceived on that thread when bytes
// arrive; Read/ReadByte wait up to ReadTimeout and Write up to WriteTimeout, then throw
// TimeoutException. Baud rate, framing and buffer sizes are kept but not applied (ptys have none).
// GetPortNames gives the ports that the WMI stand-in's devices name in brackets.
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace System.IO.Ports
{
    /// <summary>
    /// Open sets the libc file descriptor to raw mode and starts ReadLoop, which polls it with a 50
    /// ms timeout, appends bytes to a growable buffer under m_Lock and pulses waiting readers;
    /// Read, ReadByte and ReadExisting take bytes from the front of that buffer and shift the rest
    /// down. Close clears the open flag first so ReadLoop ends, joins it for up to a second, closes
    /// the descriptor, then pulses the lock so a blocked reader wakes and gets
    /// InvalidOperationException. An infinite timeout here becomes a deadline of int.MaxValue / 2
    /// ms, about 12.4 days, where .NET waits without end.
    /// </summary>
    public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

    /// <summary>
    /// These event arguments carry no EventType, unlike .NET's, which tell Chars from Eof.
    /// </summary>
    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public class SerialPort : IDisposable
    {
        public const int InfiniteTimeout = -1;

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int ReceivedBytesThreshold { get; set; }
        public string NewLine { get; set; }
        public int ReadBufferSize { get; set; }
        public int WriteBufferSize { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public event SerialDataReceivedEventHandler DataReceived;

        private readonly object m_Lock = new object();
        private byte[] m_Buffer = new byte[4096];
        private int m_Count;
        private int m_Fd = -1;
        private volatile bool m_IsOpen;
        private Thread m_Reader;

        /// <summary>
        /// ReadBufferSize and WriteBufferSize stay 0 in this stub, unlike .NET, which starts them
        /// at 4096 and 2048.
        /// </summary>
        public SerialPort()
        {
            PortName = "COM1";
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            ReceivedBytesThreshold = 1;
            NewLine = "\n";
            ReadTimeout = InfiniteTimeout;
            WriteTimeout = InfiniteTimeout;
        }

        public bool IsOpen { get { return m_IsOpen; } }

        public int BytesToRead
        {
            get { lock (m_Lock) return m_Count; }
        }

        public static string[] GetPortNames()
        {
            List<string> ports = new List<string>();
            foreach (ManagementObject device in new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity").Get())
            {
                string name = device.Properties["Name"].Value.ToString();
                int start = name.LastIndexOf('(');
                if (start >= 0 && name.EndsWith(")"))
                    ports.Add(name.Substring(start + 1, name.Length - start - 2));
            }
            return ports.ToArray();
        }

        public void Open()
        {
            if (m_IsOpen)
                throw new InvalidOperationException("The port is already open.");
            int fd = open(PortName, O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (fd < 0)
                throw new IOException("The port '" + PortName + "' does not exist or cannot be opened (errno " + Marshal.GetLastWin32Error() + ").");
            byte[] termios = new byte[256];
            if (tcgetattr(fd, termios) == 0)
            {
                cfmakeraw(termios);
                tcsetattr(fd, 0, termios);
            }
            m_Fd = fd;
            m_Count = 0;
            m_IsOpen = true;
            m_Reader = new Thread(ReadLoop) { IsBackground = true, Name = "SerialPort " + PortName };
            m_Reader.Start();
        }

        public void Close()
        {
            if (!m_IsOpen)
                return;
            m_IsOpen = false;
            if (m_Reader != null && m_Reader != Thread.CurrentThread)
                m_Reader.Join(1000);
            close(m_Fd);
            m_Fd = -1;
            lock (m_Lock) Monitor.PulseAll(m_Lock);
        }

        public void Dispose()
        {
            Close();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (m_Lock)
            {
                WaitForData();
                int n = Math.Min(count, m_Count);
                Buffer.BlockCopy(m_Buffer, 0, buffer, offset, n);
                Take(n);
                return n;
            }
        }

        public int ReadByte()
        {
            lock (m_Lock)
            {
                WaitForData();
                int b = m_Buffer[0];
                Take(1);
                return b;
            }
        }

        public string ReadExisting()
        {
            lock (m_Lock)
            {
                CheckOpen();
                string text = Encoding.ASCII.GetString(m_Buffer, 0, m_Count);
                Take(m_Count);
                return text;
            }
        }

        public void WriteLine(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text + NewLine);
            Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            CheckOpen();
            byte[] rest = new byte[count];
            Buffer.BlockCopy(buffer, offset, rest, 0, count);
            int done = 0;
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(WriteTimeout < 0 ? int.MaxValue / 2 : WriteTimeout);
            while (done < count)
            {
                int left = (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds);
                PollFd[] fds = { new PollFd { fd = m_Fd, events = POLLOUT } };
                if (poll(fds, 1, left) <= 0)
                    throw new TimeoutException("The write timed out.");
                byte[] chunk = new byte[count - done];
                Buffer.BlockCopy(rest, done, chunk, 0, chunk.Length);
                long n = (long)write(m_Fd, chunk, (IntPtr)chunk.Length);
                if (n > 0)
                    done += (int)n;
                else if (Marshal.GetLastWin32Error() != EAGAIN)
                    throw new IOException("Writing to '" + PortName + "' failed.");
            }
        }

        private void CheckOpen()
        {
            if (!m_IsOpen)
                throw new InvalidOperationException("The port is closed.");
        }

        // Called with m_Lock held: waits up to ReadTimeout for at least one byte.
        private void WaitForData()
        {
            CheckOpen();
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(ReadTimeout < 0 ? int.MaxValue / 2 : ReadTimeout);
            while (m_Count == 0)
            {
                int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0)
                    throw new TimeoutException("The operation has timed out.");
                Monitor.Wait(m_Lock, left);
                CheckOpen();
            }
        }

        private void Take(int n)
        {
            Buffer.BlockCopy(m_Buffer, n, m_Buffer, 0, m_Count - n);
            m_Count -= n;
        }

        private void ReadLoop()
        {
            byte[] chunk = new byte[4096];
            while (m_IsOpen)
            {
                PollFd[] fds = { new PollFd { fd = m_Fd, events = POLLIN } };
                if (poll(fds, 1, 50) <= 0)
                    continue;
                long n = (fds[0].revents & POLLIN) != 0 ? (long)read(m_Fd, chunk, (IntPtr)chunk.Length) : 0;
                if (n <= 0)
                {
                    // The other end is gone (pty hangup) or nothing was there: wait for it to come back.
                    Thread.Sleep(50);
                    continue;
                }
                int count;
                lock (m_Lock)
                {
                    if (m_Count + n > m_Buffer.Length)
                        Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, m_Count + (int)n));
                    Buffer.BlockCopy(chunk, 0, m_Buffer, m_Count, (int)n);
                    m_Count += (int)n;
                    count = m_Count;
                    Monitor.PulseAll(m_Lock);
                }
                SerialDataReceivedEventHandler handler = DataReceived;
                if (handler != null && m_IsOpen && count >= ReceivedBytesThreshold)
                {
                    try
                    {
                        handler(this, new SerialDataReceivedEventArgs());
                    }
                    catch (Exception ex)
                    {
                        // As on Windows, an exception in the handler does not stop the port's reading.
                        Console.Error.WriteLine(ex);
                    }
                }
            }
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, EAGAIN = 11;
        private const short POLLIN = 1, POLLOUT = 4;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
    }
}
