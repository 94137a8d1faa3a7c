/*
 * Checks that ReadSyncBox turns numbered packets written to a pseudo-terminal into a channel's
 * numbered samples. A socat pty pair stands in for the serial link: the box reads one end, and the
 * test writes packets to the other. The box's receiving flags are set directly rather than through
 * a start routine. The test then polls the box's first channel list until 500 samples arrive or
 * five seconds pass.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using yw_wirlesssdk;

public class ReadSyncBoxTests
{
    // A "$M" packet on channel 0 (ch byte 0x31): 50 groups A, B, F giving samples g and g + 100.
    private static byte[] Packet(int id)
    {
        // The packet is 155 bytes: a 5-byte header and 50 groups of 3 bytes. The third byte of
        // each group is left at 0.
        byte[] packet = new byte[155];
        packet[0] = 0x24;
        packet[1] = 0x4D;
        packet[2] = 0x31;
        // The packet id is little-endian across bytes 3 and 4. For example, id 12 gives bytes 12
        // and 0.
        packet[3] = (byte)(id & 0xFF);
        packet[4] = (byte)(id >> 8);
        for (int g = 0; g < 50; g++)
        {
            packet[5 + g * 3] = (byte)g;
            packet[6 + g * 3] = (byte)(g + 100);
        }
        return packet;
    }

    /// <summary>
    /// Streaming as GettingDatas.StartReceiving leaves the box (offset normalised to 0): packets 7, 8,
    /// 10, 11 and 12 become samples 1..500 with zeros for the lost packet 9; packet 12 waits for
    /// the header after it.
    /// </summary>
    [Fact]
    public void PacketsBecomeNumberedSamplesWithZerosForALostPacket()
    {
        string link = Path.Combine(Path.GetTempPath(), "yw-syncbox-" + Guid.NewGuid().ToString("N"));
        Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + link + "a pty,raw,echo=0,link=" + link + "b") { UseShellExecute = false });
        try
        {
            // Polls up to 50 times at 100 ms for socat to create both links, because the box
            // cannot open its end before then.
            for (int i = 0; i < 50 && !(File.Exists(link + "a") && File.Exists(link + "b")); i++)
                Thread.Sleep(100);
            ReadSyncBox box = new ReadSyncBox(link + "a", 8, 1000);
            try
            {
                box.StartReceivingCommand();
                // These three fields are set by hand after StartReceivingCommand. No sample offset
                // is dropped, so packet 7's first sample is numbered 1.
                box.m_IsCanReadCOMData = true;
                box.m_NeedDelDataCount = 0;
                box.m_IsDataReceiving = true;
                using (FileStream device = new FileStream(link + "b", FileMode.Open, FileAccess.Write))
                {
                    foreach (int id in new[] { 7, 8, 10, 11, 12 })
                        device.Write(Packet(id), 0, 155);
                    device.Flush();
                    // Expects 500 samples: 100 each from packets 7, 8, 10 and 11, plus 100 zeros
                    // for packet 9. Packet 12 stays held back.
                    for (int i = 0; i < 50 && box.m_List_EmgChannelDatas[0].Count < 500; i++)
                        Thread.Sleep(100);
                }
                var samples = box.m_List_EmgChannelDatas[0].ToList();
                Assert.Equal(Enumerable.Range(1, 500), samples.Select(s => s.DataId));
                // Every value is 2.46 × raw − 5025. Sample 1 is group 0's first byte (raw 0), and
                // sample 2 is its second byte (raw 100).
                Assert.Equal(2.46f * 0 - 5025f, samples[0].DataValue);
                Assert.Equal(2.46f * 100 - 5025f, samples[1].DataValue);
                // Index 199 is packet 8's last sample: group 49's second byte, 49 + 100 = 149.
                Assert.Equal(2.46f * 149 - 5025f, samples[199].DataValue);
                Assert.All(samples.Skip(200).Take(100), s => Assert.Equal(0f, s.DataValue));
                // Index 300 is the first sample after the zero-filled gap, so it is packet 10's
                // group 0 again.
                Assert.Equal(2.46f * 0 - 5025f, samples[300].DataValue);
            }
            finally
            {
                box.Dispose();
            }
        }
        finally
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }
}
