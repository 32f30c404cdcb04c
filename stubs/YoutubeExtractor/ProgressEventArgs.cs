// Stand-in for the YoutubeExtractor plug-in's ProgressEventArgs.
using System;

namespace YoutubeExtractor
{
    public class ProgressEventArgs : EventArgs
    {
    }
}
