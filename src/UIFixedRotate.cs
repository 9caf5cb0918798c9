/*
 * Turns objectToRotate about its Y axis while the user drags horizontally, then snaps it to a
 * multiple of angleStep using a SmoothMovement that Update advances each frame. A snap starts once
 * the drag passes maxDragAngle or when the press is released. While it runs, presses and drags are
 * ignored, and _ignoreDrag blocks further dragging until the next release or drag-over. Enabling
 * or disabling resets the local rotation to identity.
 */
using UnityEngine;

/// <summary>
/// Rotate to fixed angle on drag event.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class UIFixedRotate : MonoBehaviour 
{	
    public Transform objectToRotate;
	private bool _isUpdating;
	private bool _ignoreDrag;
	private bool _allIgnoreDrag;
	private float _angleAmount;
    public float angleStep = 180f;
    public float maxDragAngle = 10f;
    public float rotationTime = 0.15f;
    private SmoothMovement _rotator = new SmoothMovement();

	/// <summary>
	/// In case of scroll don't need OnClick() reaction.
	/// </summary>
	private bool _rotateOnClick = true;

	public void Awake ()
    {
        _isUpdating = false;
    }

    public void OnEnable()
    {
        if (objectToRotate == null) 
        {
            objectToRotate = transform;
        }
        objectToRotate.localRotation = Quaternion.identity;
    }
    
    public void OnDisable()
    {
        OnEnable();
    }

    public void RotateToStart()
    {
        if (!enabled || objectToRotate == null)
        {
            return;
        }

        Quaternion endRotation = Quaternion.Euler(new Vector3(0f,  0f, 0f));
        _rotator.Prepare(objectToRotate, objectToRotate.localPosition, endRotation, rotationTime, true, true);
        _isUpdating = true;
        _ignoreDrag = true;
    }

    public void SetRotateOnClick(bool val)
    {
        _rotateOnClick = val;
    }
    
    public void Update()
	{
        if (!_isUpdating)
        {
            return;
        }

        _isUpdating = _rotator.Update();
	}

	public void OnPress(bool isPressed)
	{
        if (!enabled || _rotator.IsMove())
        {
            return;
        }

		if (isPressed)
        {
            _angleAmount = 0f;
        }
		else if (!_ignoreDrag)
		{
		    // A plain click leaves _angleAmount at zero and passes the positive hint 0.9, so with
		    // _rotateOnClick set the object turns one full step.
		    if (_rotateOnClick || _angleAmount != 0.0f)
		    {
			    RotateToNearest(0.9f);
		    }
		}
        // This is cleared on every handled press or release so the next gesture can drag again.
        _ignoreDrag = false;        
	}

    public void OnDrag(Vector2 delta)
	{
        if (!enabled || _allIgnoreDrag)
        {
            return;
        }

        if (delta.x == 0f || _ignoreDrag || _rotator.IsMove())
			return;

		// A drag across the whole screen width is -360 degrees; on a 1080-pixel screen, delta.x 30
		// gives -10.
		float angle = -360f * delta.x / Screen.width;
		Vector3 rotation = new Vector3(0f, angle, 0f);

		ApplyRotation(rotation);
			
		_angleAmount += angle;
		if (Mathf.Abs(_angleAmount) > maxDragAngle)
        {
            RotateToNearest(angle);
        }
	}

    public void OnDragOver()
    {
        if (UICamera.currentTouch.dragged != gameObject) 
        {
            // fix issue with showing widget in Inspector - in this case 32 Mb memory is leaked per frame
            UICamera.currentTouch.current       = gameObject;
            UICamera.currentTouch.dragged       = gameObject;
            UICamera.currentTouch.pressed       = gameObject;
            UICamera.currentTouch.last          = gameObject;

            _ignoreDrag                         = false;
        }
    }
    
    private void ApplyRotation(Vector3 angles)
    {
        var rot = objectToRotate.localRotation;
        var val = rot.eulerAngles;
	    val += angles;
	    rot.eulerAngles = val;
	    objectToRotate.localRotation = rot;
	}

    private void RotateToNearest(float lastDragValue)
	{
        float curYAngle = objectToRotate.localRotation.eulerAngles.y;
		float lastVal = lastDragValue;

		// The fraction of the way through the current step sets the target: negative drags snap
		// back to the step below, others forward to the next step. With angleStep 180 at 30
		// degrees, a negative drag ends at 0 and a positive one at 180. Starting at exactly 0, a
		// positive value moves a full step to 180.
		float val = curYAngle / angleStep;
		val = val - Mathf.Floor(val);
	    val = (lastVal < 0.0f ? -val : 1.0f - val);

	    curYAngle += angleStep * val;
	    curYAngle = Utils.ClampAngle(curYAngle);

        Quaternion newRot = Quaternion.Euler(new Vector3(0f, curYAngle, 0f));
        _rotator.Prepare(objectToRotate, objectToRotate.localPosition, newRot, rotationTime, true, true);

        _angleAmount = 0f;
        _isUpdating = true;
        _ignoreDrag = true;
	}

    public void SetIgnoreDrag(bool value)
    {
        // This blocks only OnDrag; presses and clicks still snap.
        _allIgnoreDrag = value;
    }
}
