// Stand-in for the YoutubeExtractor plug-in's VideoInfo.
namespace YoutubeExtractor
{
    public class VideoInfo
    {
    }
}
