/*
 * Shows live frames from one chosen camera, lets the user pick its resolution, and saves the
 * current frame to an image file. The camera service does the capture and raises frame and
 * frame-rate events, which this view model copies into bound properties. The constructor lists
 * devices, and RefreshCameras sets a default resolution index, which restarts capture through the
 * index change handler. The position in the resolution list is the index passed to the service, so
 * the list must keep the device's capability order.
 */
using AForge.Video.DirectShow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using CalvaBex.Model;
using CalvaBex.Services;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;

namespace CalvaBex.ViewModel
{
    public partial class CameraViewModel : Model.ViewModelBase
    {
        /// <summary>
        /// Only a device with exactly this name becomes the selected camera.
        /// </summary>
        private const string cameraName = "LRCP imx577";

        private readonly ICameraService _cameraService;

        [ObservableProperty]
        private CameraDevice _selectedCamera;

        [ObservableProperty]
        private int _selectedResolutionIndex;

        [ObservableProperty]
        private string _statusMessage;

        [ObservableProperty]
        private double _currentFps;

        [ObservableProperty]
        private BitmapSource _currentFrame;

        [ObservableProperty]
        private bool canStartCapture;

        [ObservableProperty]
        private bool canStopCapture;

        /// <summary>
        /// Built in the same order as the device's VideoCapabilities, so a position here is the
        /// capability index that StartCapture passes on.
        /// </summary>
        public ObservableCollection<string> AvailableResolutions { get; } = new ObservableCollection<string>();

        public CameraViewModel()
        {
            Title = "Camera";
            _cameraService = new CameraService();
            AvailableCameras = new ObservableCollection<CameraDevice>();
            _cameraService.NewFrameReceived += OnNewFrameReceived;
            _cameraService.FpsUpdated += OnFpsUpdated;

            StatusMessage = "就绪";

            // 加载摄像头设备
            RefreshCameras();
            // Runs after RefreshCameras, which may already have restarted capture by setting the
            // resolution index.
            StartCapture();
        }

        public ObservableCollection<CameraDevice> AvailableCameras { get; }

        /// <summary>
        /// A new resolution only takes effect when capture starts again, so capture is stopped, the
        /// thread waits one second, then capture restarts with the new index.
        /// </summary>
        partial void OnSelectedResolutionIndexChanged(int value)
        {
            StopCapture();
            Thread.Sleep(1000);
            StartCapture();
        }

        /// <summary>
        /// Picks the encoder from the extension, ignoring case; an unknown one such as "shot.tiff"
        /// falls back to JPEG while the file keeps its given name.
        /// </summary>
        private BitmapEncoder GetEncoder(string fileName)
        {
            string extension = Path.GetExtension(fileName).ToLower();
            return extension switch
            {
                ".jpg" or ".jpeg" => new JpegBitmapEncoder(),
                ".png" => new PngBitmapEncoder(),
                ".bmp" => new BmpBitmapEncoder(),
                _ => new JpegBitmapEncoder(),
            };
        }

        private void OnNewFrameReceived(object sender, CaptureFrame frame)
        {
            CurrentFrame = frame.BitmapSource;
        }

        private void OnFpsUpdated(object sender, double fps)
        {
            CurrentFps = fps;
        }

        public override void Dispose()
        {
            StopCapture();
            base.Dispose();
        }

        [RelayCommand]
        private void RefreshCameras()
        {
            AvailableCameras.Clear();

            var cameraDevices = _cameraService.GetAvailableCameras();
            foreach (var camera in cameraDevices)
            {
                // The match is case-sensitive, so a name with "IMX" only in capitals is left out.
                if (camera.Name.Contains("imx"))
                {
                    AvailableCameras.Add(camera);
                }
            }

            // FirstOrDefault gives null when no listed device has the exact name, even if other
            // matching devices were found; capture then cannot start and the resolution list is
            // cleared.
            SelectedCamera = AvailableCameras.Where(o => o.Name == cameraName).FirstOrDefault();
            StatusMessage = AvailableCameras.Any() ? "发现摄像头设备" : "未发现摄像头设备";
            // The command flags depend on both the selection and the service state.
            CanStartCapture = SelectedCamera != null && !_cameraService.IsCapturing;
            CanStopCapture = _cameraService.IsCapturing;

            if (SelectedCamera != null)
            {
                FilterInfoCollection filterInfoCollection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                VideoCaptureDevice videoCaptureDevice = new VideoCaptureDevice(SelectedCamera.MonikerString);

                AvailableResolutions.Clear();
                foreach (var videoCapabilities in videoCaptureDevice.VideoCapabilities)
                {
                    AvailableResolutions.Add($"Resolution: {videoCapabilities.FrameSize.Width}x{videoCapabilities.FrameSize.Height}  FPS:{videoCapabilities.MaximumFrameRate}");
                }

                // 默认分辨率
                SelectedResolutionIndex = 10;
            }
            else
            {
                AvailableResolutions.Clear();
            }
        }

        [RelayCommand]
        private void StartCapture()
        {
            // Without a selected camera the command does nothing and leaves the status as it was.
            if (SelectedCamera == null) return;

            try
            {
                _cameraService.StartCapture(SelectedCamera, _selectedResolutionIndex);
                StatusMessage = "采集中...";
                CanStartCapture = false;
                CanStopCapture = true;
            }
            catch (Exception ex)
            {
                // A failed start leaves both command flags as they were.
                StatusMessage = $"启动失败: {ex.Message}";
            }
        }

        [RelayCommand]
        private void StopCapture()
        {
            _cameraService.StopCapture();
            StatusMessage = "已停止";
            // Clearing the frame blanks the preview; no further frames arrive after the service
            // stops.
            CurrentFrame = null;
            CanStartCapture = true;
            CanStopCapture = false;
        }

        [RelayCommand]
        private void CaptureImage()
        {
            // Saving needs a running capture and a frame already shown, because the frame being
            // encoded comes from the live stream.
            if (!_cameraService.IsCapturing || CurrentFrame == null) return;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "JPEG图像|*.jpg|PNG图像|*.png|BMP图像|*.bmp",
                Title = "保存捕获的图像",
                FileName = $"capture_{DateTime.Now:yyyyMMdd_HHmmss}"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                var encoder = GetEncoder(saveFileDialog.FileName);
                using (var fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                {
                    // The frame shown at the moment of saving is encoded, not one taken when the
                    // dialog opened.
                    encoder.Frames.Add(BitmapFrame.Create(_currentFrame));
                    encoder.Save(fileStream);
                }

                StatusMessage = $"图像已保存: {saveFileDialog.FileName}";
            }
        }
    }
}
