// Stand-in for the force sensor device: a Modbus RTU slave on a serial port (here one end of a
// socat pty pair). It answers function 3 (holding registers) and 4 (input registers) for
// addresses 0-99 with values that change over time, sends exception replies for other functions
// (1), addresses (2) or counts (3), and stays silent for requests to other slave ids or with a
// bad CRC, as a device on a shared line does.
//   usage: ModbusSlave <port> [slaveId=1] [baudRate=115200]
using NModbus;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ModbusSlave
{
    public static class Program
    {
        private const int RegisterCount = 100;
        private static readonly DateTime started = DateTime.Now;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ModbusSlave <port> [slaveId=1] [baudRate=115200]");
                return 2;
            }
            byte slaveId = args.Length > 1 ? byte.Parse(args[1]) : (byte)1;
            int baudRate = args.Length > 2 ? int.Parse(args[2]) : 115200;
            using var port = new SerialPort(args[0], baudRate, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine($"Modbus RTU slave {slaveId} on {args[0]}: functions 3 and 4, registers 0-{RegisterCount - 1}.");
            Serve(port, slaveId);
            return 0;
        }

        private static void Serve(SerialPort port, byte slaveId)
        {
            var pending = new List<byte>();
            byte[] chunk = new byte[256];
            while (true)
            {
                // No read timeout: a timed-out read on Unix can swallow bytes that arrive with it.
                int read = port.BaseStream.Read(chunk, 0, chunk.Length);
                if (read <= 0)
                {
                    return;
                }
                for (int i = 0; i < read; i++)
                {
                    pending.Add(chunk[i]);
                }
                // Requests for functions 3 and 4 are 8 bytes; slide byte by byte until a CRC fits.
                while (pending.Count >= 8)
                {
                    byte[] request = pending.GetRange(0, 8).ToArray();
                    if (!Crc16.Check(request, 8))
                    {
                        pending.RemoveAt(0);
                        continue;
                    }
                    pending.RemoveRange(0, 8);
                    if (request[0] != slaveId)
                    {
                        continue;
                    }
                    byte[] reply = Answer(request);
                    port.BaseStream.Write(reply, 0, reply.Length);
                }
            }
        }

        private static byte[] Answer(byte[] request)
        {
            byte function = request[1];
            int start = (request[2] << 8) | request[3];
            int count = (request[4] << 8) | request[5];
            if (function != 3 && function != 4)
            {
                return Crc16.Append(new byte[] { request[0], (byte)(function | 0x80), 1 });
            }
            if (count < 1 || count > 125)
            {
                return Crc16.Append(new byte[] { request[0], (byte)(function | 0x80), 3 });
            }
            if (start + count > RegisterCount)
            {
                return Crc16.Append(new byte[] { request[0], (byte)(function | 0x80), 2 });
            }
            byte[] body = new byte[3 + 2 * count];
            body[0] = request[0];
            body[1] = function;
            body[2] = (byte)(2 * count);
            double seconds = (DateTime.Now - started).TotalSeconds;
            for (int i = 0; i < count; i++)
            {
                ushort value = Register(function, start + i, seconds);
                body[3 + 2 * i] = (byte)(value >> 8);
                body[4 + 2 * i] = (byte)value;
            }
            return Crc16.Append(body);
        }

        /// <summary>
        /// Input registers follow a 4 s sine wave around 20000, shifted per address; holding
        /// registers count tenths of a second since start, plus 100 per address.
        /// </summary>
        private static ushort Register(byte function, int address, double seconds)
        {
            if (function == 4)
            {
                return (ushort)(20000 + 10000 * Math.Sin(2 * Math.PI * seconds / 4 + address * Math.PI / 8));
            }
            return (ushort)((int)(seconds * 10) + 100 * address);
        }
    }
}
