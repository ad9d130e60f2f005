// Stand-in for UnityEngine.ParticleSystem: a one-shot effect that plays for its duration (5 seconds, the engine's default) as the frames advance; nothing is drawn.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        const float Duration = 5f;
        bool playing;
        float startTime;
        float stoppedTime;

        float Elapsed
        {
            get { return Time.time - startTime; }
        }

        public bool isPlaying
        {
            get { return playing && m_gameObject.activeInHierarchy && Elapsed < Duration; }
        }

        public float time
        {
            get { return isPlaying ? Elapsed : stoppedTime; }
            set
            {
                startTime = Time.time - value;
                stoppedTime = value;
            }
        }

        public void Play()
        {
            if (!isPlaying)
            {
                startTime = Time.time - stoppedTime;
            }
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            stoppedTime = 0f;
        }

        public void Clear()
        {
        }
    }
}
