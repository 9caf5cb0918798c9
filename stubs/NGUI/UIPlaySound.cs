// Stand-in for NGUI 3 (Tasharen), locally extended (switchSounds): UIPlaySound, plays a clip when its object
// is clicked or Play() is called. Nothing is heard.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;

    [Range(0f, 1f)]
    public float volume = 1f;

    [Range(0f, 2f)]
    public float pitch = 1f;

    public bool switchSounds;

    private void OnClick()
    {
        if (enabled)
        {
            Play();
        }
    }

    /// <summary>
    /// Plays nothing, unlike NGUI, which plays the clip.
    /// </summary>
    public void Play()
    {
        if (audioClip == null)
        {
            return;
        }
    }
}
