/*
 * Streams four muscle-signal channels from a sensor into four ScottPlot charts and logs every
 * reading. The constructor starts the sensor with a configuration string. ViewLoad must then find
 * the four chart controls and create their data loggers before an enabled channel receives data.
 * Each sensor event adds one point to every enabled channel. Redraws are limited per channel by
 * the configured refresh interval. The x axis holds OLE Automation dates, shown as wall-clock
 * labels, and scrolls to follow the newest sample.
 */
using CalvaBex.Messenger;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ZenreVex.Core.MotorModel;
using ZenreVex.Core.Tool;
using ZenreVex.Sensors;
using ScottPlot;
using ScottPlot.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Controls;
using Environment = System.Environment;
using ScottPlot.Plottables;
using ScottPlot.Rendering;

namespace CalvaBex.ViewModel
{
    public partial class EMGScottViewModel : Model.ViewModelBase
    {
        private EMGSensor _sensor;

        public EMGScottViewModel(string configStr)
        {
            Title = "EMG Sensors";

            // Four entries, one per channel, all off, so nothing is plotted until the view
            // switches a channel on.
            ChartEnable.Add(false);
            ChartEnable.Add(false);
            ChartEnable.Add(false);
            ChartEnable.Add(false);

            // The message value chooses between the disconnect and connect hooks for the plot
            // views.
            WeakReferenceMessenger.Default.Register<LoadLayoutFileMessenger>(this, (r, m) =>
            {
                if (m.Value)
                {
                    DisconnectPlotView();
                }
                else
                {
                    ConnectPlotView();
                }
            });

            InitializePlotModel();

            _sensor = new EMGSensor();

            // The handler is attached after Start, so only events raised from then on reach it.
            _sensor.Start(configStr);
            _sensor.DataEventHandler += Sensor_DataEventHandler;
        }

        public bool IsConnected { get; set; }

        [ObservableProperty]
        private ObservableCollection<bool> chartEnable = new ObservableCollection<bool>();

        private void SetupDataLoggers()
        {
            // Relies on ViewLoad having filled both lists with four entries each, matching
            // channels.
            for (int i = 0; i < channels; i++)
            {
                // Sets the logger's sliding view using the configured LoggerCapacity.
                ListDataLogger[i].ViewSlide(_sensor.Config.LoggerCapacity);
                ListWpfPlot[i].Plot.Axes.DateTimeTicksBottom();
                ListWpfPlot[i].Plot.Axes.AutoScaleY();

                //解决中文乱码
                string fontFamily = SkiaSharp.SKFontManager.Default.MatchCharacter('汉').FamilyName;
                ListWpfPlot[i].Plot.Font.Set(fontFamily);
                ListWpfPlot[i].Plot.Legend.FontName = fontFamily;

                //替换x坐标显示的绘图
                var renderManager = ListWpfPlot[i].Plot.RenderManager;
                // Runs before each render and replaces every bottom tick label with its time of
                // day, so 0.75 on the axis (18:00 of the base day) reads "18:00:00".
                renderManager.RenderStarting += (s, e) =>
                {
                    // 获取当前坐标轴的所有刻度
                    var ticks = e.Plot.Axes.Bottom.TickGenerator.Ticks;

                    // 为每个刻度标签重新设置文本
                    for (int j = 0; j < ticks.Length; j++)
                    {
                        // 从刻度位置（浮点数）获取原始的 DateTime 对象
                        DateTime originalTime = DateTime.FromOADate(ticks[j].Position);

                        // 将原始时间格式化为你想要的格式（例如，只显示HH:mm）
                        string customLabel = originalTime.ToString("HH:mm:ss");

                        // 使用新的文本替换原来的标签
                        ticks[j] = new Tick(ticks[j].Position, customLabel);
                    }
                };

                // 3. 为每个通道添加一个数据源
                ListDataLogger[i].LegendText = _channelNames[i]; // 设置图例文本

                ListWpfPlot[i].Plot.Legend.IsVisible = false;
                ListDataLogger[i].Color = _channelColors[i];
                ListDataLogger[i].LineWidth = 3;

                // 添加一个空数据点以确保时间轴设置
                ListDataLogger[i].Add(DateTime.Now.ToOADate(), 0);

                ListWpfPlot[i].Refresh();
            }
        }

        public void CleanUp()
        {
            IsConnected = false;
        }

        private void InitializePlotModel()
        {
            // Seeds each channel with DateTime.MinValue, so the first sample on every channel
            // always triggers a redraw.
            lastFlushTime.Add(default(DateTime));
            lastFlushTime.Add(default(DateTime));
            lastFlushTime.Add(default(DateTime));
            lastFlushTime.Add(default(DateTime));
        }

