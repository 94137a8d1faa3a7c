/*
 * Lets the user find serial receivers and scan one of them for up to eight wireless sensor IDs,
 * then saves the IDs and the chosen ports to INI files in the program's INIFile folder. On load,
 * the find handler lists every serial port and preselects those whose device name matches. A scan
 * button then opens its combo box's port at 921600 baud, reboots the receiver, and repeatedly
 * sends a scan command and waits six seconds. Received bytes reach textBoxMain as UTF-8 text
 * through the DataReceived handler; each round the scan handler parses that text into
 * channel-numbered IDs shown in textBox2. Scans run on the UI thread and pump messages with
 * Application.DoEvents, so text appears and a second click can stop the loop. m_SerialPort is
 * non-null while a scan holds the port, and that also blocks closing the form.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Management;

namespace yw_wirlesssdk
{
    /// <summary>
    /// 
    /// 测试扫描传感器
    /// 
    /// 用到的文件
    /// INIFile/
    /// SensorIdForBox0.ini
    /// SensorIdForBox1.ini
    /// 
    /// INIFile/comForWifiBox.ini
    /// </summary>
    public partial class FormConfig : Form
    {
        /// <summary>
        /// Set by the TCP/UDP radio buttons' handlers; the constructor's initial check raises one
        /// of them, so this field ends up matching the constructor argument.
        /// </summary>
        public bool m_IsEnableTCP = true;//默认用TCP

        /// <summary>
        /// Created and opened by a scan button, then closed and set to null when that scan ends or
        /// its open fails; FormClosing refuses to close while it is non-null.
        /// </summary>
        private SerialPort m_SerialPort;
        /// <summary>
        /// Receive buffer refilled by each DataReceived call; its 4000 bytes match the count passed
        /// to Read, so Read stays inside it.
        /// </summary>
        private byte[] m_TempBuffers;
        /// <summary>
        /// Every received byte is appended here for the life of the form; FormClosed clears it.
        /// </summary>
        private List<byte> m_AllBuffers;
        /// <summary>
        /// Byte count of the latest Read, bounding how much of m_TempBuffers is copied out.
        /// </summary>
        private int m_ReceivedDataCount;


        /// <summary>
        /// isEnableTCP only chooses which transport radio button starts checked.
        /// </summary>
        public FormConfig(bool isEnableTCP)
        {
            InitializeComponent();

            // DataReceived runs on a thread-pool thread and hands its text to the UI thread with
            // BeginInvoke, so the scan loop's clear and read of textBoxMain never race it.
            Control.CheckForIllegalCrossThreadCalls = false;

            if (m_TempBuffers == null)
            {
                m_TempBuffers = new byte[4000];
            }
            if (m_AllBuffers == null)
            {
                m_AllBuffers = new List<byte>();
            }
            // rBTcp is not pre-checked in the designer, so either branch changes a Checked state
            // and raises the matching CheckedChanged handler.
            if (isEnableTCP)
            {
                rBTcp.Checked = true;
            }
            else
            {
                rBUDP.Checked = true;
            }
        }
        private void m_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Read returns only the bytes available, at most 4000, so only the first
            // m_ReceivedDataCount bytes of the buffer are valid for this event.
            // The scan's end and the form's close release the port and the buffers on the UI
            // thread, so an event still running here finds them gone and reads nothing.
            try
            {
                m_ReceivedDataCount = m_SerialPort.Read(m_TempBuffers, 0, 4000);
                // A right-sized private copy is needed because the lambda below runs later on the
                // UI thread, after another event may have refilled m_TempBuffers.
                byte[] tempBuffers = new byte[m_ReceivedDataCount];
                for (int i = 0; i < m_ReceivedDataCount; i++)
                {
                    m_AllBuffers.Add(m_TempBuffers[i]);
                    tempBuffers[i] = m_TempBuffers[i];
                }
                // Appending to textBoxMain is the only way data reaches the scan loop, which
                // clears the box before each scan command and parses it after the wait.
                this.BeginInvoke(new Action(() => this.textBoxMain.Text += Encoding.UTF8.GetString(tempBuffers)));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Waits more than msecond milliseconds without freezing the UI: each pass runs DoEvents
        /// and then sleeps 10 ms, so a 6000 ms wait makes roughly 600 passes. Queued BeginInvoke
        /// appends and button clicks are handled inside this wait, and that is how a running scan
        /// can be stopped.
        /// </summary>
        private void WaitBymsecond(int msecond)
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            while (true)
            {
                Application.DoEvents();
                // Strictly greater, so the wait never ends before msecond has passed.
                if (stopwatch.ElapsedMilliseconds > msecond)
                {
                    break;
                }
                System.Threading.Thread.Sleep(10);
            }
            stopwatch.Stop();
            stopwatch = null;
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs a whole scan of the first receiver synchronously. It opens the port named in cBCom0
        /// and collects sensor IDs over repeated rounds until eight distinct channels are found or
        /// the user stops it. It then pads the result to eight lines and saves it.
        /// </summary>
        private void btScan0_Click(object sender, EventArgs e)
        {
            // Reentry while scanning: this button stays enabled, and the DoEvents calls in the
            // loop below can deliver its click here. Resetting the caption makes the outer loop's
            // while test fail, so the outer call finishes its current round and saves. Disabling
            // the button blocks more clicks until the outer call enables it again.
            if (this.btScan0.Text == "扫描中...")
            {
                this.btScan0.Text = "扫描传感器";
                this.btScan0.Enabled = false;
                return;
            }
            // Empty text means the find step matched no receiver and the user picked no port.
            if (this.cBCom0.Text == "")
            {
                MessageBox.Show("请插上接收器，并点击查找接收器按钮！");
                return;
            }
            // Locks the other controls so the port, the channel half and the combo choices cannot
            // change mid-scan; btScan0 itself stays enabled to act as the stop button.
            this.btFindReceive.Enabled = false;
            this.rbBack.Enabled = false;
            this.rbFront.Enabled = false;
            this.btClose.Enabled = false;
            this.btScan1.Enabled = false;
            this.cBCom0.Enabled = false;
            this.cBCom1.Enabled = false;

            // A port left from an earlier run is released before a new one is made; if that
            // throws, the handler returns without scanning.
            if (m_SerialPort != null)
            {
                try
                {
                    this.m_SerialPort.Close();
                    this.m_SerialPort.Dispose();
                    this.m_SerialPort = null;
                }
                catch
                {
                    this.m_SerialPort = null;
                    this.btFindReceive.Enabled = true;
                    this.btClose.Enabled = true;
                    this.Enabled = true;
                    return;
                }
            }
            try
            {
                this.m_SerialPort = new SerialPort();
                this.m_SerialPort.PortName = this.cBCom0.Text;
                this.m_SerialPort.DataBits = 8;
                this.m_SerialPort.StopBits = StopBits.One;
                this.m_SerialPort.Parity = Parity.None;
                // Threshold 1 raises DataReceived as soon as any byte is waiting; NewLine makes
                // each WriteLine command end with CR LF.
                this.m_SerialPort.ReceivedBytesThreshold = 1;
                this.m_SerialPort.NewLine = "\r\n";
                // 8 data bits, no parity and one stop bit at 921600 baud; the receiver must use
                // the same settings.
                this.m_SerialPort.BaudRate = 921600;
                this.m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
                this.m_SerialPort.Open();
            }
            catch
            {
                // A failed open, such as a missing or busy port, leaves m_SerialPort null so the
                // form can still close, and unlocks the controls before reporting.
                this.m_SerialPort = null;
                this.btFindReceive.Enabled = true;
                this.btClose.Enabled = true;
                this.Enabled = true;
                this.btScan1.Enabled = true;
                this.cBCom0.Enabled = true;
                this.cBCom1.Enabled = true;
                this.rbBack.Enabled = true;
                this.rbFront.Enabled = true;
                MessageBox.Show("端口打开失败！");
                return;
            }

            // The receiver is rebooted and given one second, with messages still pumped, before
            // the first scan command; any reply text from that second is wiped when the first
            // round clears textBoxMain.
            m_SerialPort.WriteLine("AT+REBOOT");
            //软件延时1秒
            this.WaitBymsecond(1000);

            // ids persists across rounds, so each round only adds channels not yet seen. An entry
            // is the two-digit channel followed by the 12 characters after ",0,"; channel 5, for
            // example, gives "05" plus those 12 characters.
            List<string> ids = new List<string>();
            string[] srs;
            //AT + SCAN = 1
            int tempSensor0 = -1;
            bool isAdd0 = false;

            int state = 0;
            string strSensorId = "";
            //检测传感器
            textBox2.Text = "";
            llState.Text = "";

            // This caption is the loop's run flag; a second click on the button changes it.
            this.btScan0.Text = "扫描中...";
            do
            {
                state++;
                // Cleared before each scan command so the parse below sees only this round's
                // replies.
                textBoxMain.Text = "";
                llState.Text = "扫描次数: " + state.ToString();

                Application.DoEvents();

                m_SerialPort.WriteLine("AT+SCAN=1");
                // Replies arrive during this wait through BeginInvoke appends; the DoEvents after
                // it drains any appends still queued.
                WaitBymsecond(6000);
                //等界面数据生成完成再分析
                Application.DoEvents();

                srs = textBoxMain.Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);//拆分
                tempSensor0 = -1;
                isAdd0 = false;
                // A line counts only if it has "EMG", a ",0," and at least 15 characters from the
                // start of ",0,": the three of ",0," plus the 12-character ID taken below.
                for (int i = 0; i < srs.Length; i++)
                {
                    //扫描到EMG
                    if (srs[i].IndexOf("EMG") >= 0 && srs[i].IndexOf(",0,") >= 0 && srs[i].Length >= srs[i].IndexOf(",0,") + 15)
                    {
                        try //EMG01 和EMG1都支持
                        {
                            // Two digits after EMG are tried first. For "EMG3,0,..." the two
                            // characters are "3,", which Convert rejects, so the catch reads just
                            // "3". "EMG05" gives 5 and "EMG12" gives 12.
                            tempSensor0 = Convert.ToInt32(srs[i].Substring(srs[i].IndexOf("EMG") + 3, 2));
                        }
                        catch
                        {
                            tempSensor0 = Convert.ToInt32(srs[i].Substring(srs[i].IndexOf("EMG") + 3, 1));
                        }

                        // Only channels in the selected half are kept: 1 to 8 with rbFront, 9 to
                        // 16 with rbBack. Any other number, such as 0 from "EMG0", is ignored.
                        if (tempSensor0 >= 1 && tempSensor0 <= 8 && this.rbFront.Checked)
                        {
                            isAdd0 = false;
                            // Compares two-digit prefixes so a channel already in ids is skipped,
                            // and a later line for the same channel never replaces the first ID
                            // seen.
                            for (int j = 0; j < ids.Count; j++)
                            {
                                if (ids[j].Substring(0, 2) == tempSensor0.ToString("00"))
                                {
                                    isAdd0 = true;
                                    break;
                                }
                            }
                            if (!isAdd0)
                            {
                                ids.Add(tempSensor0.ToString("00") + srs[i].Substring(srs[i].IndexOf(",0,") + 3, 12));
                            }
                        }
                        else if (tempSensor0 >= 9 && tempSensor0 <= 16 && this.rbBack.Checked)
                        {
                            isAdd0 = false;
                            for (int j = 0; j < ids.Count; j++)
                            {
                                if (ids[j].Substring(0, 2) == tempSensor0.ToString("00"))
                                {
                                    isAdd0 = true;
                                    break;
                                }
                            }
                            if (!isAdd0)
                            {
                                ids.Add(tempSensor0.ToString("00") + srs[i].Substring(srs[i].IndexOf(",0,") + 3, 12));
                            }
                        }

                    }
                }

                // Lists what has been found so far, in order of discovery, so progress shows while
                // scanning.
                strSensorId = "";
                for (int i = 0; i < ids.Count; i++)
                {
                    strSensorId = strSensorId + ids[i] + "\r\n";
                }

                this.textBox2.Text = strSensorId;
                // The loop ends after eight distinct channels, the most one half can hold, or
                // after a stop click has reset the caption.
                Application.DoEvents();
            } while (ids.Count < 8 && this.btScan0.Text == "扫描中...");

            string tempString = "";
            isAdd0 = false;
            tempSensor0 = -1;
            // Builds exactly eight lines in channel order, one per slot, holding the ID without
            // its channel prefix; a slot with no sensor gets the fixed placeholder ID. Nothing is
            // built when ids is empty, and textBox2 then stays empty.
            if (ids.Count > 0 && this.rbFront.Checked)
            {
                //把不足8个的补充到8个EC0D30001610
                isAdd0 = false;
                for (int i = 0; i < 8; i++)
                {
                    isAdd0 = false;
                    tempSensor0 = 0;
                    for (; tempSensor0 < ids.Count; tempSensor0++)
                    {
                        // Prefix minus one is compared with the slot index, so slot 0 takes
                        // channel 01 and slot 7 takes channel 08.
                        if (Convert.ToInt32(ids[tempSensor0].Substring(0, 2)) - 1 == i)
                        {
                            isAdd0 = true;
                            break;
                        }
                    }
                    if (isAdd0)
                    {
                        tempString += ids[tempSensor0].Substring(2, ids[tempSensor0].Length - 2) + "\r\n";
                    }
                    else
                    {
                        tempString += "EC0D30001610\r\n";
                    }
                }
            }
            else if (ids.Count > 0 && this.rbBack.Checked)
            {
                //把不足8个的补充到8个EC0D30001610
                isAdd0 = false;
                // Slots 8 to 15 match channels 09 to 16 by the same prefix-minus-one rule.
                for (int i = 8; i < 16; i++)
                {
                    isAdd0 = false;
                    tempSensor0 = 0;
                    for (; tempSensor0 < ids.Count; tempSensor0++)
                    {
                        if (Convert.ToInt32(ids[tempSensor0].Substring(0, 2)) - 1 == i)
                        {
                            isAdd0 = true;
                            break;
                        }
                    }
                    if (isAdd0)
                    {
                        tempString += ids[tempSensor0].Substring(2, ids[tempSensor0].Length - 2) + "\r\n";
                    }
                    else
                    {
                        tempString += "EC0D30001610\r\n";
                    }
                }
            }
            // Drops the final CR LF so the saved text ends with the last ID.
            if (tempString.Length >= 2)
            {
                this.textBox2.Text = tempString.Substring(0, tempString.Length - 2);
            }
            // Releasing the port and nulling the field lets the form close again.
            m_SerialPort.Close();
            m_SerialPort.Dispose();
            m_SerialPort = null;

            srs = null;

            //保存数据
            if (this.textBox2.Text != "")
            {
                int boxIndex = 0;
                // The target file follows the clicking button's Name: btScan0 writes
                // SensorIdForBox0.ini and any other name writes SensorIdForBox1.ini. A stop click
                // does not affect this, because the outer call does the saving.
                if ((sender as Button).Name == "btScan0")
                {
                    boxIndex = 0;
                }
                else
                {
                    boxIndex = 1;
                }
                //保存发送器ID
                System.IO.File.WriteAllText(Application.StartupPath + "\\INIFile\\SensorIdForBox" + boxIndex + ".ini", this.textBox2.Text, Encoding.GetEncoding("GB2312"));
            }
            // Reports the number of distinct channels found, not the eight padded lines.
            this.llState.Text = "扫描传感器个数：" + ids.Count;
            ids.Clear();
            ids = null;
            this.btScan0.Text = "扫描传感器";
            this.btFindReceive.Enabled = true;
            this.btClose.Enabled = true;
            // Enables btScan0 again after a stop click disabled it.
            this.btScan0.Enabled = true;
            this.btScan1.Enabled = true;
            this.cBCom0.Enabled = true;
            this.cBCom1.Enabled = true;
            this.rbBack.Enabled = true;
            this.rbFront.Enabled = true;

        }

        /// <summary>
        /// The same scan as btScan0_Click, run against the port in cBCom1. It locks btScan0 instead
        /// of btScan1, which stays enabled as its stop button.
        /// </summary>
        private void btScan1_Click(object sender, EventArgs e)
        {
            // Stop click reentering during a running scan, handled as in btScan0_Click.
            if (this.btScan1.Text == "扫描中...")
            {
                this.btScan1.Text = "扫描传感器";
                this.btScan1.Enabled = false;
                return;
            }
            if (this.cBCom1.Text == "")
            {
                MessageBox.Show("请插上接收器，并点击查找接收器按钮！");
                return;
            }
            btFindReceive.Enabled = false;
            this.btClose.Enabled = false;
            this.btScan0.Enabled = false;
            this.cBCom0.Enabled = false;
            this.cBCom1.Enabled = false;
            this.rbBack.Enabled = false;
            this.rbFront.Enabled = false;
            if (m_SerialPort != null)
            {
                try
                {
                    this.m_SerialPort.Close();
                    this.m_SerialPort.Dispose();
                    this.m_SerialPort = null;
                }
                catch
                {
                    this.m_SerialPort = null;
                    this.btFindReceive.Enabled = true;
                    this.btClose.Enabled = true;
                    this.Enabled = true;
                    return;
                }
            }
            try
            {
                this.m_SerialPort = new SerialPort();
                this.m_SerialPort.PortName = this.cBCom1.Text;
                this.m_SerialPort.DataBits = 8;
                this.m_SerialPort.StopBits = StopBits.One;
                this.m_SerialPort.Parity = Parity.None;
                this.m_SerialPort.ReceivedBytesThreshold = 1;
                this.m_SerialPort.NewLine = "\r\n";
                this.m_SerialPort.BaudRate = 921600;
                this.m_SerialPort.DataReceived += new SerialDataReceivedEventHandler(m_SerialPort_DataReceived);
                this.m_SerialPort.Open();
            }
            catch
            {
                this.m_SerialPort = null;
                this.btFindReceive.Enabled = true;
                this.btClose.Enabled = true;
                this.Enabled = true;
                this.btScan0.Enabled = true;
                this.cBCom0.Enabled = true;
                this.cBCom1.Enabled = true;
                this.rbBack.Enabled = true;
                this.rbFront.Enabled = true;
                MessageBox.Show("端口打开失败！");
                return;
            }

            m_SerialPort.WriteLine("AT+REBOOT");
            //软件延时1秒
            this.WaitBymsecond(1000);

            List<string> ids = new List<string>();
            string[] srs;
            //AT + SCAN = 1
            int tempSensor0 = -1;
            bool isAdd0 = false;

            int state = 0;
            string strSensorId = "";
            //检测传感器
            textBox2.Text = "";
            llState.Text = "";

            this.btScan1.Text = "扫描中...";
            do
            {
                state++;
                textBoxMain.Text = "";
                llState.Text = "扫描次数: " + state.ToString();

                Application.DoEvents();

                m_SerialPort.WriteLine("AT+SCAN=1");
                WaitBymsecond(6000);
                //等界面数据生成完成再分析
                Application.DoEvents();

                srs = textBoxMain.Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);//拆分
                tempSensor0 = -1;
                isAdd0 = false;
                for (int i = 0; i < srs.Length; i++)
                {
                    //扫描到EMG
                    if (srs[i].IndexOf("EMG") >= 0 && srs[i].IndexOf(",0,") >= 0 && srs[i].Length >= srs[i].IndexOf(",0,") + 15)
                    {
                        try //EMG01 和EMG1都支持
                        {
                            tempSensor0 = Convert.ToInt32(srs[i].Substring(srs[i].IndexOf("EMG") + 3, 2));
                        }
                        catch
                        {
                            tempSensor0 = Convert.ToInt32(srs[i].Substring(srs[i].IndexOf("EMG") + 3, 1));
                        }
                        if (tempSensor0 >= 1 && tempSensor0 <= 8 && this.rbFront.Checked)
                        {
                            isAdd0 = false;
                            for (int j = 0; j < ids.Count; j++)
                            {
                                if (ids[j].Substring(0, 2) == tempSensor0.ToString("00"))
                                {
                                    isAdd0 = true;
                                    break;
                                }
                            }
                            if (!isAdd0)
                            {
                                ids.Add(tempSensor0.ToString("00") + srs[i].Substring(srs[i].IndexOf(",0,") + 3, 12));
                            }
                        }
                        else if (tempSensor0 >= 9 && tempSensor0 <= 16 && this.rbBack.Checked)
                        {
                            isAdd0 = false;
                            for (int j = 0; j < ids.Count; j++)
                            {
                                if (ids[j].Substring(0, 2) == tempSensor0.ToString("00"))
                                {
                                    isAdd0 = true;
                                    break;
                                }
                            }
                            if (!isAdd0)
                            {
                                ids.Add(tempSensor0.ToString("00") + srs[i].Substring(srs[i].IndexOf(",0,") + 3, 12));
                            }
                        }
                    }
                }
                strSensorId = "";
                for (int i = 0; i < ids.Count; i++)
                {
                    strSensorId = strSensorId + ids[i] + "\r\n";
                }

                this.textBox2.Text = strSensorId;
                Application.DoEvents();
            } while (ids.Count < 8 && this.btScan1.Text == "扫描中...");

            string tempString = "";
            isAdd0 = false;
            tempSensor0 = -1;
            if (ids.Count > 0 && this.rbFront.Checked)
            {
                //把不足8个的补充到8个EC0D30001610
                isAdd0 = false;
                for (int i = 0; i < 8; i++)
                {
                    isAdd0 = false;
                    tempSensor0 = 0;
                    for (; tempSensor0 < ids.Count; tempSensor0++)
                    {
                        if (Convert.ToInt32(ids[tempSensor0].Substring(0, 2)) - 1 == i)
                        {
                            isAdd0 = true;
                            break;
                        }
                    }
                    if (isAdd0)
                    {
                        tempString += ids[tempSensor0].Substring(2, ids[tempSensor0].Length - 2) + "\r\n";
                    }
                    else
                    {
                        tempString += "EC0D30001610\r\n";
                    }
                }
            }
            else if (ids.Count > 0 && this.rbBack.Checked)
            {
                //把不足8个的补充到8个EC0D30001610
                isAdd0 = false;
                for (int i = 8; i < 16; i++)
                {
                    isAdd0 = false;
                    tempSensor0 = 0;
                    for (; tempSensor0 < ids.Count; tempSensor0++)
                    {
                        if (Convert.ToInt32(ids[tempSensor0].Substring(0, 2)) - 1 == i)
                        {
                            isAdd0 = true;
                            break;
                        }
                    }
                    if (isAdd0)
                    {
                        tempString += ids[tempSensor0].Substring(2, ids[tempSensor0].Length - 2) + "\r\n";
                    }
                    else
                    {
                        tempString += "EC0D30001610\r\n";
                    }
                }
            }
            if (tempString.Length >= 2)
            {
                this.textBox2.Text = tempString.Substring(0, tempString.Length - 2);
            }
            m_SerialPort.Close();
            m_SerialPort.Dispose();
            m_SerialPort = null;

            srs = null;

            //保存数据
            if (this.textBox2.Text != "")
            {
                int boxIndex = 0;
                // sender here is btScan1, so boxIndex becomes 1 and the IDs go to
                // SensorIdForBox1.ini.
                if ((sender as Button).Name == "btScan0")
                {
                    boxIndex = 0;
                }
                else
                {
                    boxIndex = 1;
                }
                //保存发送器ID
                System.IO.File.WriteAllText(Application.StartupPath + "\\INIFile\\SensorIdForBox" + boxIndex + ".ini", this.textBox2.Text, Encoding.GetEncoding("GB2312"));
            }
            this.llState.Text = "扫描传感器个数：" + ids.Count;
            ids.Clear();
            ids = null;
            this.btScan1.Text = "扫描传感器";
            this.btFindReceive.Enabled = true;
            this.btClose.Enabled = true;
            this.btScan0.Enabled = true;
            this.btScan1.Enabled = true;
            this.cBCom0.Enabled = true;
            this.cBCom1.Enabled = true;
            this.rbBack.Enabled = true;
            this.rbFront.Enabled = true;
        }

        /// <summary>
        /// A scan holds the port until it ends, and btClose is disabled meanwhile; a close from the
        /// system (Alt+F4) waits for the scan too.
        /// </summary>
        private void FormConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = m_SerialPort != null;
        }

        /// <summary>
        /// Releases the port and drops the receive buffers, then saves the four port choices.
        /// </summary>
        private void FormConfig_FormClosed(object sender, FormClosedEventArgs e)
        {
            //关闭串口
            if (m_SerialPort != null)
            {
                try
                {
                    this.m_SerialPort.Close();
                    this.m_SerialPort.Dispose();
                    this.m_SerialPort = null;
                }
                catch
                {
                    this.m_SerialPort = null;
                }
            }
            if (m_TempBuffers != null)
            {
                m_TempBuffers = null;
            }
            if (m_AllBuffers != null)
            {
                m_AllBuffers.Clear();
                m_AllBuffers = null;
            }

            try
            {
                // Four lines in combo order, blank for unset receivers; COM5 and COM7 in the first
                // two combos give "COM5\r\nCOM7\r\n\r\n". A write failure, such as a missing
                // INIFile folder, is ignored.
                string strComForWifiBox = cBCom0.Text + "\r\n" + cBCom1.Text + "\r\n" + cBCom2.Text + "\r\n" + cBCom3.Text;
                System.IO.File.WriteAllText(Application.StartupPath + "\\INIFile\\comForWifiBox.ini", strComForWifiBox, Encoding.GetEncoding("GB2312"));

            }
            catch
            {

            }
        }
        //查找接收器
        private void btFindReceive_Click(object sender, EventArgs e)
        {
            //查找接收器
            string[] PortList = SerialPort.GetPortNames(); //获取可用的串口

            // Every list gets every port name, and the texts are blanked so a port that has
            // disappeared does not stay selected.
            this.cBCom0.Items.Clear();
            this.cBCom1.Items.Clear();
            this.cBCom2.Items.Clear();
            this.cBCom3.Items.Clear();
            
            this.cBCom0.Text = "";
            this.cBCom1.Text = "";
            this.cBCom2.Text = "";
            this.cBCom3.Text = "";

            foreach (string str in PortList)
            {
                cBCom0.Items.Add(str);
                cBCom1.Items.Add(str);
                cBCom2.Items.Add(str);
                cBCom3.Items.Add(str);
            }
            //分析端口信息
            int receiverCount = 0;
            // WMI's Win32_PnPEntity gives each device's display name, which for a serial port ends
            // in "(COMn)"; this is how a receiver's device name is tied to its port name.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj.Properties["Name"].Value != null && queryObj.Properties["Name"].Value.ToString().Contains("COM"))
                    {
                        string fullPortInfo = queryObj.Properties["Name"].Value.ToString();
                        // **拆分 COM 号和设备名称**
                        int index = fullPortInfo.IndexOf('(');
                        // For a Name like "USB Serial Device (COM5)", index is 18, deviceName is
                        // "USB Serial Device " and comPort is "COM5", with the closing ")"
                        // dropped.
                        string deviceName = fullPortInfo.Substring(0, index);
                        string comPort = fullPortInfo.Substring(index + 1, fullPortInfo.Length - index - 2);

                        string tempStr= Convert.ToString(queryObj.Properties["Manufacturer"].Value);

                        //先查找CP210x
                        if (deviceName.IndexOf("CP210x")>=0)
                        {
                            // Matches fill the combos in the order WMI returns them; a fifth or
                            // later match is counted but shown nowhere.
                            if (receiverCount == 0) cBCom0.Text = comPort;
                            else if (receiverCount == 1) cBCom1.Text = comPort;
                            else if (receiverCount == 2) cBCom2.Text = comPort;
                            else if (receiverCount == 3) cBCom3.Text = comPort;
                            receiverCount++;
                        }
                    }
                }
            }
        }

        private void FormConfig_Load(object sender, EventArgs e)
        {
            // Runs the find step when the form opens, so the combos start filled.
            btFindReceive.PerformClick();
        }

        /// <summary>
        /// CheckedChanged fires on both buttons when the choice flips; testing Checked lets only
        /// the newly checked button write the field.
        /// </summary>
        private void rBTcp_CheckedChanged(object sender, EventArgs e)
        {
            if (rBTcp.Checked)
            {
                m_IsEnableTCP = true;
            }
        }

        private void rBUDP_CheckedChanged(object sender, EventArgs e)
        {
            if (rBUDP.Checked)
            {
                m_IsEnableTCP = false;
            }
        }
    }
}
