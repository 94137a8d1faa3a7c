// Stand-in for AForge.Video.DirectShow's VideoCaptureDevice (package not served here): a video
// source that, once started, draws a test pattern (moving bar and time stamp) at the chosen
// capability's size and rate on a background thread and raises NewFrame for each frame, until
// SignalToStop.
using System;
using System.Drawing;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public class VideoCaptureDevice
    {
        private readonly string _moniker;
        private Thread _thread;
        private volatile bool _stopRequested;

        public VideoCaptureDevice(string deviceMoniker)
        {
            _moniker = deviceMoniker;
            VideoCapabilities = StandInCameras.CapabilitiesOf(deviceMoniker);
        }

        public event NewFrameEventHandler NewFrame;

        public VideoCapabilities[] VideoCapabilities { get; }

        /// <summary>
        /// The size and rate frames are made at; null takes the first capability.
        /// </summary>
        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning => _thread != null && _thread.IsAlive;

        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            var capability = VideoResolution ?? (VideoCapabilities.Length > 0 ? VideoCapabilities[0] : null);
            if (capability == null)
            {
                throw new InvalidOperationException($"No video device for moniker {_moniker}.");
            }
            _stopRequested = false;
            _thread = new Thread(() => Run(capability)) { IsBackground = true, Name = "stand-in camera" };
            _thread.Start();
        }

        public void SignalToStop()
        {
            _stopRequested = true;
        }

        private void Run(VideoCapabilities capability)
        {
            int period = 1000 / Math.Max(1, capability.AverageFrameRate);
            int width = capability.FrameSize.Width;
            int height = capability.FrameSize.Height;
            for (long frameNumber = 0; !_stopRequested; frameNumber++)
            {
                using (var frame = new Bitmap(width, height))
                {
                    using (var graphics = Graphics.FromImage(frame))
                    using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(8, height / 20)))
                    {
                        graphics.Clear(Color.DimGray);
                        int barX = (int)(frameNumber * 8 % width);
                        graphics.FillRectangle(Brushes.SteelBlue, barX, 0, Math.Max(4, width / 20), height);
                        graphics.DrawString($"{DateTime.Now:HH:mm:ss.fff}  #{frameNumber}", font, Brushes.White, 10, 10);
                    }
                    NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                }
                Thread.Sleep(period);
            }
        }
    }
}
