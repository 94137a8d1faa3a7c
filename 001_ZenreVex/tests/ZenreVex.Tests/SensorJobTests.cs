/*
 * The two sensor jobs as a caller runs them: ForceSensor over a socat pty against the Modbus
 * slave stand-in (streaming, the reopen after the slave goes silent, a restart after Stop, the
 * retry while the port is missing), and EMGSensor against a UDP peer that answers "S" with tab-separated rows.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZenreVex.Core.Model;
using ZenreVex.Sensors;
using ZenreVex.Sensors.Model;

namespace ZenreVex.Tests
{
    public class SensorJobTests
    {
        [Fact]
        public void ForceSensor_StreamsRegisters_AndRecoversWhenTheSlaveComesBack()
        {
            using var line = new PtyPair();
            Process slave = line.StartSlave();
            var events = new ConcurrentQueue<(DateTime At, double[] Data)>();
            var sensor = new ForceSensor();
            sensor.DataEventHandler += (s, e) => events.Enqueue((DateTime.Now, e.Data));
            try
            {
                Assert.True(sensor.Start(ForceConfig(line.MasterPath)));
                Assert.True(WaitFor(() => events.Count >= 6, 5000));
                // Function 3: holding registers alone (tenths of a second since start, plus 100 per
                // address), one event a cycle; never the input registers (the slave's sine around 20000).
                var first = events.ToArray();
                Assert.All(first, e => Assert.Equal(new[] { 100.0, 100, 100 }, e.Data.Skip(1).Zip(e.Data, (b, a) => b - a)));

                slave.Kill();
                slave.WaitForExit();
                Thread.Sleep(1500);
                DateTime silentSince = DateTime.Now;
                Thread.Sleep(1000);
                Assert.DoesNotContain(events, e => e.At > silentSince);

                line.StartSlave();
                Assert.True(WaitFor(() => events.Any(e => e.At > silentSince), 5000));

                // Started again after a Stop, the same sensor streams again.
                sensor.Stop();
                DateTime restartedAt = DateTime.Now;
                Assert.True(sensor.Start(ForceConfig(line.MasterPath)));
                Assert.True(WaitFor(() => events.Any(e => e.At > restartedAt), 5000));
            }
            finally
            {
                sensor.Stop();
            }
        }

        [Fact]
        public void ForceSensor_KeepsRetryingAMissingPort_ThenStreams()
        {
            string path = Path.Combine(Path.GetTempPath(), "zv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            var events = new ConcurrentQueue<double[]>();
            var sensor = new ForceSensor();
            sensor.DataEventHandler += (s, e) => events.Enqueue(e.Data);
            try
            {
                Assert.True(sensor.Start(ForceConfig(Path.Combine(path, "ttyB"))));
                Thread.Sleep(1200);
                Assert.Empty(events);

                using var line = new PtyPair(path);
                line.StartSlave();
                Assert.True(WaitFor(() => events.Count >= 2, 5000));
                sensor.Stop();
            }
            finally
            {
                sensor.Stop();
                Directory.Delete(path, true);
            }
        }

        [Fact]
        public void EMGSensor_SendsStartAndStop_AndRaisesOneEventPerRow_AndAnEarlyStopSendsNothing()
        {
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            peer.Client.ReceiveTimeout = 10000;
            int sensorPort = FreeUdpPort();
            var config = new EmgSensorConfig
            {
                Enable = true,
                LocalIpEndPoint = new IpConfig { IpAddr = "127.0.0.1", Port = sensorPort },
                ServerIpEndPoint = new IpConfig { IpAddr = "127.0.0.1", Port = ((IPEndPoint)peer.Client.LocalEndPoint).Port },
                CommandTimeOut = 2000000
            };
            var events = new ConcurrentQueue<double[]>();
            var sensor = new EMGSensor();
            sensor.DataEventHandler += (s, e) => events.Enqueue(e.Data);
            try
            {
                // A sensor stopped during its first 5 s wait must never send its "S": the first
                // datagram the peer gets is the running sensor's.
                var stoppedEarly = new EMGSensor();
                config.LocalIpEndPoint.Port = FreeUdpPort();
                stoppedEarly.Start(JsonConvert.SerializeObject(config));
                stoppedEarly.Stop();
                config.LocalIpEndPoint.Port = sensorPort;

                // ProgramMonitor finds no SDK at C:\EMGSDK here: it logs that and the sensor goes on.
                Assert.True(sensor.Start(JsonConvert.SerializeObject(config)));
                IPEndPoint from = null;
                Assert.Equal("S", Encoding.UTF8.GetString(peer.Receive(ref from)));
                Assert.Equal(sensorPort, from.Port);

                // As yw-wirlesssdk formats a block: "0.000" per value in the current culture, each
                // followed by a tab, rows ending "\r\n"; a row that is not numbers is skipped.
                string V(double v) => v.ToString("0.000", CultureInfo.CurrentCulture) + "\t";
                string block = V(1.25) + V(-0.5) + V(0) + V(2) + "\r\n"
                             + "x\ty\t\r\n"
                             + V(-3.125) + V(4) + V(0.001) + V(-0) + "\r\n";
                byte[] bytes = Encoding.UTF8.GetBytes(block);
                peer.Send(bytes, bytes.Length, from);

                Assert.True(WaitFor(() => events.Count >= 2, 3000));
                Thread.Sleep(100);
                Assert.Equal(new[] { new[] { 1.25, -0.5, 0, 2 }, new[] { -3.125, 4, 0.001, 0 } }, events.ToArray());

                sensor.SentStopCommand();
                Assert.Equal("T", Encoding.UTF8.GetString(peer.Receive(ref from)));
            }
            finally
            {
                sensor.Stop();
            }
        }

        [Fact]
        public void EMGSensor_StopFreesThePort_ForTheNextSensor_AndEndsALoopWhosePortIsHeld()
        {
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            peer.Client.ReceiveTimeout = 10000;
            var config = new EmgSensorConfig
            {
                Enable = true,
                LocalIpEndPoint = new IpConfig { IpAddr = "127.0.0.1", Port = FreeUdpPort() },
                ServerIpEndPoint = new IpConfig { IpAddr = "127.0.0.1", Port = ((IPEndPoint)peer.Client.LocalEndPoint).Port },
                CommandTimeOut = 2000000
            };
            string json = JsonConvert.SerializeObject(config);

            // Another program holds the port: the loop fails on every pass, and Stop must still end it
            // well before its 2 s join gives up.
            using (new UdpClient(config.LocalIpEndPoint.Port))
            {
                var held = new EMGSensor();
                held.Start(json);
                Thread.Sleep(5600);
                var watch = Stopwatch.StartNew();
                held.Stop();
                Assert.InRange(watch.ElapsedMilliseconds, 0, 1000);
            }

            // As a panel hidden and shown again: a new sensor on the same port after the last one stopped.
            for (int round = 1; round <= 2; round++)
            {
                var events = new ConcurrentQueue<double[]>();
                var sensor = new EMGSensor();
                sensor.DataEventHandler += (s, e) => events.Enqueue(e.Data);
                try
                {
                    sensor.Start(json);
                    IPEndPoint from = null;
                    Assert.Equal("S", Encoding.UTF8.GetString(peer.Receive(ref from)));
                    byte[] row = Encoding.UTF8.GetBytes(round.ToString("0.000", CultureInfo.CurrentCulture) + "\t\r\n");
                    peer.Send(row, row.Length, from);
                    Assert.True(WaitFor(() => events.Count == 1, 3000), $"round {round}: no rows");
                    Assert.Equal(new double[] { round }, events.Single());
                }
                finally
                {
                    sensor.Stop();
                }
            }
        }

        private static string ForceConfig(string portName)
        {
            var config = new ForceSensorConfig
            {
                Enable = true,
                CommandTimeOut = 2000000,
                SamplingRate = 20,
                SerialPortConfig = new SerialPortConfig { PortName = portName, BaudRate = 115200 },
            };
            config.ModbusDataPackets.Add(new ModbusDataPacket { SlaveId = 1, StartAddress = 0, DataLength = 4, FunctionCode = 3 });
            return JsonConvert.SerializeObject(config);
        }

        private static int FreeUdpPort()
        {
            using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        internal static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// A socat pty pair in a folder: ttyA for the slave stand-in, ttyB (MasterPath) for the sensor.
        /// </summary>
        private sealed class PtyPair : IDisposable
        {
            private readonly Process _socat;
            private readonly string _folder;
            private readonly bool _ownsFolder;
            private readonly List<Process> _slaves = new List<Process>();

            public PtyPair(string folder = null)
            {
                _ownsFolder = folder == null;
                _folder = folder ?? Path.Combine(Path.GetTempPath(), "zv-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(_folder);
                _socat = Process.Start(new ProcessStartInfo("socat",
                    $"pty,raw,echo=0,link={SlavePath} pty,raw,echo=0,link={MasterPath}") { UseShellExecute = false });
                Assert.True(WaitFor(() => File.Exists(SlavePath) && File.Exists(MasterPath), 5000), "socat made no ptys");
            }

            public string SlavePath => Path.Combine(_folder, "ttyA");

            public string MasterPath => Path.Combine(_folder, "ttyB");

            public Process StartSlave()
            {
                string slave = Path.Combine(AppContext.BaseDirectory, "ModbusSlave.dll");
                var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{slave}\" {SlavePath} 1 115200")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                // The slave prints its banner once the port is open.
                _slaves.Add(process);
                Assert.NotNull(process.StandardOutput.ReadLine());
                return process;
            }

            public void Dispose()
            {
                foreach (var process in _slaves.Append(_socat))
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                    process.Dispose();
                }
                if (_ownsFolder)
                {
                    Directory.Delete(_folder, true);
                }
            }
        }
    }
}
