// Stand-in for AForge.Video.DirectShow (package not served here): device listing. There is no
// DirectShow here, so the video input category lists one stand-in camera, a test-pattern
// generator (VideoCaptureDevice) named like the camera CalvaBex looks for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        /// <summary>
        /// DirectShow's video input device category.
        /// </summary>
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
            Name = StandInCameras.NameOf(monikerString);
        }

        public string Name { get; }

        public string MonikerString { get; }
    }

    public class FilterInfoCollection : IEnumerable<FilterInfo>
    {
        private readonly List<FilterInfo> _filters = new List<FilterInfo>();

        public FilterInfoCollection(Guid category)
        {
            // Real AForge enumerates the DirectShow devices on the machine. This stub always lists
            // the one fixed moniker for the video input category and gives an empty collection for
            // any other category.
            if (category == FilterCategory.VideoInputDevice)
            {
                foreach (string moniker in StandInCameras.Monikers)
                {
                    _filters.Add(new FilterInfo(moniker));
                }
            }
        }

        public int Count => _filters.Count;

        public FilterInfo this[int index] => _filters[index];

        public IEnumerator<FilterInfo> GetEnumerator() => _filters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class VideoCapabilities
    {
        internal VideoCapabilities(int width, int height, int frameRate)
        {
            FrameSize = new Size(width, height);
            AverageFrameRate = frameRate;
            MaximumFrameRate = frameRate;
        }

        public Size FrameSize { get; }

        public int AverageFrameRate { get; }

        public int MaximumFrameRate { get; }
    }

    internal static class StandInCameras
    {
        private const string Moniker = @"@device:stand-in:test-pattern";

        public static IEnumerable<string> Monikers => new[] { Moniker };

        public static string NameOf(string moniker) => moniker == Moniker ? "LRCP imx577" : null;

        public static VideoCapabilities[] CapabilitiesOf(string moniker)
        {
            if (moniker != Moniker)
            {
                return Array.Empty<VideoCapabilities>();
            }
            return new[]
            {
                new VideoCapabilities(320, 240, 30), new VideoCapabilities(640, 480, 30),
                new VideoCapabilities(800, 600, 30), new VideoCapabilities(1024, 768, 30),
                new VideoCapabilities(1280, 720, 30), new VideoCapabilities(1280, 960, 30),
                new VideoCapabilities(1600, 1200, 15), new VideoCapabilities(1920, 1080, 30),
                new VideoCapabilities(2028, 1080, 30), new VideoCapabilities(2028, 1520, 30),
                new VideoCapabilities(1920, 1080, 60), new VideoCapabilities(4056, 3040, 10),
            };
        }
    }
}