        private void AddDataPoint(DateTime time, double value, int channel)
        {
            // Every sample is stored, even when the redraw below is skipped.
            ListDataLogger[channel].Add(time.ToOADate(), value);

            // With RefreshFreq at 100, a channel redraws at most about ten times a second, however
            // fast samples arrive.
            if (DateTime.Now > lastFlushTime[channel].AddMilliseconds(_sensor.Config.RefreshFreq))
            {
                lastFlushTime[channel] = DateTime.Now;

                var endTime = time.AddSeconds(TimeForwardSeconds).ToOADate();
                // OA dates count days, so seconds are divided by 86400; with 55 and 5, the view
                // runs from 50 seconds before the sample to 5 seconds after it.
                var startTime = endTime - TimeWindowSeconds / 86400;

                ListWpfPlot[channel].Plot.Axes.SetLimitsX(startTime, endTime);
                ListWpfPlot[channel].Refresh();
            }
        }

        public void DisconnectPlotView()
        {
        }

        public void ConnectPlotView()
        {
        }

        private void Sensor_DataEventHandler(object sender, CommunicationDataEvent e)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Needs e.Data to hold at least as many values as the highest enabled channel index
            // plus one.
            if (chartEnable[0])
            {
                AddDataPoint(DateTime.Now, e.Data[0], 0);
            }

            if (chartEnable[1])
            {
                AddDataPoint(DateTime.Now, e.Data[1], 1);
            }

            if (chartEnable[2])
            {
                AddDataPoint(DateTime.Now, e.Data[2], 2);
            }

            if (chartEnable[3])
            {
                AddDataPoint(DateTime.Now, e.Data[3], 3);
            }

            foreach (var item in e.Data)
            {
                // Every value is logged whether or not its channel is plotted, each with two
                // decimals and a trailing space, so 1.236 becomes "1.24 ".
                stringBuilder.Append(item.ToString("f2") + " ");
            }

            LogHelper.Trace($"{DateTime.Now.ToLongTimeString()}");
            LogHelper.Trace($"{Title}:" + Environment.NewLine + stringBuilder.ToString());
        }

        [RelayCommand]
        private void ViewLoad(Grid grid)
        {
            // Clearing both lists and each plot means reloading the view starts with empty charts
            // and new loggers.
            ListDataLogger.Clear();
            ListWpfPlot.Clear();

            // The four controls are looked up by name; their order here fixes which chart is
            // channel 0 to 3.
            ListWpfPlot.Add(grid.GetChildObject<WpfPlot>("scottPlot1"));
            ListWpfPlot.Add(grid.GetChildObject<WpfPlot>("scottPlot2"));
            ListWpfPlot.Add(grid.GetChildObject<WpfPlot>("scottPlot3"));
            ListWpfPlot.Add(grid.GetChildObject<WpfPlot>("scottPlot4"));

            ListWpfPlot[0].Plot.Clear();
            ListWpfPlot[1].Plot.Clear();
            ListWpfPlot[2].Plot.Clear();
            ListWpfPlot[3].Plot.Clear();
            ListDataLogger.Add(ListWpfPlot[0].Plot.Add.DataLogger());
            ListDataLogger.Add(ListWpfPlot[1].Plot.Add.DataLogger());
            ListDataLogger.Add(ListWpfPlot[2].Plot.Add.DataLogger());
            ListDataLogger.Add(ListWpfPlot[3].Plot.Add.DataLogger());

            SetupDataLoggers();
        }

        /// <summary>
        /// Must match the four-entry lists, colours and names used throughout.
        /// </summary>
        const int channels = 4;
        private readonly double TimeWindowSeconds = 55; // 显示最近 TimeWindowSeconds 秒的数据
        private readonly double TimeForwardSeconds = 5;

        private ScottPlot.Color[] _channelColors = new ScottPlot.Color[]
           { ScottPlot.Colors.Blue , ScottPlot.Colors.Red , ScottPlot.Colors.Green , ScottPlot.Colors.DarkKhaki};

        private string[] _channelNames = new string[] { "通道一", "通道二", "通道三", "通道四" };

        // 存储多个数据序列
        private List<WpfPlot> ListWpfPlot = new List<WpfPlot>();

        // 存储多个序列
        private List<DataLogger> ListDataLogger = new List<DataLogger>();

        /// <summary>
        /// Each entry is this instance's last redraw time of one channel.
        /// </summary>
        private List<DateTime> lastFlushTime = new List<DateTime>();

        public override void Dispose()
        {
            // Stopping the sensor first means no more data events reach the charts during
            // teardown.
            _sensor?.Stop();
            OnClose();
            base.Dispose();
        }

        public void OnClose()
        {
            Console.WriteLine($"文档 '{this.Title}' 正在关闭，执行清理操作。");
        }
    }
}
