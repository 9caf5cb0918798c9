/*
 * Plays one clip of the attached Animation by hand. PlayAnimation picks the state at the given
 * enumeration index and enables it. Update then advances its normalized time from
 * RealTime.deltaTime each frame, and disables it once the clip length is reached.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationPlayer : MonoBehaviour
{
    public bool isPlaying = false;
    private float _accumTime;
    private AnimationState _state;

    private void Update()
    {
        if (!isPlaying)
        {
            return;
        }

        _accumTime += RealTime.deltaTime;
        _state.normalizedTime = _accumTime / _state.length;
        if (_accumTime >= _state.length)
        {
            _state.enabled = false;
            isPlaying = false;
        }
    }

    public void PlayAnimation(int index = 0)
    {
        // A missing Animation or an out-of-range index returns early and leaves the current state
        // and isPlaying unchanged.
        if (animation == null || index < 0 || index >= animation.GetClipCount())
        {
            return;
        }
        _accumTime = 0;
        int counter = 0;
        foreach (AnimationState state in animation)
        {
            if (counter == index)
            {
                _state = state;
                break;
            }
            counter++;
        }
        _state.weight = 1;
        _state.blendMode = AnimationBlendMode.Blend;
        _state.wrapMode = WrapMode.Once;
        _state.normalizedTime = 0;
        _state.enabled = true;
        isPlaying = true;
    }
}
