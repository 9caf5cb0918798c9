/*
 * Plays one of the configured splines on this transform through the required SplineInterpolator.
 * When a transform is given, the spline object is moved onto it for the run and put back in the
 * OnMoveEnd callback. IsMove reports true from StartMove until that callback fires.
 */
using UnityEngine;

/// <summary>
/// Move camera via spline movement
/// </summary>
[RequireComponent(typeof(SplineInterpolator))]
public class CameraSplineMovement : MonoBehaviour
{
    public Spline[] splines;

    private SplineInterpolator _interpolator;
    private bool _isMove;
    private Transform _rootTransform;
    private Spline _currentSpline;
    private Quaternion _splineRotation = Quaternion.identity;
    private Vector3 _splinePosition = Vector3.zero;

    void Awake()
    {
        _interpolator = GetComponent<SplineInterpolator>();
        enabled = false;
    }

    public void StartMove(int splineId, Transform trans = null)
    {
        // A missing array or an out-of-range id is ignored, and IsMove stays unchanged.
        if(splines == null || splineId < 0 || splineId >= splines.Length)
        {
            return;
        }

        // save spline
        _currentSpline = splines[splineId];

        // save current rotation & move it via place transform
        _splineRotation = _currentSpline.gameObject.transform.rotation;
        // The spline object's own transform is saved so OnMoveEnd can undo the relocation below.
        _splinePosition = _currentSpline.gameObject.transform.position;
        if(trans != null)
        {
            _currentSpline.gameObject.transform.rotation = trans.rotation;
            _currentSpline.gameObject.transform.position = trans.position;
        }

        _currentSpline.PrepareInterpolator(_interpolator, this.transform);
        _interpolator.enabled = true;
        // OnMoveEnd is registered as the completion callback for a single pass in ONCE mode.
        _interpolator.StartInterpolation(OnMoveEnd, true, eWrapMode.ONCE);
        _isMove = true;
    }

    public bool IsMove()
    {
        return _isMove;
    }

    private void OnMoveEnd()
    {
        _isMove = false;
        _interpolator.enabled = false;

        // restore original rotate
        if(_currentSpline != null)
        {
            _currentSpline.gameObject.transform.rotation = _splineRotation;
            _currentSpline.gameObject.transform.position = _splinePosition;
        }
    }
}
