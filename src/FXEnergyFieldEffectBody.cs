/*
 * Drives the same frame-counted alpha cycle on a skinned mesh's material: wait, fade in, hold,
 * fade out, and repeat without end. animationValue counts down one per Update in every state, and
 * reaching zero switches to the next state and draws a new random length. The two optional
 * particle systems play for the fade-in and hold, and stop as the fade-out starts. There is no
 * lifetime limit, so the loop runs while the component is enabled.
 */
using UnityEngine;

public class FXEnergyFieldEffectBody : MonoBehaviour
{
    [SerializeField]
    int delay_min;
    [SerializeField]
    int delay_max;
    [SerializeField]
    int show_time_min;
    [SerializeField]
    int show_time_max;
    [SerializeField]
    int enable_time_min;
    [SerializeField]
    int enable_time_max;
    [SerializeField]
    float target_alpha_min;
    [SerializeField]
    float target_alpha_max;

    [SerializeField]
    string alphaParamName;

    [SerializeField]
    ParticleSystem particleNameFirst;
    [SerializeField]
    ParticleSystem particleNameSecond;

    Material m;
    AnimationState state = AnimationState.delay;
    float animationValue;
    float target_alpha;
    float alphaStep;

    enum AnimationState
    {
        delay,
        showing,
        playing,
        hiding,
    }

    // Use this for initialization
    new void Start()
    {
        // Only a SkinnedMeshRenderer on this object is looked up; its material instance holds the
        // alpha parameter.
        var tempRenderer = GetComponent<SkinnedMeshRenderer>();
        if (tempRenderer != null)
        {
            m = tempRenderer.material;
        }

        // The int overload of Random.Range excludes delay_max, so the wait is delay_min to
        // delay_max-1 frames.
        animationValue = Random.Range(delay_min, delay_max);
        m.SetFloat(alphaParamName, 0.0f);
    }

    // Update is called once per frame
    void Update()
    {
        switch (state)
        {
            case AnimationState.delay:
                {
                    if (animationValue > 0.0f)
                    {
                        animationValue--;
                    }
                    else
                    {
                        state = AnimationState.showing;
                        animationValue = Random.Range(show_time_min, show_time_max);
                        target_alpha = Random.Range(target_alpha_min, target_alpha_max);
                        // This step spreads the chosen alpha over the fade-in frames, e.g. 0.5
                        // over 25 frames gives 0.02 per frame.
                        alphaStep = target_alpha / animationValue;

                        if (particleNameFirst != null)
                        {
                            particleNameFirst.Play();
                        }
                        if (particleNameSecond != null)
                        {
                            particleNameSecond.Play();
                        }
                    }
                }
                break;
            case AnimationState.showing:
                {
                    if (animationValue > 0.0f)
                    {
                        // Adding to the value read from the material lets the alpha build up frame
                        // by frame.
                        m.SetFloat(alphaParamName, m.GetFloat(alphaParamName) + alphaStep);
                        animationValue--;
                    }
                    else
                    {
                        state = AnimationState.playing;
                        animationValue = Random.Range(enable_time_min, enable_time_max);
                    }
                }
                break;
            case AnimationState.playing:
                {
                    if (animationValue > 0.0f)
                    {
                        animationValue--;
                    }
                    else
                    {
                        state = AnimationState.hiding;
                        animationValue = Random.Range(show_time_min, show_time_max);
                        // The step comes from the current alpha, so the fade-out ends at zero
                        // whatever value the fade-in reached.
                        alphaStep = m.GetFloat(alphaParamName) / animationValue;

                        if (particleNameFirst != null)
                        {
                            particleNameFirst.Stop();
                        }
                        if (particleNameSecond != null)
                        {
                            particleNameSecond.Stop();
                        }
                    }
                }
                break;
            case AnimationState.hiding:
                {
                    if (animationValue > 0.0f)
                    {
                        m.SetFloat(alphaParamName, m.GetFloat(alphaParamName) - alphaStep);
                        animationValue--;
                    }
                    else
                    {
                        // Returning to delay closes the loop, and the next pass draws a fresh
                        // wait.
                        state = AnimationState.delay;
                        animationValue = Random.Range(delay_min, delay_max);
                    }
                }
                break;
        }
    }
}
