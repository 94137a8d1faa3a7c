using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Xunit;
using yw_wirlesssdk;

/// <summary>
/// The rules the jobs rest on, on the program's own objects in this process: GetEmgDatas over
/// buffers as ReadSensor fills them, ReadSensor's parsing of receiver replies, and the status
/// strip's battery bars. The objects are
/// made without their constructors (which open ports and read settings beside the program) and
/// given the state the constructors would.
/// </summary>
public class RulesTests
{
    private const int Block = 100;

    private static T Make<T>(params object[] fields)
    {
        object target = FormatterServices.GetUninitializedObject(typeof(T));
        for (int i = 0; i < fields.Length; i += 2)
            typeof(T).GetField((string)fields[i], BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(target, fields[i + 1]);
        return (T)target;
    }

    private static T Get<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
    }

    private static ReadSensor Reader()
    {
        return Make<ReadSensor>(
            "m_List_SensorDatas", Enumerable.Range(0, 8).Select(i => new List<ReadSensor.SensorData>()).ToArray(),
            "m_NeedDelDataCounts", new int[8],
            "m_IsCurrentChannelDataReceivings", new bool[8]);
    }

    // GettingDatas as built for one receiver at 1000 Hz with 0.1 s blocks and a 0.4 s filter window.
    private static GettingDatas Acquisition(ReadSensor reader)
    {
        return Make<GettingDatas>(
            "m_ReadSensors", new[] { reader }, "m_DataSampleRate", 1000, "m_ScreenRefreshTime", 0.1f,
            "m_ChannelCountPerBoxForSensor", 8, "m_ChannelCountPerBoxForSyncBox", 0, "m_CounterForFilter", 0,
            "m_RawDatas", Enumerable.Range(0, 8).Select(i => new double[400]).ToList(),
            "m_FilterDatas", Enumerable.Range(0, 8).Select(i => new double[400]).ToList());
    }

    private static void Add(ReadSensor reader, int channel, int fromId, int toId, Func<int, float> value = null)
    {
        for (int id = fromId; id <= toId; id++)
            reader.m_List_SensorDatas[channel].Add(new ReadSensor.SensorData { DataId = id, DataValue = value == null ? id : value(id) });
    }

    private static float[] Row(float[,] block, int channel)
    {
        return Enumerable.Range(0, block.GetLength(1)).Select(j => block[channel, j]).ToArray();
    }

    private static bool Next(GettingDatas acquisition, float[,] block, string[] types = null, double[] fc1 = null, double[] fc2 = null)
    {
        return acquisition.GetEmgDatas(block, fc1 ?? new double[8], fc2 ?? new double[8], Enumerable.Repeat(3, 8).ToArray(), types ?? Enumerable.Repeat("取消", 8).ToArray());
    }

    /// <summary>
    /// Block n of a receiving channel is the samples from id n*100 - NeedDel on, given once the
    /// whole block is buffered; a channel whose first id is already past that skips block n for
    /// every channel; channels not receiving give zeros.
    /// </summary>
    [Fact]
    public void GetEmgDatasDeliversAlignedBlocksAndSkipsOneThatIsLost()
    {
        ReadSensor reader = Reader();
        reader.m_IsCurrentChannelDataReceivings[0] = reader.m_IsCurrentChannelDataReceivings[1] = true;
        reader.m_NeedDelDataCounts[1] = 5;
        GettingDatas acquisition = Acquisition(reader);
        float[,] block = new float[8, Block];

        Add(reader, 0, 0, 149);
        Add(reader, 1, -5, 50);
        Assert.False(Next(acquisition, block), "channel 2 holds only half of its block");
        Assert.Equal(0, acquisition.m_NextId);

        Add(reader, 1, 51, 94);
        Assert.True(Next(acquisition, block));
        Assert.Equal(Enumerable.Range(0, 100).Select(i => (float)i), Row(block, 0));
        Assert.Equal(Enumerable.Range(-5, 100).Select(i => (float)i), Row(block, 1));
        Assert.Equal(new float[Block], Row(block, 2));
        Assert.Equal(50, reader.m_List_SensorDatas[0].Count);
        Assert.Empty(reader.m_List_SensorDatas[1]);

        Add(reader, 1, 100, 294);
        Assert.False(Next(acquisition, block), "channel 2 lost ids 95-99, so block 1 is skipped");
        Assert.Equal(2, acquisition.m_NextId);

        Add(reader, 0, 150, 299);
        Assert.True(Next(acquisition, block));
        Assert.Equal(Enumerable.Range(200, 100).Select(i => (float)i), Row(block, 0));
        Assert.Equal(Enumerable.Range(195, 100).Select(i => (float)i), Row(block, 1));
        Assert.Equal(3, acquisition.m_NextId);
    }

