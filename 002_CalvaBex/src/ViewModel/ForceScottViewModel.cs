/*
 * Turns force readings from a ForceSensor into per-pad line plots on a ScottPlot WPF chart, and
 * writes every reading to the trace log. The constructor starts the sensor and subscribes
 * Sensor_DataEventHandler. ViewLoad then binds the chart control in the view, and SetupDataLoggers
 * prepares the plot and seven empty dictionary slots. Each sensor event scales the readings of the
 * enabled pads and passes them to AddDataPoint. AddDataPoint creates a pad's DataLogger on first
 * use, appends the point, and at most once per RefreshFreq milliseconds slides the time axis and
 * redraws. The ChartEnable properties add or remove a pad's logger as the user toggles it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ZenreVex.Core.Tool;
using ZenreVex.Sensors;
using CalvaBex.Messenger;
using CalvaBex.Model;
using ScottPlot;
using ScottPlot.Plottables;
using ScottPlot.WPF;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Windows.Controls;

namespace CalvaBex.ViewModel
{
    public partial class ForceScottViewModel : ViewModelBase
    {
        #region ObservableProperty
        /// <summary>
        /// Each ChartEnableN flag controls chart N: its generated change hook forwards N to
        /// OnChartEnableChanged, and the sensor handler reads the field to decide whether to plot
        /// that pad.
        /// </summary>
        [ObservableProperty]
        private bool chartEnable0;
        partial void OnChartEnable0Changed(bool value)
        {
            OnChartEnableChanged(0, value);
        }
        [ObservableProperty]
        private bool chartEnable1;
        partial void OnChartEnable1Changed(bool value)
        {
            OnChartEnableChanged(1, value);
        }
        [ObservableProperty]
        private bool chartEnable2;
        partial void OnChartEnable2Changed(bool value)
        {
            OnChartEnableChanged(2, value);
        }
        [ObservableProperty]
        private bool chartEnable3;
        partial void OnChartEnable3Changed(bool value)
        {
            OnChartEnableChanged(3, value);
        }
        [ObservableProperty]
        private bool chartEnable4;
        partial void OnChartEnable4Changed(bool value)
        {
            OnChartEnableChanged(4, value);
        }
        [ObservableProperty]
        private bool chartEnable5;
        partial void OnChartEnable5Changed(bool value)
        {
            OnChartEnableChanged(5, value);
        }
        [ObservableProperty]
        private bool chartEnable6;
        partial void OnChartEnable6Changed(bool value)
        {
            OnChartEnableChanged(6, value);
        }

        private const int channels = 7;

        private ForceSensor _sensor;

        /// <summary>
        /// Enabling builds a fresh DataLogger styled from the channel arrays at the same index and
        /// stores it in the slot, so earlier points of that pad are not shown again. Disabling
        /// removes the logger currently in the slot from the plot and redraws at once.
        /// </summary>
        private void OnChartEnableChanged(int index, bool newStatus)
        {
            if (newStatus)
            {
                DataLogger dataLogger = _wpfPlot.Plot.Add.DataLogger();
                dataLogger.LegendText = _channelNames[index];
                dataLogger.LineWidth = 3;
                dataLogger.Color = _channelColors[index];
                dataLogger.ViewSlide(_sensor.Config.LoggerCapacity);
                _dataLoggerDict[index] = dataLogger;
            }
            else
            {
                _wpfPlot.Plot.Remove(_dataLoggerDict[index]);
                _wpfPlot.Refresh();
            }
        }

        #endregion

        /// <summary>
        /// 是否已经连接平台
        /// </summary>
        public bool IsConnected { get; set; } = false;

        /// <summary>
        /// Only resets IsConnected; the sensor itself is stopped in Dispose.
        /// </summary>
        public void CleanUp()
        {
            IsConnected = false;
        }

        /// <summary>
        /// Element 0 holds the time of the last redraw and starts at DateTime's default value, so
        /// the first point always triggers a redraw.
        /// </summary>
        private List<DateTime> lastFlushTime = new List< DateTime>();

        private void InitializePlotModel()
        {
            // AddDataPoint reads element 0, so this has to run before any sensor data arrives.
            lastFlushTime.Add(new DateTime());
        }

        private ScottPlot.WPF.WpfPlot _wpfPlot = new WpfPlot();
        /// <summary>
        /// Colors and names are indexed by chart number 0 to 6 and must keep one entry per chart.
        /// </summary>
        private Color[] _channelColors = [Colors.Blue, Colors.Red, Colors.Green, Colors.DarkKhaki, Colors.RosyBrown, Colors.LightPink, Colors.Black];
        private string[] _channelNames = ["左上", "左中", "左下", "后背", "右上", "右中", "右下"];
        // Dictionary to store our seven Force channels
        private Dictionary<int, DataLogger> _dataLoggerDict = new Dictionary<int, DataLogger>();

        /// <summary>
        /// Together these give a 55 second axis that ends 5 seconds after the newest point; for
        /// example, a point at 12:00:00 shows 11:59:10 to 12:00:05.
        /// </summary>
        private readonly double TimeWindowSeconds = 55; // Display window size (seconds)
        private readonly double TimeForwardSeconds = 5;
        private void AddDataPoint(DateTime time, double value, int channel)
        {

            // A null slot, left by SetupDataLoggers, means the pad has no logger yet, so one is
            // created here with the same styling as OnChartEnableChanged.
            if (_dataLoggerDict[channel] == null)
            {
                DataLogger dataLogger = _wpfPlot.Plot.Add.DataLogger();
                dataLogger.LegendText = _channelNames[channel];
                dataLogger.LineWidth = 3;
                dataLogger.Color = _channelColors[channel];
                dataLogger.ViewSlide(_sensor.Config.LoggerCapacity);
                _dataLoggerDict[channel] = dataLogger;
            }

            // X values are OLE Automation dates measured in days, which is why the axis math below
            // divides seconds by 86400.
            _dataLoggerDict[channel].Add(time.ToOADate(), value);

            // Flush the data map to make it appear
            if (DateTime.Now > lastFlushTime[0].AddMilliseconds(_sensor.Config.RefreshFreq))
            {
                // The throttle time is shared by all channels, so one redraw covers points from
                // every enabled pad.
                lastFlushTime[0] = DateTime.Now;
                // Adjust the x-axis to show the most recent data in a fixed window with space added on the right for better visualization
                double endTime = time.AddSeconds(TimeForwardSeconds).ToOADate(); // Add space after the latest data point
                double startTime = endTime - TimeWindowSeconds / 86400.0; // Convert window to days for OADate

                _wpfPlot.Plot.Axes.SetLimitsX(startTime, endTime);
                _wpfPlot.Refresh();
            }
        }

        public void DisconnectPlotView()
        {
        }

        public void ConnectPlotView()
        {
        }

        public ForceScottViewModel(string configStr)
        {
            // A true message value calls DisconnectPlotView and a false one calls ConnectPlotView.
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


            _sensor = new ForceSensor();
            _sensor.Start(configStr);
            _sensor.DataEventHandler += Sensor_DataEventHandler;
        }
        [RelayCommand]
        private void ViewLoad(Grid grid)
        {
            // Replaces the initial WpfPlot with the control named scottPlot1 inside the view's
            // grid; the plot setup must follow because it works on this control.
            _wpfPlot = ControlTools.GetChildObject<WpfPlot>(grid, "scottPlot1");
            SetupDataLoggers();
        }

        private void SetupDataLoggers()
        {
            // Setup seven DataLoggers
            _wpfPlot.Plot.Clear();
            // Fixed Y limits are set first, and AutoScaleY then recalculates them from whatever
            // data the plot holds.
            _wpfPlot.Plot.Axes.SetLimitsY(0, 55);
            _wpfPlot.Plot.Axes.DateTimeTicksBottom();
            _wpfPlot.Plot.Axes.AutoScaleY();

            // Asks SkiaSharp for a font family able to draw a Chinese character, so the Chinese
            // channel names in the legend and plot render.
            string fontFamily = SKFontManager.Default.MatchCharacter('汉').FamilyName;
            _wpfPlot.Plot.Font.Set(fontFamily);
            _wpfPlot.Plot.Legend.FontName = fontFamily;


            // Before each render, every bottom-axis tick label is rewritten in place as the
            // HH:mm:ss time of its OADate position.
            _wpfPlot.Plot.RenderManager.RenderStarting += (s, e) =>
            {
                Tick[] oldTicks = _wpfPlot.Plot.Axes.Bottom.TickGenerator.Ticks;
                for (int i = 0; i < oldTicks.Length; i++)
                {
                    DateTime date = DateTime.FromOADate(oldTicks[i].Position);
                    string newLabel = date.ToString("HH:mm:ss");
                    oldTicks[i] = new Tick(oldTicks[i].Position, newLabel);
                }
            };

            // Create DataLoggers
            _dataLoggerDict.Clear();
            // Seven null slots keyed 0 to 6 let the dictionary indexer in AddDataPoint and
            // OnChartEnableChanged find every channel; the loggers themselves are created later.
            for (int i = 0; i < channels; i++)
                _dataLoggerDict.Add(i, null);

            // Show legend
            _wpfPlot.Plot.Legend.IsVisible = true;
            _wpfPlot.Plot.ShowLegend(Alignment.UpperLeft, ScottPlot.Orientation.Vertical);


            _wpfPlot.Refresh();
        }

        private void Sensor_DataEventHandler(object? sender, ZenreVex.Core.MotorModel.CommunicationDataEvent e)
        {
            var txt = new StringBuilder();
            // Every plotted reading is multiplied by this fixed factor, while the logged values
            // stay unscaled.
            var factor = 0.0007629510948348211;

            // 检查每个 CheckBox 是否被选中，并相应地处理 e.Data
            if (chartEnable0)
            {
                // Data indexes 1 to 7 map to charts 0 to 6; index 0 is never plotted but is still
                // logged below.
                AddDataPoint(DateTime.Now, e.Data[1]* factor, 0); // 例如，处理通道1
            }

            if (chartEnable1)
            {
                AddDataPoint(DateTime.Now, e.Data[2] * factor, 1); // 例如，处理通道2
            }

            if (chartEnable2)
            {
                AddDataPoint(DateTime.Now, e.Data[3] * factor, 2);
            }
            if (chartEnable3)
            {
                AddDataPoint(DateTime.Now, e.Data[4] * factor, 3);
            }
            if (chartEnable4)
            {
                AddDataPoint(DateTime.Now, e.Data[5] * factor, 4);
            }
            if (chartEnable5)
            {
                AddDataPoint(DateTime.Now, e.Data[6] * factor, 5);
            }
            if (chartEnable6)
            {
                AddDataPoint(DateTime.Now, e.Data[7] * factor, 6);
            }
            // Every element of e.Data is logged with two decimals, whether or not its pad is
            // enabled.
            foreach (var item in e.Data)
            {
                txt.Append(item.ToString("f2")+ " ");
            }
            LogHelper.Trace(DateTime.Now.ToString());
            LogHelper.Trace(Title+":" + Environment.NewLine + txt.ToString());
        }

        /// <summary>
        /// Stops the sensor started in the constructor, then runs the base class disposal.
        /// </summary>
        public override void Dispose()
        {
            _sensor?.Stop();
            base.Dispose();
        }
    }
}
