// Stand-in for Unity's AudioSource: holds its clip, loop and volume (nothing is heard); a clip that does not loop counts as playing for the frame it started in.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        bool _playing;
        int _startFrame;

        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        public bool isPlaying { get { return _playing && (loop || Time.frameCount == _startFrame); } }

        public void Play()
        {
            _playing = clip != null;
            _startFrame = Time.frameCount;
        }

        public void Stop() { _playing = false; }
    }
}
