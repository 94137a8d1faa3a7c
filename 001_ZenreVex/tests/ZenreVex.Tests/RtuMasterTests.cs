/*
 * The Modbus RTU rules ForceSensor's error path rests on: the request frame and its CRC, and the
 * reply checks that turn a bad or missing reply into an exception.
 */
using NModbus;
using NModbus.IO;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ZenreVex.Tests
{
    public class RtuMasterTests
    {
        [Fact]
        public void Request_CarriesTheModbusCrc_AndAGoodReplyIsDecoded()
        {
            // The usual worked example: reading 10 holding registers of slave 1 from 0 is
            // 01 03 00 00 00 0A with the CRC C5 CD. Registers come big-endian.
            byte[] reply = new byte[23];
            reply[0] = 0x01;
            reply[1] = 0x03;
            reply[2] = 20;
            reply[3] = 0x12;
            reply[4] = 0x34;
            reply[21] = 0xFF;
            reply[22] = 0xFE;
            var stream = new ScriptedStream(Reply(reply));
            ushort[] registers = new ModbusFactory().CreateRtuMaster(stream).ReadHoldingRegisters(1, 0, 10);

            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, stream.Written.ToArray());
            Assert.Equal(new ushort[] { 0x1234, 0, 0, 0, 0, 0, 0, 0, 0, 0xFFFE }, registers);
        }

        [Fact]
        public void BadOrMissingReplies_Throw()
        {
            IModbusSerialMaster Master(byte[] reply) => new ModbusFactory().CreateRtuMaster(new ScriptedStream(reply));

            var slaveError = Assert.Throws<SlaveException>(() => Master(Reply(0x01, 0x84, 0x02)).ReadInputRegisters(1, 98, 4));
            Assert.Equal(2, slaveError.SlaveExceptionCode);

            byte[] badCrc = Reply(0x01, 0x04, 0x02, 0x00, 0x07);
            badCrc[^1] ^= 0xFF;
            Assert.Throws<IOException>(() => Master(badCrc).ReadInputRegisters(1, 0, 1));
            Assert.Throws<IOException>(() => Master(Reply(0x02, 0x04, 0x02, 0x00, 0x07)).ReadInputRegisters(1, 0, 1));
            Assert.Throws<IOException>(() => Master(Reply(0x01, 0x03, 0x02, 0x00, 0x07)).ReadInputRegisters(1, 0, 1));
            Assert.Throws<IOException>(() => Master(Reply(0x01, 0x04, 0x04, 0x00, 0x07, 0x00, 0x08)).ReadInputRegisters(1, 0, 1));
            Assert.Throws<TimeoutException>(() => Master(Reply(0x01, 0x04, 0x02)).ReadInputRegisters(1, 0, 1));
        }

        /// <summary>A frame with its CRC appended (low byte first).</summary>
        private static byte[] Reply(params byte[] body) => Crc16.Append(body);

        /// <summary>
        /// Answers reads from a fixed reply and, like a serial port, throws TimeoutException once
        /// it has nothing more to give.
        /// </summary>
        private sealed class ScriptedStream : IStreamResource
        {
            private readonly Queue<byte> _reply;

            public ScriptedStream(byte[] reply)
            {
                _reply = new Queue<byte>(reply);
            }

            public List<byte> Written { get; } = new List<byte>();

            public int InfiniteTimeout => -1;

            public int ReadTimeout { get; set; }

            public int WriteTimeout { get; set; }

            public void DiscardInBuffer()
            {
            }

            public void DiscardOutBuffer()
            {
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                if (_reply.Count == 0)
                {
                    throw new TimeoutException("The operation has timed out.");
                }
                int read = 0;
                while (read < count && _reply.Count > 0)
                {
                    buffer[offset + read++] = _reply.Dequeue();
                }
                return read;
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                Written.AddRange(new ArraySegment<byte>(buffer, offset, count));
            }

            public void Dispose()
            {
            }
        }
    }
}
