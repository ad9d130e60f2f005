// Stand-in for UnityEngine.AudioSource: clip, volume and playing state are kept; nothing is heard.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }

        // A clip that does not loop is over at once, as nothing is played.
        public bool isPlaying
        {
            get { return playing && loop && isActiveAndEnabled; }
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }
}
