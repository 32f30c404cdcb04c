using Universal.Patterns;

namespace LeopotamGroup.FX
{
    public sealed class SoundManager : SingletonBehaviour<SoundManager>
    {
        public float MusicVolume;
        public float SoundVolume;

        protected override void OnAwake()
        {
            MarkGlobal();
        }
    }
}
