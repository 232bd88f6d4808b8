// Stand-in for the Unity engine: AudioSource, AudioListener, AudioClip (plain: nothing is played).
namespace UnityEngine
{
    public sealed class AudioClip : Object { }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        public void Play() { }
    }
}
