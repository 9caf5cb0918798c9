/*
 * Runs a cast effect that starts hidden and, once StartTestFx shows it, moves a separate smoke
 * object to its position and activates it after timeToStartSmoke seconds. The timer and smoke flag
 * are reset both at Start and in StartTestFx, so each test run schedules the smoke once. The timer
 * only advances while this object is active.
 */
using UnityEngine;

public class fxCastSphere03 : MonoBehaviour
{
    [SerializeField]
    GameObject SmokeObject;


    [SerializeField]
    float timeToStartSmoke = 1.0f;
    float localTime;
    bool smokeStart = false;

    // Use this for initialization
    void Start()
    {
        gameObject.SetActive(false);
        if (SmokeObject != null)
            SmokeObject.SetActive(false);

        localTime = 0;
        smokeStart = false;
    }

    public void StartTestFx()
    {
        localTime = 0;
        smokeStart = false;
        if (SmokeObject != null)
            SmokeObject.SetActive(false);

        gameObject.SetActive(false);
        // The off/on toggle makes the object enabled again even if it was already active.
        gameObject.SetActive(true);
    }

    void Update()
    {
        localTime += Time.deltaTime;

        if (localTime >= timeToStartSmoke && !smokeStart)
        {
            if (SmokeObject != null)
            {
                // The smoke is placed where the effect is when the delay ends, not where it was
                // when the effect started.
                SmokeObject.transform.position = gameObject.transform.position;
                SmokeObject.SetActive(true);
            }
            smokeStart = true;
        }
    }
}