    /// <summary>
    /// Each channel is filtered over its window as its type says: low-pass at Fc2, high-pass at
    /// Fc1, band-pass high then low; a cutoff of 0 becomes 0.2 Hz and Fc2 at or above Nyquist
    /// becomes 499.8 Hz.
    /// </summary>
    [Fact]
    public void GetEmgDatasFiltersEachChannelByItsTypeWithTheCutoffSubstitutions()
    {
        ReadSensor reader = Reader();
        Func<int, float> signal = id => (float)(100 * Math.Sin(2 * Math.PI * 5 * id / 1000.0) + 50 * Math.Sin(2 * Math.PI * 300 * id / 1000.0) + 20);
        for (int c = 0; c < 5; c++)
        {
            reader.m_IsCurrentChannelDataReceivings[c] = true;
            Add(reader, c, 0, 99, signal);
        }
        float[,] block = new float[8, Block];
        string[] types = { "低通", "高通", "带通", "带通", "取消", "取消", "取消", "取消" };
        double[] fc1 = { 100, 0, 0, 30, 0, 0, 0, 0 };
        double[] fc2 = { 50, 0, 500, 200, 0, 0, 0, 0 };
        Assert.True(Next(Acquisition(reader), block, types, fc1, fc2));

        // The window holds this first block, then zeros.
        double[] window = Enumerable.Range(0, 400).Select(i => i < Block ? (double)signal(i) : 0).ToArray();
        Func<double[], float[]> first = filtered => filtered.Take(Block).Select(v => (float)v).ToArray();
        Assert.Equal(first(Other.EmgMath.FilterButterLowPass(window, 50, 3, 1000)), Row(block, 0));
        Assert.Equal(first(Other.EmgMath.FilterButterHighPass(window, 0.2f, 3, 1000)), Row(block, 1));
        Assert.Equal(first(Other.EmgMath.FilterButterLowPass(Other.EmgMath.FilterButterHighPass(window, 0.2f, 3, 1000), 1000 / 2 - 0.2f, 3, 1000)), Row(block, 2));
        Assert.Equal(first(Other.EmgMath.FilterButterLowPass(Other.EmgMath.FilterButterHighPass(window, 30, 3, 1000), 200, 3, 1000)), Row(block, 3));
        Assert.Equal(first(window), Row(block, 4));
        Assert.NotEqual(Row(block, 4), Row(block, 2));
    }

