/*
 * Rotates objectToRotate about Y as the user drags horizontally. When addMomentum is set, each
 * drag step goes to a Momentum object, and after release Update applies momentum.val every frame
 * until the Momentum reports none left. A new press resets it and stops the coasting. Enabling or
 * disabling resets the world rotation.
 */
using UnityEngine;

/// <summary>
/// Rotate object with added momentum.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class UISlideObjectRotate : MonoBehaviour 
{	    
    public Transform objectToRotate;
    private bool _isUpdating;
    public bool addMomentum = true;

    private Momentum _momentum = new Momentum(0.75f);

    public void OnEnable()
    {
        if (objectToRotate == null) 
        {
            objectToRotate = transform;
        }
        objectToRotate.rotation = Quaternion.identity;
    }
    
    public void OnDisable()
    {
        OnEnable();
    }
    
    public void Update()
	{
        if (!_isUpdating)
        {
            return;
        }

        _momentum.Update(0.0f);
        if (!_momentum.IsMomentumLeft())
        {
            _isUpdating = false;
            return;
        }
        
        ApplyRotation(_momentum.val);
	}

	public void OnPress(bool isPressed)
	{
	    if (!addMomentum)
	    {
	        return;
	    }

		// Coasting runs only after release; while pressed, OnDrag moves the object directly.
		_isUpdating = !isPressed;
        if (isPressed)
        {
            _momentum.Reset();
        }
	}

	public void OnDrag(Vector2 delta)
	{
		if (delta.x == 0f)
			return;

		// A drag across the full screen width turns the object -360 degrees.
		float angle = -360f * delta.x / Screen.width;
		Vector3 rotation = new Vector3(0f, angle, 0f);

		ApplyRotation(rotation);

		if (!addMomentum)
	    {
	        return;
	    }
		_momentum.AddMove(rotation);
	}
    
    private void ApplyRotation(Vector3 angles)
    {
        var rot = objectToRotate.localRotation;
        var val = rot.eulerAngles;
	    val += angles;
	    rot.eulerAngles = val;
	    objectToRotate.localRotation = rot;
	}
}
