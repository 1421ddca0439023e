// Stand-in for the Unity engine (UnityEngine): audio clips, sources and the listener volume; nothing sounds.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Nothing sounds.</summary>
        public void Play()
        {
        }

        /// <summary>Nothing sounds.</summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public static class AudioListener
    {
        /// <summary>The master volume, 0..1.</summary>
        public static float volume = 1f;
    }
}
