// Stand-in for AForge.Video (package not served here): the frame event a video source raises.
using System;
using System.Drawing;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        /// <summary>
        /// Valid only while the handlers run: the source disposes it afterwards, so a handler
        /// that keeps it must clone it.
        /// </summary>
        public Bitmap Frame { get; }
    }
}
