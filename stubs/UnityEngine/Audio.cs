// Stand-in for the Unity engine (UnityEngine): audio sources and clips (state only, no sound).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length
        {
            // This is always 0 here, whereas Unity gives the clip's duration in seconds.
            get { return 0f; }
        }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float sourceVolume = 1f;
        float sourcePitch = 1f;
        float sourceMinDistance = 1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public float volume
        {
            get { return sourceVolume; }
            set { sourceVolume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return sourcePitch; }
            set { sourcePitch = value; }
        }

        public float minDistance
        {
            get { return sourceMinDistance; }
            set { sourceMinDistance = value; }
        }

        public bool isPlaying
        {
            get { return playing && isActiveAndEnabled; }
        }

        public void Play()
        {
            playing = clip != null;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }
}
