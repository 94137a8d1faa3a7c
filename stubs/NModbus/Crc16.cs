// Stand-in for NModbus (package not served here): the Modbus RTU CRC-16 (polynomial 0xA001
// reflected, start 0xFFFF), sent low byte first. Also compiled into stubs/ModbusSlave.
using System;

namespace NModbus
{
    internal static class Crc16
    {
        public static ushort Compute(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>Appends the CRC (low byte first) to a frame body.</summary>
        public static byte[] Append(byte[] body)
        {
            byte[] frame = new byte[body.Length + 2];
            Array.Copy(body, frame, body.Length);
            ushort crc = Compute(body, 0, body.Length);
            frame[body.Length] = (byte)(crc & 0xFF);
            frame[body.Length + 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>True when the last two bytes of frame[0..count) are the CRC of the rest.</summary>
        public static bool Check(byte[] frame, int count)
        {
            if (count < 3)
            {
                return false;
            }
            ushort crc = Compute(frame, 0, count - 2);
            return frame[count - 2] == (byte)(crc & 0xFF) && frame[count - 1] == (byte)(crc >> 8);
        }
    }
}
