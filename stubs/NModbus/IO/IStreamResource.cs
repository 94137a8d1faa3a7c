// Stand-in for NModbus (package not served here): the stream a Modbus master reads and writes,
// as ZenreVex.Core.Model.SerialPortAdapter implements it over a SerialPort.
using System;

namespace NModbus.IO
{
    public interface IStreamResource : IDisposable
    {
        int InfiniteTimeout { get; }

        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        void DiscardInBuffer();

        void DiscardOutBuffer();

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);
    }
}
