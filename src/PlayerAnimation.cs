/*
 * Wraps the legacy Animation component of the assigned object so callers can play, query and stop
 * clips without null checks.
 */
using UnityEngine;

public class PlayerAnimation : MonoBehaviour
{

    public GameObject obj;

    private Animation _animation;

    void Awake()
    {
        _animation = obj.animation;
        this.enabled = false;
    }

    public void Play(string name)
    {

        // Clip names the Animation does not hold are ignored rather than passed to Play.
        if (_animation == null || _animation.GetClip(name) == null) return;
     
            _animation.Play(name);
    }

    public bool IsPlaying()
    {
        if (_animation == null) return false;
        return _animation.isPlaying;
    }

    public void Stop()
    {
        if (_animation == null) return;
        _animation.Stop();
    }
}
