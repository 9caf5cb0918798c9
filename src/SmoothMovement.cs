/*
 * Moves and rotates a Transform toward a target pose over a fixed time, in local or world space.
 * Prepare records the start pose, target and duration, and each Update call advances both the
 * movement and the rotation by one frame. Both share one eased progress value per frame. Update
 * returns true until both parts have finished, or until Stop is called.
 */
using UnityEngine;

public class SmoothMovement
{
	private Transform _transform;
	private bool _local;

	private float _moveTime;

	private Vector3 _destination;
	private Vector3 _direction;
	private float _distance;
	private float _currentDistance;

	private Quaternion _destinationRotation;
	private Quaternion _startRotation;
	private float _currentRotateTime;

	/// <summary>
	/// Once the remaining distance or rotation time drops below these thresholds, it is snapped to
	/// the end, so the motion finishes exactly on the target.
	/// </summary>
	private float _breakDistance = 0.01f;
	private float _rotationBreakTime = 0.0001f;

	private float _timer;
	private float _progress;

	private RotateDirection _rotateDirection;

	private bool _isMove;
	private bool _useSmooth = true;

	public enum RotateDirection
	{
		SHORTEST,
		CLOCKWISE,
		ANTICLOCKWISE
	}

	public void Prepare(Transform transform, Vector3 destination, Quaternion rotation, float moveTime, bool local, bool dropVelocity = true)
	{
		// Invalid input returns without touching any state, so a motion that is already running
		// keeps going.
		if (transform == null || moveTime <= 0.0f) return;

		_moveTime = moveTime;
		_local = local;
		_transform = transform;

		// The fields above must be set first, because both Prepare methods read _transform and
		// _local and PrepareRotation also reads _moveTime.
		PrepareMove(destination, dropVelocity);
		PrepareRotation(rotation);

		_isMove = true;
		_timer = 0.0f;
	}

	public void SetRotateDirection(RotateDirection direction)
	{
		_rotateDirection = direction;
	}

	public bool Update()
	{
		if (!_isMove) return _isMove;

		_timer += Time.deltaTime;
		// This is computed once per frame and shared: UpdateMove always scales by it, and
		// UpdateRotation does too when smoothing is on.
		_progress = (float)Quint.EaseOut(_timer, 0.0, 1.0, _moveTime);

		bool mover = UpdateMove();
		// Both results are stored before the || so that rotation still advances after movement has
		// finished, and the reverse.
		bool rotater = UpdateRotation();

		_isMove = mover || rotater;

		return _isMove;
	}

	public bool IsMove()
	{
		return _isMove;
	}

	public void SetUseSmooth(bool useSmooth)
	{
		_useSmooth = useSmooth;
	}

	public void Stop()
	{
		_isMove = false;
	}

	#region Private methods

	private void PrepareMove(Vector3 destination, bool dropVelocity)
	{
		_destination = destination;
		// The offset to the target is taken in the same space as the Transform. Its length is
		// stored before normalizing, and a zero length makes UpdateMove stop at once.
		_direction = _destination;

		if (_local)
		{
			_direction -= _transform.localPosition;
		}
		else
		{
			_direction -= _transform.position;
		}

		_distance = _direction.magnitude;
		_currentDistance = 0.0f;

		_direction.Normalize();
	}

	private void PrepareRotation(Quaternion rotation)
	{
		_destinationRotation = rotation;

		if (_local)
		{
			_startRotation = _transform.localRotation;
		}
		else
		{
			_startRotation = _transform.rotation;
		}
		
		_currentRotateTime = 0.0f;

		// An equal start and target rotation is marked as already finished.
		if (_startRotation.Equals(_destinationRotation))
		{
			_currentRotateTime = _moveTime;
		}
	}

	/// <returns>true if move is continuing</returns>
	private bool UpdateMove()
	{
		if (_distance <= 0.0f) return false;

		// Example: with a distance of 4 and progress going 0.5 then 0.75, moveDistance is 2 then
		// 3, so the second frame moves by 1.
		float moveDistance = _distance * _progress;

		float deltaDistance = moveDistance - _currentDistance;
		_currentDistance = moveDistance;

		if (_distance - _currentDistance < _breakDistance)
		{
			deltaDistance += _distance - _currentDistance;

			_currentDistance = _distance;
		}

		if (_local)
		{
			_transform.localPosition += _direction * deltaDistance;
		}
		else
		{
			_transform.position += _direction * deltaDistance;
		}

		if (_currentDistance >= _distance)
		{
			// A zero distance makes later calls return false at the top.
			_distance = 0.0f;
		}

		return _distance > 0.0f;
	}

	/// <returns>true if rotation is continuing</returns>
	private bool UpdateRotation()
	{
        if (_currentRotateTime >= _moveTime) return false;

		if (_useSmooth)
		{
			_currentRotateTime = _moveTime * _progress;
		}
		else
		{
			// Without smoothing, rotation runs linearly on frame time and ignores the eased
			// progress.
			_currentRotateTime += Time.deltaTime;
		}

		if (_moveTime - _currentRotateTime < _rotationBreakTime) 
		{
			_currentRotateTime = _moveTime;
		}

        float lerpProgress = _currentRotateTime / _moveTime;

		Quaternion lerpedRotation;

        switch (_rotateDirection)
        {
            case RotateDirection.CLOCKWISE:
            // On these paths only y is interpolated, and x and z are set to 0.
            case RotateDirection.ANTICLOCKWISE:
                Vector3 startEulerAngel = _startRotation.eulerAngles;
                Vector3 endEulerAngel = _destinationRotation.eulerAngles;

                ConvertToRotateDirection(_rotateDirection, ref startEulerAngel, ref endEulerAngel);

				Vector3 lerpedEulerAngel;

				lerpedEulerAngel.x = 0.0f;
				lerpedEulerAngel.y = Mathf.Lerp(startEulerAngel.y, endEulerAngel.y, lerpProgress);
				lerpedEulerAngel.z = 0.0f;

				lerpedRotation = Quaternion.Euler(lerpedEulerAngel);

                break;
			default:
				lerpedRotation = Quaternion.Slerp(_startRotation, _destinationRotation, lerpProgress);
				break;
        }

		if (_local)
		{
			_transform.localRotation = lerpedRotation;
		}
		else
		{
			_transform.rotation = lerpedRotation;
		}

		return _currentRotateTime < _moveTime;
	}

    private void ConvertToRotateDirection(RotateDirection direction, ref Vector3 startEulerAngel, ref Vector3 endEulerAngel)
    {
        for (int i = 0; i < 3; ++i)
        {
            if (direction == RotateDirection.CLOCKWISE)
            {
                // Example: start y 350 and end 10 gives an end of 370, so the lerp runs 350→370
                // with increasing angles.
                if (endEulerAngel[i] < startEulerAngel[i] && Mathf.Abs(endEulerAngel[i] - startEulerAngel[i]) > float.Epsilon)
                {
                    endEulerAngel[i] += 360.0f;
                }
            }
            else
            {
                // This runs once per axis, so each call logs three times and leaves the angles
                // unchanged.
                Debug.LogError("Anticlockwise not implemented");
            }
        }
    }

    #endregion
}
