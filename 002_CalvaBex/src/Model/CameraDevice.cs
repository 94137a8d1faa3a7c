/*
 * Holds one DirectShow video input as CameraService finds it, copying its name and moniker.
 * ToString returns the name, so text displays show it.
 */
using AForge.Video.DirectShow;

namespace CalvaBex.Model
{
    public class CameraDevice
    {
        public string Name { get; set; }
        public string MonikerString { get; set; }
        public FilterInfo FilterInfo { get; set; }

        public CameraDevice(FilterInfo filterInfo)
        {
            FilterInfo = filterInfo;
            Name = filterInfo.Name;
            MonikerString = filterInfo.MonikerString;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
