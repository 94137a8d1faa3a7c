using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The program's jobs as a user runs them: the program in a child process against receiver
/// stand-ins on ptys, driven through its window (ChildProgram) and, for the UDP and TCP links, by
/// a host of the test on the program's fixed ports (UDP 2101/2100, TCP 7000/5000).
/// </summary>
public class JobTests
{
    /// <summary>The listed sensors connect, the strip shows them with battery, P toggles the
    /// lost/buffer text, and double-clicking a cell drops that sensor and takes it back.</summary>
    [Fact]
    public void SensorsConnectAndTheStatusStripTogglesInfoAndChannels()
    {
        using (Rig rig = new Rig(1, "UDP"))
        {
            rig.WaitForSensors();
            Assert.Equal("connected: 3,3,3,3,1,1,1,1", rig.Ask("state", "connected: "));
            // Battery frames follow the connect pass; 2100-2500 mV show as 0-1.
            Func<float[]> batteries = () => rig.Ask("state", "batteries: ").Substring(11).Split(',').Select(float.Parse).ToArray();
            rig.WaitUntil(() => batteries().Take(4).All(b => b > 0 && b < 1), 10000, "batteries of sensors 1-4");
            Assert.Equal("info: True", rig.Ask("key P", "info: "));
            Assert.Equal("info: False", rig.Ask("key P", "info: "));

            Assert.Equal("selected: False", rig.Ask("dbl 2", "selected: "));
            rig.WaitUntil(() => !rig.Receivers[0].IsLinked(1), 10000, "sensor 2 dropped");
            rig.WaitUntil(() => rig.Ask("state", "connected: ") == "connected: 3,1,3,3,1,1,1,1", 5000, "cell 2 shown as disconnected");
            Assert.Equal("selected: True", rig.Ask("dbl 2", "selected: "));
            rig.WaitUntil(() => rig.Receivers[0].IsLinked(1), 10000, "sensor 2 linked again");
            rig.Ask("close", "closed");
        }
    }

