/*
 * Polls Modbus RTU registers over a serial port on a background thread and raises each result as a
 * DataEventHandler event carrying doubles. Start parses the JSON config and launches the loop. The
 * loop opens the port through ReOpenSerialPort, which wraps it in SerialPortAdapter for an NModbus
 * RTU master, then walks ModbusDataPackets once per cycle. Any error marks the link down so the
 * next pass reopens the port. Stop clears _start, signals the loop, waits for it and closes the
 * port.
 */
using ZenreVex.Core.Interfaces;
using ZenreVex.Core.Model;
using ZenreVex.Core.MotorModel;
using ZenreVex.Core.Tool;
using ZenreVex.Sensors.Model;
using Newtonsoft.Json;
using NModbus;
using System;
using System.IO.Ports;
using System.Threading;

namespace ZenreVex.Sensors
{
    public class ForceSensor : ICommunication
    {

        IModbusSerialMaster master;
        /// <summary>
        /// When false, the next pass calls ReOpenSerialPort. A successful register read sets it,
        /// and any exception clears it.
        /// </summary>
        bool isConnected;
        SerialPort _serialPort;
        ModbusFactory _factory;
        IModbusSerialMaster _modbusMaster;
        Enum_Motor_Event_Type _lastConnectEvent;
        private Thread MainCommunicationThread;
        AutoResetEvent _shutdownEvent;
        private bool _start = true;
        /// <summary>
        /// Holds the time of the last successful read. The loop adds CommandTimeOut to it as
        /// microseconds, so 500000 means half a second of silence before a reopen.
        /// </summary>
        private DateTime _commandTimer = DateTime.Now;
        private string _lastError = string.Empty;
        private ForceSensorConfig config;

        public event EventHandler<CommunicationControlEvent> ControlEventHandler;
        public event EventHandler<CommunicationDataEvent> DataEventHandler;

