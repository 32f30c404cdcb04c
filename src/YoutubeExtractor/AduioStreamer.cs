/*
 * Holds a VideoInfo and exposes streaming events. Execute only raises StreamStarted, with this
 * object as sender and empty arguments, and only when a handler is attached.
 */
using System;

namespace YoutubeExtractor
{
    public class AduioStreamer
    {
        public event EventHandler<ProgressEventArgs> StreamPositionChanged;
        public event EventHandler StreamStarted;

        public int DownloadSize { get; private set; }
        public VideoInfo Video { get; private set; }

        public AduioStreamer(VideoInfo video)
        {
            Video = video;
        }

        public void Execute()
        {
            if (StreamStarted != null)
                StreamStarted(this, EventArgs.Empty);
        }
    }
}
