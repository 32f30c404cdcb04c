// Stand-in for the YoutubeExtractor plug-in's DownloadUrlResolver: there is no YouTube here, so a video's streams are its usual resolutions, each at an address made from the video's.
using System.Collections.Generic;

namespace YoutubeExtractor
{
    public static class DownloadUrlResolver
    {
        public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl)
        {
            foreach (int resolution in new[] { 144, 240, 360, 480, 720, 1080 })
                yield return new VideoInfo { Resolution = resolution, DownloadUrl = videoUrl + "&resolution=" + resolution };
        }
    }
}
