/*
 * Declares a camera contract in which a CameraDevice from GetAvailableCameras is passed to
 * StartCapture, and frames and rate changes arrive through the two events.
 */
using CalvaBex.Model;
using System;
using System.Collections.Generic;

namespace CalvaBex.Services
{
    public interface ICameraService
    {
        IList<CameraDevice> GetAvailableCameras();

        event EventHandler<CaptureFrame>? NewFrameReceived;
        event EventHandler<double>? FpsUpdated;

        void StartCapture(CameraDevice device, int capabilityIndex);
        void StopCapture();
        void CaptureImage(string filePath);

        double CurrentFps { get; }
        bool IsCapturing { get; }
    }
}
