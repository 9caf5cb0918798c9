// Stand-in for NGUI 3 (Tasharen): RealTime, frame time that ignores the time scale.
using UnityEngine;

public class RealTime : MonoBehaviour
{
    public static float deltaTime
    {
        get
        {
            return Mathf.Clamp(Time.unscaledDeltaTime, 0f, 1f);
        }
    }
}
