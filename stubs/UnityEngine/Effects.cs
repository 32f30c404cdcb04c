// Stand-in for Unity's particle systems and audio clips: plain holders (nothing is played).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool loop = true;
    }

    public class AudioClip : Object { }
}
