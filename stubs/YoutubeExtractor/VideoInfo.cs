// Stand-in for the YoutubeExtractor plug-in's VideoInfo: a stream of a video, its resolution and address.
namespace YoutubeExtractor
{
    public class VideoInfo
    {
        public int Resolution { get; set; }
        public string DownloadUrl { get; set; }
    }
}
