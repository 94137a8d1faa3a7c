/*
 * Adapts a SerialPort to NModbus's IStreamResource so an RTU master can drive it. Timeouts and
 * buffer discards pass straight to the port, while reads and writes go through its BaseStream.
 * Once constructed, the adapter owns the port and disposes it along with itself.
 */
using NModbus.IO;
using System;
using System.IO.Ports;

namespace ZenreVex.Core.Model
{
    public class SerialPortAdapter : IStreamResource, IDisposable
    {
        private readonly SerialPort _serialPort;

        public SerialPortAdapter(SerialPort serialPort)
        {
            _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
        }

        public int ReadTimeout
        {
            get => _serialPort.ReadTimeout;
            set => _serialPort.ReadTimeout = value;
        }

        public int WriteTimeout
        {
            get => _serialPort.WriteTimeout;
            set => _serialPort.WriteTimeout = value;
        }

        /// <summary>
        /// Reports the port's own infinite-timeout value, so NModbus can compare configured
        /// timeouts against it.
        /// </summary>
        int IStreamResource.InfiniteTimeout => SerialPort.InfiniteTimeout;

        public void DiscardInBuffer() => _serialPort.DiscardInBuffer();

        public void DiscardOutBuffer() => _serialPort.DiscardOutBuffer();

        public int Read(byte[] buffer, int offset, int count) => _serialPort.BaseStream.Read(buffer, offset, count);

        public void Write(byte[] buffer, int offset, int count) => _serialPort.BaseStream.Write(buffer, offset, count);

        public void Dispose() => _serialPort?.Dispose();
    }
}
