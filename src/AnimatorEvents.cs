/*
 * Calls a named method on a target through SendMessage when an Animator layer is in a given state
 * and has passed a fraction of it, at most once per loop of that state. Update polls every event
 * each frame and does nothing until both the animator and the target are set. SetAnimator also
 * clears the fired marks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimatorEvents : MonoBehaviour
{
    [Serializable]
    public class AnimatorEvent
    {
        public string stateName;
        public int layer;
        [Range(0f, 1f)]
        public float normalizedTime;
        public string functionName;

        /// <summary>
        /// Loop index in which the event last fired, -1 for none; leaving the state resets it, so
        /// re-entering fires again.
        /// </summary>
        [NonSerialized]
        public int firedLoop = -1;
    }

    public List<AnimatorEvent> events = new List<AnimatorEvent>();

    private Animator _animator;
    private Transform _target;

    public void SetAnimator(Animator animator)
    {
        _animator = animator;
        ResetEvents();
    }

    public void SetTarget(Transform target)
    {
        _target = target;
    }

    public void ResetEvents()
    {
        foreach (AnimatorEvent animatorEvent in events)
        {
            animatorEvent.firedLoop = -1;
        }
    }

    void Update()
    {
        if (_animator == null || _target == null || events == null)
        {
            return;
        }

        foreach (AnimatorEvent animatorEvent in events)
        {
            if (string.IsNullOrEmpty(animatorEvent.functionName) || animatorEvent.layer >= _animator.layerCount)
            {
                continue;
            }

            AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(animatorEvent.layer);
            if (state.nameHash != Animator.StringToHash(animatorEvent.stateName))
            {
                animatorEvent.firedLoop = -1;
                continue;
            }

            // normalizedTime 2.3 gives loop 2 and fraction 0.3, so an event at 0.25 fires once in
            // loop 2 and not again until loop 3.
            int loop = Mathf.FloorToInt(state.normalizedTime);
            float time = state.normalizedTime - loop;
            if (loop != animatorEvent.firedLoop && time >= animatorEvent.normalizedTime)
            {
                animatorEvent.firedLoop = loop;
                _target.SendMessage(animatorEvent.functionName, null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
