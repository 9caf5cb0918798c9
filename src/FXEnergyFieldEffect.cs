/*
 * Fades a material's alpha in and out in a repeating frame-counted cycle: wait, fade in, hold,
 * fade out, then wait again. Each Update counts animationValue down by one, so every duration is
 * in frames, not seconds. Two optional particle systems start when the fade-in begins and stop
 * when the fade-out begins. Unless NotUseLifeTime is set, a lifetime counter also runs down each
 * frame. When it runs out, the effect parks in the death state, where nothing changes until
 * RessetFXligth restarts the cycle.
 */
using UnityEngine;

public class FXEnergyFieldEffect : MonoBehaviour
{
    [SerializeField]
    bool NotUseLifeTime;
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

    [SerializeField]
    float LifeTime;
    /// <summary>
    /// Frames remaining before the effect may die; reloaded from LifeTime by Start and
    /// RessetFXligth.
    /// </summary>
    float LifeTimeCount;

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
        death,
    }

    // Use this for initialization
    new void Start()
    {
        var tempRenderer = GetComponent<Renderer>();
        LifeTimeCount = LifeTime;

        if (tempRenderer != null)
        {
            m = tempRenderer.material;
        }

        // Integer Random.Range excludes its max, so the first wait lasts delay_min to delay_max-1
        // frames.
        animationValue = UnityEngine.Random.Range(delay_min, delay_max);
        // Starting at zero alpha makes the first fade-in rise from fully transparent.
        m.SetFloat(alphaParamName, 0.0f);
    }
    /// <summary>
    /// Restarts from the delay state with a new random wait and a full lifetime; this is the only
    /// way out of death.
    /// </summary>
    public void RessetFXligth()
    {
        LifeTimeCount = LifeTime;
        state = AnimationState.delay;
        animationValue = UnityEngine.Random.Range(delay_min, delay_max);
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
                        animationValue = UnityEngine.Random.Range(show_time_min, show_time_max);
                        target_alpha = UnityEngine.Random.Range(target_alpha_min, target_alpha_max);
                        // This is the per-frame increment that reaches target_alpha after
                        // animationValue frames, e.g. target 0.6 over 30 frames adds 0.02 per
                        // frame.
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
                        // Alpha is read back from the material each frame, so the steps accumulate
                        // on whatever value it currently holds.
                        m.SetFloat(alphaParamName, m.GetFloat(alphaParamName) + alphaStep);
                        animationValue--;
                    }
                    else
                    {
                        state = AnimationState.playing;
                        animationValue = UnityEngine.Random.Range(enable_time_min, enable_time_max);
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
                        animationValue = UnityEngine.Random.Range(show_time_min, show_time_max);
                        // Dividing the alpha actually reached, rather than target_alpha, makes the
                        // fade-out land at zero after the chosen number of frames.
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
                        state = AnimationState.delay;
                        animationValue = UnityEngine.Random.Range(delay_min, delay_max);
                    }
                }
                break;
            case AnimationState.death:
                {

                }
                break;
        }

        if (!NotUseLifeTime)
        {
            LifeTimeCount--;

            // Death is entered only from delay, so a visible fade cycle always finishes before the
            // effect stops at low alpha.
            if (LifeTimeCount <= 0.0f && state == AnimationState.delay)
            {
                LifeTimeCount = 0.0f;
                state = AnimationState.death;
            }
        }
    }
}
