/*
 * One camera frame as CameraService raises it: the crosshair bitmap, its WPF copy, and the time
 * the frame was received.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace CalvaBex.Model
{
    public class CaptureFrame
    {
        public Bitmap Bitmap { get; set; }
        public BitmapSource BitmapSource { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
