// Stand-in for the YoutubeExtractor plug-in's DownloadUrlResolver: there is no YouTube here, so it finds no streams.
using System.Collections.Generic;

namespace YoutubeExtractor
{
    public static class DownloadUrlResolver
    {
        public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl)
        {
            return new VideoInfo[0];
        }
    }
}
