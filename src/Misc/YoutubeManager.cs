using System.Collections;
using System.Linq;
using UnityEngine;
using Universal.Patterns;
using YoutubeExtractor;

namespace Misc
{
    // Plays a YouTube video full-screen, from the stream YoutubeExtractor finds at the asked resolution.
    public class YoutubeManager : SingletonBehaviour<YoutubeManager>
    {
        const string WatchUrl = "https://www.youtube.com/watch?v=";

        public bool IsVideoPlaying { get; private set; }

        public void PlayVideo(string videoId, int quality)
        {
            VideoInfo video = DownloadUrlResolver.GetDownloadUrls(WatchUrl + videoId).FirstOrDefault(v => v.Resolution == quality);
            if (video == null)
            {
                Debug.Log("No " + quality + "p stream for the video \"" + videoId + "\"");
                return;
            }
            StartCoroutine(Play(video.DownloadUrl));
        }

        // The app pauses while the movie plays, and goes on with the next frame.
        IEnumerator Play(string url)
        {
            IsVideoPlaying = true;
            Handheld.PlayFullScreenMovie(url);
            yield return null;
            IsVideoPlaying = false;
        }
    }
}