        public ForceSensorConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        public bool Start(String param)
        {
            try
            {
                config = JsonConvert.DeserializeObject<ForceSensorConfig>(param)!;
                _start = true;
                _shutdownEvent = new AutoResetEvent(false);
                MainCommunicationThread = new Thread(MainCommunication);
                MainCommunicationThread.IsBackground = true;
                MainCommunicationThread.Start();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Start must have run first, since _shutdownEvent is created there. Clearing _start and
        /// setting the event both end the loop; a thread still alive after 2000 ms is interrupted,
        /// and the port is then closed here.
        /// </summary>
        public void Stop()
        {
            _start = false;
            _shutdownEvent.Set();
            if (MainCommunicationThread != null && MainCommunicationThread.IsAlive)
            {
                MainCommunicationThread.Join(2000);
                // 如果线程仍未退出，可能需要强制终止
                if (MainCommunicationThread.IsAlive)
                {
                    Console.WriteLine("工作线程未正常退出，尝试中止。");
                    // If the thread is blocked in a wait or sleep, the interrupt lands in its
                    // ThreadInterruptedException catch; with _start already false, the loop then
                    // ends.
                    MainCommunicationThread.Interrupt();
                }
            }
            if (this._serialPort != null && this._serialPort.IsOpen)
            {
                _serialPort.Close();
                this._serialPort.Dispose();
                this._serialPort = null;
            }
        }

        private void PublishControlMessage(CommunicationControlEvent message)
        {
            if (this.ControlEventHandler == null)
            {
                return;
            }
            this.ControlEventHandler?.Invoke(this, message);
        }

        private void PublishDataMessage(CommunicationDataEvent message)
        {
            if (this.DataEventHandler == null)
            {
                return;
            }
            this.DataEventHandler?.Invoke(this, message);
        }

        void MainCommunication()
        {
            DateTime block1 = System.DateTime.Now;
            DateTime block2 = System.DateTime.Now;
            DateTime block3 = System.DateTime.Now;
            bool shutdownSignal = false;
            while (_start)
            {
                try
                {
                    // Reopens when not yet connected or when no read has succeeded in time. For
                    // example, with CommandTimeOut 2000000 the port is reopened after 2 s without
                    // a good read.
                    if (!isConnected || DateTime.Now > _commandTimer.AddMicroseconds(config.CommandTimeOut))
                    {
                        if (!ReOpenSerialPort())
                        {
                            isConnected = false;
                            shutdownSignal = _shutdownEvent.WaitOne(1000);
                            continue;
                        }
                    }

                    // An empty packet list performs no reads and leaves isConnected false, so the
                    // port is reopened on every pass, about once a second.
                    foreach (var packet in config.ModbusDataPackets)
                    {
                        //处理数据
                        // Each packet is read once, by its FunctionCode. Each unsigned 16-bit
                        // register becomes a double unchanged, so 65535 stays 65535.0, with no
                        // scaling or sign handling.
                        switch (packet.FunctionCode)
                        {
                            case 3:
                                ushort[] holdingRegisters = _modbusMaster.ReadHoldingRegisters(packet.SlaveId, packet.StartAddress, packet.DataLength);
                                PublishDataMessage(new CommunicationDataEvent() { Data = Array.ConvertAll(holdingRegisters, ushortValue => (double)ushortValue) });
                                break;
                            case 4:
                                ushort[] registers = _modbusMaster.ReadInputRegisters(packet.SlaveId, packet.StartAddress, packet.DataLength);
                                PublishDataMessage(new CommunicationDataEvent() { Data = Array.ConvertAll(registers, ushortValue => (double)ushortValue) });
                                break;
                        }
                        // A read without an exception is what marks the link connected.
                        isConnected = true;
                        _commandTimer = DateTime.Now;
                    }

                    // SamplingRate is used as a period in milliseconds, not a frequency: 100 gives
                    // about ten cycles a second, plus read time.
                    if (!isConnected)
                        shutdownSignal = _shutdownEvent.WaitOne(1000);
                    else
                        shutdownSignal = _shutdownEvent.WaitOne(config.SamplingRate);
                }
                catch (ThreadInterruptedException ex)
                {
                    LogHelper.Debug(ex);
                    LogHelper.Debug("数据连接线程终止！");
                }
                catch (Exception ex)
                {
                    // Any read, timeout or framing error marks the link down. A message equal to
                    // the previous one is not logged again.
                    isConnected = false;
                    if (_lastError != ex.Message)
                    {
                        LogHelper.Error(ex);
                    }
                    _lastError = ex.Message;
                    shutdownSignal = _shutdownEvent.WaitOne(200);
                    Thread.Sleep(200);
                    continue;
                }


                // 检查是否收到关闭信号
                if (shutdownSignal)
                {
                    LogHelper.Debug("收到关闭信号，退出工作循环。");
                    break; // 退出循环
                }
            }

            LogHelper.Info("Comunication Thread Stoped!");

        }

        /// <summary>
        /// Disposes any existing port, then opens a new one from SerialPortConfig with 1000 ms read
        /// and write timeouts and builds a fresh RTU master over it. Those timeouts bound how long
        /// a silent slave blocks a read. If opening fails, for example because the port is missing
        /// or in use, it logs the error and returns false.
        /// </summary>
        private bool ReOpenSerialPort()
        {
            try
            {
                if (this._serialPort != null)
                {
                    if (this._serialPort.IsOpen)
                    {
                        _serialPort.Close();
                    }
                    this._serialPort.Dispose();
                    this._serialPort = null;
                }

                this._serialPort = new SerialPort();
                _serialPort.PortName = config.SerialPortConfig.PortName;
                _serialPort.BaudRate = config.SerialPortConfig.BaudRate;
                _serialPort.DataBits = config.SerialPortConfig.DataBits;
                _serialPort.Parity = config.SerialPortConfig.Parity;
                _serialPort.StopBits = config.SerialPortConfig.StopBits;
                _serialPort.ReadTimeout = 1000;
                _serialPort.WriteTimeout = 1000;
                _serialPort.Open();
                var serialPortAdapter = new SerialPortAdapter(_serialPort);

                _factory = new ModbusFactory();
                _modbusMaster = _factory.CreateRtuMaster(serialPortAdapter);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return false;
        }

    }
}
