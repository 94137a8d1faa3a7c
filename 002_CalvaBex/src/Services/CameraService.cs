/*
 * Wraps a DirectShow video device. StartCapture opens a device by its moniker, and every frame the
 * driver delivers goes through OnNewFrame. That handler updates a frame-rate figure once per
 * second, draws a red centre crosshair on a copy of the frame, and then, on the UI thread,
 * converts the copy to a BitmapSource and raises NewFrameReceived. Only one device is open at a
 * time: starting again stops the previous one first. The stopwatch and the frame counter are
 * shared between the start and stop calls and the frame handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using AForge.Video;
using AForge.Video.DirectShow;
using CalvaBex.Converters;
using CalvaBex.Model;

namespace CalvaBex.Services
{
public class CameraService : ICameraService
{
    private VideoCaptureDevice _videoSource;
    private readonly Stopwatch _frameStopwatch;
    private int _frameCount;
    private double _currentFps;
    private Bitmap _currentFrame;

    public event EventHandler<CaptureFrame> NewFrameReceived;
    public event EventHandler<double> FpsUpdated;

    public double CurrentFps => _currentFps;
    public bool IsCapturing => _videoSource?.IsRunning ?? false;

    public CameraService()
    {
        _frameStopwatch = new Stopwatch();
    }

    public IList<CameraDevice> GetAvailableCameras()
    {
        var cameras = new List<CameraDevice>();
        var devices = new FilterInfoCollection(FilterCategory.VideoInputDevice);

        foreach (FilterInfo device in devices)
        {
            cameras.Add(new CameraDevice(device));
        }

        return cameras;
    }

    /// <summary>
    /// Looks for a capability whose average frame rate equals fps exactly. The camera must already
    /// be started, and a rate the camera does not list throws ArgumentException.
    /// </summary>
    public void SetFps(int fps)
    {
        if (_videoSource == null)
            throw new InvalidOperationException("Video source is not initialized.");

        // 获取视频源的能力列表
        var capabilitiesList = _videoSource.VideoCapabilities;

        // 在视频源的能力列表中查找与目标FPS相匹配的选项
        var matchingCapabilities = capabilitiesList.FirstOrDefault(c => c.AverageFrameRate == fps);

        if (matchingCapabilities != null)
        {
            // 理想情况下，更改FPS不涉及停止和重新启动视频源
            _videoSource.VideoResolution = matchingCapabilities;
        }
        else
        {
            throw new ArgumentException($"The specified FPS ({fps}) is not supported by the current camera.");
        }
    }


    /// <summary>
    /// An index outside the device's capability list throws before capture starts.
    /// </summary>
    public void StartCapture(CameraDevice device, int capabilityIndex)
    {
        if (device == null)
            throw new ArgumentNullException(nameof(device));

        // Stops and detaches any running device, so its frames no longer reach OnNewFrame.
        StopCapture();

        _videoSource = new VideoCaptureDevice(device.MonikerString);
        _videoSource.NewFrame += OnNewFrame;
        var videoCapability = _videoSource.VideoCapabilities[capabilityIndex];
        if (videoCapability != null)
        {
            _videoSource.VideoResolution = videoCapability;
        }
        _videoSource.Start();

        _frameStopwatch.Restart();
        _frameCount = 0;
    }

    public void StopCapture()
    {
        if (_videoSource?.IsRunning == true)
        {
            // SignalToStop asks the capture thread to end but does not wait for it. If the device
            // is not running, the source is kept and only the stopwatch stops.
            _videoSource.SignalToStop();
            _videoSource.NewFrame -= OnNewFrame;
            _videoSource = null;
        }

        _frameStopwatch.Stop();
    }

    /// <summary>
    /// Saves the last frame raised (with its crosshair) as PNG or BMP by the extension, else JPEG.
    /// </summary>
    public void CaptureImage(string filePath)
    {
        var format = System.IO.Path.GetExtension(filePath).ToLower() switch
        {
            ".png" => ImageFormat.Png,
            ".bmp" => ImageFormat.Bmp,
            _ => ImageFormat.Jpeg,
        };
        _currentFrame.Save(filePath, format);
    }

    /// <summary>
    /// Runs on the capture thread, once for every frame.
    /// </summary>
    private void OnNewFrame(object sender, NewFrameEventArgs eventArgs)
    {
        _frameCount++;

        // 每秒更新一次 FPS
        if (_frameStopwatch.ElapsedMilliseconds >= 1000)
        {
            _currentFps = (_frameCount * 1000.0) / _frameStopwatch.ElapsedMilliseconds;
            _frameCount = 0;
            _frameStopwatch.Restart();

            FpsUpdated?.Invoke(this, _currentFps);
        }

        var captureFrame = new CaptureFrame
        {
            // 克隆Bitmap并绘制自定义十字
            Bitmap = DrawCustomCrosshair(eventArgs.Frame, Color.Red, 10f, DashStyle.Solid, false),
            Timestamp = DateTime.Now
        };

        // Invoke blocks the capture thread until the UI thread has converted the frame and all
        // subscribers have returned.
        Application.Current.Dispatcher.Invoke(() =>
        {
            captureFrame.BitmapSource = BitmapToBitmapSourceConverter.Convert(captureFrame.Bitmap);
            _currentFrame?.Dispose();
            _currentFrame = captureFrame.Bitmap;
            NewFrameReceived?.Invoke(this, captureFrame);
        });
    }

    /// <summary>
    /// Returns a new bitmap and leaves the input unchanged. A null input gives null.
    /// </summary>
    public static Bitmap DrawCustomCrosshair(Bitmap originalBitmap, Color lineColor, float lineWidth, DashStyle dashStyle = DashStyle.Solid, bool addCenterPoint = false)
    {
        if (originalBitmap == null) return null;

        // 首先克隆原始图像，以免修改原图
        var bitmapWithCrosshair = new Bitmap(originalBitmap);

        using (var graphics = Graphics.FromImage(bitmapWithCrosshair))
        {
            // 设置Graphics对象的质量属性
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.CompositingQuality = CompositingQuality.HighQuality;

            // 设置Pen的属性
            using var pen = new Pen(lineColor, lineWidth)
            {
                DashStyle = dashStyle,
                Alignment = PenAlignment.Center
            };

            // 计算线条绘制的位置
            int imageWidth = bitmapWithCrosshair.Width;
            int imageHeight = bitmapWithCrosshair.Height;
            // Integer halves: a 640x480 frame puts the lines at x=320 and y=240, and each line
            // spans the whole image.
            int centerX = imageWidth / 2;
            int centerY = imageHeight / 2;

            // 绘制水平线：自中心向两侧延伸
            graphics.DrawLine(pen, 0, centerY, imageWidth, centerY);

            // 绘制垂直线：自中心向上下延伸
            graphics.DrawLine(pen, centerX, 0, centerX, imageHeight);

            // 如果需要，添加中心点
            if (addCenterPoint)
            {
                // lineWidth is truncated before it is doubled. A width of 10 gives a 20-pixel dot
                // drawn from (centerX-10, centerY-10), and a width of 2.5 gives 4.
                int pointDiameter = (int)lineWidth * 2; // 中心点的直径稍大于线宽
                using var brush = new SolidBrush(lineColor);
                graphics.FillEllipse(brush, centerX - pointDiameter / 2, centerY - pointDiameter / 2, pointDiameter, pointDiameter);
            }
        }

        return bitmapWithCrosshair;
    }


    /// <summary>
    /// Stops capture and drops the device reference, even when the device was not running.
    /// </summary>
    public void Dispose()
    {
        StopCapture();
        _videoSource = null;
    }
}

}
