/*
 * Shakes this object's camera around the position captured by Shake, with a random offset whose
 * radius shrinks linearly from intensity to zero over the duration. The component disables itself
 * when done, and IsEnd reports that disabled state to callers.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public float intensity = 0.3f;

    private float _duration;
    private float _timer;
    private Vector3 _originPosition;
    private Quaternion _originRotation;
    
	#region Unity events
    void Awake()
    {
        enabled = false;
        _duration = 0;
        _timer = 0;
    }

    void Update()
    {
        if(_timer <= 0)
        {
            enabled = false;
            return;
        }
        else
        {
            _timer -= Time.deltaTime;
        }
        Transform tr = camera.transform;
        if(_timer > 0)
        {
            // Example: with an intensity of 0.3, a 1 s duration and 0.5 s left, the radius is
            // 0.15.
            float current = intensity * (_timer / _duration);
            tr.position = _originPosition + Random.insideUnitSphere * current;
        }
        else
        {
            // The final frame restores the saved position and rotation exactly.
            tr.position = _originPosition;
            tr.rotation = _originRotation;
            enabled = false;
            _timer = 0;
            _duration = 0;
        }
    }
	#endregion

    public void Shake(float duration)
    {
        _timer = duration;
        _duration = duration;
        Transform tr = camera.transform;
        _originPosition = tr.position;
        _originRotation = tr.rotation;
        enabled = true;
    }

    public bool IsEnd()
    {
		return !enabled;
    }
}
