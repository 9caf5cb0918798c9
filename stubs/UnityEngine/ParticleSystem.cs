// Stand-in for the Unity engine (UnityEngine): ParticleSystem (state only, no particles).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing;
        float systemDuration = 5f;
        bool looping = true;
        float rate = 10f;
        Color colour = Color.white;
        float lifetime = 5f;
        float size = 1f;

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public bool isStopped
        {
            // This stays false after Play until Stop is called, whereas Unity stops a non-looping
            // system by itself once its particles are gone.
            get { return !playing; }
        }

        public float duration
        {
            get { return systemDuration; }
        }

        public bool loop
        {
            get { return looping; }
            set { looping = value; }
        }

        public float emissionRate
        {
            get { return rate; }
            set { rate = value; }
        }

        public Color startColor
        {
            get { return colour; }
            set { colour = value; }
        }

        public float startLifetime
        {
            get { return lifetime; }
            set { lifetime = value; }
        }

        public float startSize
        {
            get { return size; }
            set { size = value; }
        }
    }
}