    /// <summary>The UDP host's "S" starts rows of one value per channel, a band-pass
    /// 100-100 is refused, 30-200 changes channel 1's values, "T" stops the rows, and closing saves
    /// the channel, filter and protocol settings.</summary>
    [Fact]
    public void UdpHostStreamsFilteredRowsUntilStoppedAndClosingSavesTheSettings()
    {
        using (Rig rig = new Rig(1, "UDP"))
        using (UdpClient host = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2100)))
        {
            rig.WaitForSensors();
            IPEndPoint program = new IPEndPoint(IPAddress.Loopback, 2101);
            host.Client.ReceiveTimeout = 20000;
            host.Send(Encoding.ASCII.GetBytes("S"), 1, program);
            IPEndPoint from = null;
            // One period a datagram; a channel's first packets may come a block late.
            Func<Func<float[][], bool>, float[][]> receive = wanted =>
            {
                float[][] period = null;
                for (int i = 0; i < 20 && (period == null || !wanted(period)); i++)
                    period = Rig.Rows(Encoding.ASCII.GetString(host.Receive(ref from)));
                return period;
            };
            float[][] rows = receive(r => Rig.IsRamp(r, 0) && Rig.IsRamp(r, 3));
            Assert.Equal(100, rows.Length);
            Assert.All(rows, row => Assert.Equal(8, row.Length));
            Assert.True(Rig.IsRamp(rows, 0) && Rig.IsRamp(rows, 3), "channels 1-4 carry the sensors' samples");
            Assert.All(rows, row => Assert.Equal(new float[4], row.Skip(4)));

            Assert.Equal("notice: 滤波频率错误！", rig.Ask("filter 1 带通 3 100 100", "notice: "));
            rig.Ask("filter 1 带通 3 30 200", "filtered: ");
            Thread.Sleep(500);
            while (host.Available > 0)
                host.Receive(ref from);
            rows = receive(r => Rig.IsRamp(r, 1));
            Assert.False(Rig.IsRamp(rows, 0), "channel 1 is filtered");
            Assert.True(Rig.IsRamp(rows, 1), "channel 2 is not");

            Assert.True(rig.Receivers[0].IsStreaming);
            host.Send(Encoding.ASCII.GetBytes("T"), 1, program);
            Thread.Sleep(1000);
            while (host.Available > 0)
                host.Receive(ref from);
            Thread.Sleep(1000);
            Assert.Equal(0, host.Available);
            rig.WaitUntil(() => !rig.Receivers[0].IsStreaming, 5000, "receiver told to stop");

            rig.Ask("close", "closed");
            Assert.Equal("带通", Rig.Ini("System.ini", "channelFilter0", "filterType"));
            Assert.Equal("30", Rig.Ini("System.ini", "channelFilter0", "filterFc1"));
            Assert.Equal("200", Rig.Ini("System.ini", "channelFilter0", "filterFc2"));
            Assert.Equal("1", Rig.Ini("System.ini", "FilterChannelNo", "value"));
            Assert.Equal("UDP", Rig.Ini("System.ini", "NetworkProtocol", "Value"));
            Assert.Equal("True", Rig.Ini("System.ini", "Emg1", "Enable"));
            Assert.Equal("False", Rig.Ini("System.ini", "Emg5", "Enable"));
        }
    }

    /// <summary>Connected to the host's ports 7000 and 5000, "S" is answered "S succeed" (also
    /// right after the program starts), "X" makes rows flow, "Y" pauses them and "T" stops. The
    /// refresh time is 0.5 s, so a block is longer than the 0.4 s filter window.</summary>
    [Fact]
    public void TcpHostCommandsStartSendPauseAndStop()
    {
        TcpListener commands = new TcpListener(IPAddress.Loopback, 7000);
        TcpListener datas = new TcpListener(IPAddress.Loopback, 5000);
        commands.Start();
        datas.Start();
        try
        {
            // The host sends "S" as soon as the program connects, while the program is starting.
            TcpClient command = null;
            Func<string, string> ask = text =>
            {
                NetworkStream stream = command.GetStream();
                stream.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
                stream.ReadTimeout = 20000;
                byte[] reply = new byte[100];
                return Encoding.UTF8.GetString(reply, 0, stream.Read(reply, 0, 100));
            };
            Task<string> early = Task.Run(() => { command = commands.AcceptTcpClient(); return ask("S"); });
            using (Rig rig = new Rig(1, "TCP", "0.5"))
            {
                rig.WaitUntil(() => datas.Pending(), 10000, "program connected to 5000");
                using (command)
                using (TcpClient data = datas.AcceptTcpClient())
                {
                    Func<int, string> receive = ms =>
                    {
                        StringBuilder text = new StringBuilder();
                        byte[] buffer = new byte[65536];
                        for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                            while (data.Available > 0)
                                text.Append(Encoding.UTF8.GetString(buffer, 0, data.GetStream().Read(buffer, 0, buffer.Length)));
                        return text.ToString();
                    };

                    Assert.True(early.Wait(30000), "no reply to the first S");
                    Assert.Equal("S succeed", early.Result);
                    Assert.Equal("T succeed", ask("T"));
                    rig.WaitForSensors();

                    Assert.Equal("S succeed", ask("S"));
                    Assert.Equal("", receive(1000));
                    Assert.Equal("X succeed", ask("X"));
                    float[][] rows = Rig.Rows(receive(1500));
                    Assert.InRange(rows.Length, 500, 2000);
                    Assert.All(rows, row => Assert.Equal(8, row.Length));
                    Assert.True(Rig.IsRamp(rows, 0), "rows carry the sensors' samples");
                    Assert.Equal("Y succeed", ask("Y"));
                    receive(300);
                    Assert.Equal("", receive(1000));
                    Assert.True(rig.Receivers[0].IsStreaming);
                    Assert.Equal("T succeed", ask("T"));
                    rig.WaitUntil(() => !rig.Receivers[0].IsStreaming, 5000, "receiver told to stop");
                    rig.Ask("close", "closed");
                }
            }
        }
        finally
        {
            commands.Stop();
            datas.Stop();
        }
    }

    /// <summary>The config dialog with two receivers: a port that does not open leaves every choice
    /// usable; a "T" from the UDP host while the dialog is open is taken; scanning the front group
    /// writes SensorIdForBox0.ini from the receiver's scan list, and the system's close waits for
    /// the scan; closing the dialog recreates acquisition for both receivers; choosing the other
    /// protocol saves it and closes the program.</summary>
    [Fact]
    public void ConfigDialogScansRecreatesAcquisitionAndSwitchingProtocolCloses()
    {
        using (Rig rig = new Rig(2, "UDP"))
        using (UdpClient host = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            rig.WaitForSensors();
            rig.Ask("click btConfig", "clicking: ");
            foreach (string box in new[] { "0", "1" })
            {
                rig.Ask("type FormConfig cBCom" + box + " /nonexistent/COM9", "typed: ");
                rig.Ask("click FormConfig btScan" + box, "clicking: ");
                Assert.Equal("notice: 端口打开失败！", rig.WaitFor("notice: ", 5000));
                Assert.Equal("enabled: True,True,True,True,True,True", rig.Ask("enabled FormConfig btScan0 btScan1 cBCom0 cBCom1 rbFront rbBack", "enabled: "));
            }
            rig.Ask("click FormConfig btFindReceive", "clicking: ");
            host.Send(Encoding.ASCII.GetBytes("T"), 1, new IPEndPoint(IPAddress.Loopback, 2101));
            rig.Ask("click FormConfig btScan0", "clicking: ");
            rig.WaitUntil(() => rig.Log(0).Contains("AT+SCAN=1"), 5000, "scan command");
            Assert.Equal("closing: 2", rig.Ask("close FormConfig", "closing: "));
            rig.Ask("click FormConfig btScan0", "clicking: ");
            string[] expected = Rig.BoxAddresses0.Concat(Enumerable.Repeat("EC0D30001610", 4)).ToArray();
            rig.WaitUntil(() => File.ReadAllLines(Rig.IniPath("SensorIdForBox0.ini")).SequenceEqual(expected), 15000, "SensorIdForBox0.ini from the scan");

            rig.Ask("click FormConfig btClose", "clicking: ");
            rig.WaitUntil(() => rig.Ask("state", "connected: ") == "connected: 3,3,3,3,1,1,1,1,3,3,3,3,1,1,1,1", 15000, "both receivers' sensors after the dialog");
            Assert.Contains("COM2", File.ReadAllText(Rig.IniPath("comForWifiBox.ini")));

            rig.Ask("click btConfig", "clicking: ");
            rig.Ask("click FormConfig rBTcp", "clicking: ");
            rig.Ask("click FormConfig btClose", "clicking: ");
            Assert.Equal("notice: 更改了网络协议，退出软件重启！", rig.WaitFor("notice: ", 10000));
            rig.WaitFor("closed", 10000);
            Assert.Equal("TCP", Rig.Ini("System.ini", "NetworkProtocol", "Value"));
        }
    }

    /// <summary>Double-clicking the tray icon hides the window, and again shows it.</summary>
    [Fact]
    public void TrayIconDoubleClickHidesAndShowsTheWindow()
    {
        using (Rig rig = new Rig(0, "UDP"))
        {
            Assert.Equal("visible: False", rig.Ask("tray", "visible: "));
            Assert.Equal("visible: True", rig.Ask("tray", "visible: "));
            rig.Ask("close", "closed");
        }
    }
}