    /// <summary>
    /// Receiver replies over a pty: a CHINFO line naming a slot's sensor marks it connected on that
    /// channel (others are ignored); link states 2 and 3 tell the connect loop "Connecting" and
    /// "Connected" with the channel; state 1 resets every slot on that channel. Two messages in one
    /// read are both taken, and a message without its end waits for the rest.
    /// </summary>
    [Fact]
    public void ChinfoAndLinkStateRepliesSetTheSlotsStates()
    {
        string link = Path.Combine(Path.GetTempPath(), "yw-reader-" + Guid.NewGuid().ToString("N"));
        Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + link + "a pty,raw,echo=0,link=" + link + "b") { UseShellExecute = false });
        try
        {
            for (int i = 0; i < 50 && !(File.Exists(link + "a") && File.Exists(link + "b")); i++)
                Thread.Sleep(100);
            FieldInfo portField = typeof(ReadSensor).GetField("m_SerialPort");
            object port = Activator.CreateInstance(portField.FieldType);
            portField.FieldType.GetProperty("PortName").SetValue(port, link + "a");
            portField.FieldType.GetMethod("Open").Invoke(port, null);
            ReadSensor.systemSensorInfo info = new ReadSensor.systemSensorInfo
            {
                Addresses = new[] { "A1B2C3D400010", "A1B2C3D400020", "A1B2C3D400030" }.Concat(Enumerable.Repeat("EC0D30C87B5E0", 5)).ToArray(),
                ChannelNos = Enumerable.Repeat("-1", 8).ToArray(),
                ConnectStates = Enumerable.Repeat(1, 8).ToArray(),
                Batteries = new float[8],
                IsDataCapturings = new bool[8],
                IsUseds = new bool[8],
            };
            ReadSensor reader = Make<ReadSensor>("m_SerialPort", port, "m_systemSensorInfo", info, "m_ChannelCountPerBox", 8,
                "m_tempBuffers", new byte[800000], "m_List_AllBuffers", new List<byte>(), "m_StartSignPoses", new List<int>(), "m_EndSignPoses", new List<int>(),
                "m_List_ChannelDatas", Enumerable.Range(0, 8).Select(i => new List<byte>()).ToArray(),
                "m_IsCurrentChannelDataReceivings", new bool[8], "m_DataFormat", "244D", "m_ReturnMessage", "", "m_CurrentConnectedChannelNoByReceiver", "-1");
            using (FileStream receiver = new FileStream(link + "b", FileMode.Open, FileAccess.Write))
            {
                Action<string> reply = text =>
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(text);
                    receiver.Write(bytes, 0, bytes.Length);
                    receiver.Flush();
                    Stopwatch watch = Stopwatch.StartNew();
                    while ((int)portField.FieldType.GetProperty("BytesToRead").GetValue(port) < bytes.Length && watch.ElapsedMilliseconds < 2000)
                        Thread.Sleep(10);
                    reader.m_SerialPort_DataReceived(null, null);
                };

                reply("\r\n+CHINFO=2,1,1,A1B2C3D40003\r\n\r\n+CHINFO=4,1,1,F1F2F3F4F5F6\r\n");
                Assert.Equal(new[] { 1, 1, 3, 1, 1, 1, 1, 1 }, reader.m_systemSensorInfo.ConnectStates);
                Assert.Equal("2", reader.m_systemSensorInfo.ChannelNos[2]);

                reply("\r\n+GCONNSTA=5,2\r\n");
                Assert.Equal("Connecting", Get<string>(reader, "m_ReturnMessage"));
                reply("\r\n+GCONNSTA=5,3");
                Assert.Equal("Connecting", Get<string>(reader, "m_ReturnMessage"));
                reply("\r\n");
                Assert.Equal("Connected", Get<string>(reader, "m_ReturnMessage"));
                Assert.Equal("5", Get<string>(reader, "m_CurrentConnectedChannelNoByReceiver"));

                reader.m_IsCurrentChannelDataReceivings[2] = true;
                reply("\r\n+GCONNSTA=2,1\r\n");
                Assert.Equal(1, reader.m_systemSensorInfo.ConnectStates[2]);
                Assert.Equal("-1", reader.m_systemSensorInfo.ChannelNos[2]);
                Assert.False(reader.m_IsCurrentChannelDataReceivings[2]);
                Assert.Equal("DisConnected", Get<string>(reader, "m_ReturnMessage"));
            }
            portField.FieldType.GetMethod("Close").Invoke(port, null);
        }
        finally
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }

    /// <summary>A full battery (1) is drawn as a full bar, and the caller's value stays 1.</summary>
    [Fact]
    public void StatusStripKeepsAFullBatteryFull()
    {
        using (EmgServer.Wireless.UCSensorState strip = new EmgServer.Wireless.UCSensorState { Width = 400, Height = 40 })
        {
            // The icons as the program loads them beside itself (blank, as they ship).
            foreach (string icons in new[] { "m_ImageForWifis", "m_ImageForSelects" })
                typeof(EmgServer.Wireless.UCSensorState).GetField(icons, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(strip, Enumerable.Range(0, 4).Select(i => new System.Drawing.Bitmap(1, 1)).ToArray<System.Drawing.Image>());
            float[] batteries = { 1f, 0.5f };
            strip.Drawing(2, new[] { 3, 3 }, new[] { 0, 0 }, batteries);
            Assert.Equal(new[] { 1f, 0.5f }, batteries);
        }
    }

    /// <summary>The first-time frame after X for a slot whose timing reply failed (offset still
    /// 999999999999) is taken off the buffer, leaves that slot's NeedDel at -1, and the next
    /// buffer's frame is still read.</summary>
    [Fact]
    public void FirstTimeFrameOfASlotWithoutTimingIsConsumed()
    {
        List<byte>[] buffers = Enumerable.Range(0, 8).Select(i => new List<byte>()).ToList().ToArray();
        buffers[0].AddRange(new byte[] { 0x40, 0x54, 0x31, 0, 1, 0, 5 });
        buffers[1].AddRange(new byte[] { 0x40, 0x54, 0x32, 0, 1, 0, 5 });
        ReadSensor reader = Make<ReadSensor>("m_List_ChannelDatas", buffers, "m_ChannelCountPerBox", 8, "m_DataSampleRate", 1000,
            "m_IsTimeHasArriveds", new bool[8], "m_TimeFirstForEveryEmgChannels", new long[8], "m_NeedDelDataCounts", Enumerable.Repeat(-1, 8).ToArray(),
            "m_TimeDifferenceForEverySensorChannels", new long[] { 999999999999, 7, 0, 0, 0, 0, 0, 0 }, "m_MaxTimeDifferenceForEverySensorChannel", 7L,
            "m_IsAllChannelsDataReceiving", false);
        typeof(ReadSensor).GetMethod("GetDataFromChannelForEmgBuffersFor244D", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reader, null);
        Assert.Empty(buffers[0]);
        Assert.Equal(new[] { -1, 1005 }, reader.m_NeedDelDataCounts.Take(2));
    }
}
