/*
 * Drives a camera rig in which a root transform is panned, rotated and set to ground height, while
 * the main camera's local position is zoomed and the camera is turned to look at the root. Each
 * frame Update first gives way to a running Mecanim track, spline move, shake or smooth restore.
 * Otherwise it runs input, momentum, rotation, move, zoom, height and look-at, in that order. A
 * drag pans the root with a soft brake at the bounding box and level colliders, then eases back to
 * the last in-bounds point on release; zoom and pinch-rotate gestures work the same way against a
 * zoom range and a 90-degree snap. Each timed transition is a SmoothMovement, and the boolean
 * result of its Update keeps the matching busy flag set.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraMovement : MonoBehaviour
{
	public Camera mainCamera; // Main to move
	public GameObject boundingBox; // Limits for moves
	public Transform rootTransform; // Move with this

	public float moveTime = 0.15f; // seconds
	public float rotationTime = 0.15f; // seconds
	public float restoreTime = 0.15f; // seconds
	public float heightTime = 0.05f; // seconds

	/// <summary>
	/// IsInsideZoomRange takes the Min and Max of this pair, so with these defaults the valid local
	/// Y is strictly between 8 and 20.75; the zoom brake is made stronger when Y drops below
	/// minZoom.
	/// </summary>
	public float maxZoom = 8.0f;
	public float minZoom = 20.75f;

	public float scrollMul = 2.0f;
	public float scrollBrakeMul = 2.0f;

	#region PrivateMembers
	/// <summary>
	/// Cleared while a smooth MoveTo runs, so UpdateInput and UpdateMomentum do nothing until
	/// UpdateMove finishes.
	/// </summary>
	private bool _updateInput = true;
	/// <summary>
	/// When false, SetBoxPosition leaves the bounding box in place; InputGoToPosition clears it so
	/// the box does not chase the root while the root eases back into it.
	/// </summary>
	private bool _needMoveBox = true;

	private bool _isMove = false;
	private SmoothMovement _mover;

	private bool _isRotate = false;
	private SmoothMovement _rotator;
	private bool _startRotateByGesture;
	private float _startRotationAngle;

	private bool _needRestoreRotate = false;

	private bool _lockInput = false;
	/// <summary>
	/// Vector3.zero marks "no position recorded", and the return-to-box step is skipped while it
	/// holds that value.
	/// </summary>
	private Vector3 _lastPositionInBox;
	private bool _needReturnToBox = false;

	private Momentum _momentum;

	private CameraSplineMovement _splineMovement = null;
	private CameraMecanimMovement _mecanimMovement = null;
	private CameraShake _shakeMovement = null;

	private Vector3 _savedPosition;
	private Quaternion _savedRotation;
	private bool _isRestores = false;
	private SmoothMovement _restorer;

	private SmoothMovement _zoomMover;
	private bool _isZoomMove = false;
	private Vector3 _lastPositionInZoomRange;
	private bool _needReturnInZoomRange = false;

	private List<Collider> _levelBounds;

	private SmoothMovement _heightMover;
	private float _oldHeight;
	private bool _stopUpdateHeight = false;

	private bool _stopUpdateLookAt = false;
	#endregion

	#region Unity events

	// Unity events
	void Awake()
	{
		// Detached so that the box's world position changes only through SetBoxPosition and not
		// with a moving parent.
		if(boundingBox != null)
		{
			boundingBox.transform.parent = null;
		}
		_momentum = new Momentum(0.8f);
		_splineMovement = GetComponent<CameraSplineMovement>();
		_mecanimMovement = (CameraMecanimMovement)FindObjectOfType(typeof(CameraMecanimMovement));
		_shakeMovement = GetComponent<CameraShake>();

		// The look-at runs before SaveTransform, so the saved rotation already faces the root.
		UpdateLookAt();
		SaveTransform();
		
		_mover = new SmoothMovement();
		_rotator = new SmoothMovement();
		_restorer = new SmoothMovement();
		_zoomMover = new SmoothMovement();
		_heightMover = new SmoothMovement();
		_levelBounds = new List<Collider>();
		_lastPositionInZoomRange = mainCamera.transform.localPosition;
	}

	void Update()
	{
		// While a Mecanim track plays, look-at stays disabled; only RestoreTransform turns it back
		// on.
		if(_mecanimMovement != null && !_mecanimMovement.IsEnd())
		{
			_stopUpdateLookAt = true;
			return;
		}

		if(_splineMovement != null && _splineMovement.IsMove())
		{
			return;
		}

		if(_shakeMovement != null && !_shakeMovement.IsEnd())
		{
			return;
		}

		// A smooth restore blocks every other step, including input, until the restorer finishes.
		if(_isRestores)
		{
			UpdateRestore();
			return;
		}

		// The Jump button adds a 90-degree turn, unless a turn is already running.
		if(!_isRotate && Input.GetButtonDown("Jump"))
        {
            Rotate(90, true);
		}

		UpdateInput();
		UpdateMomentum();
		UpdateRotate();
		UpdateMove();
		UpdateZoomMove();
		UpdateHeight();
		UpdateLookAt();
	}
	#endregion

	#region Public functions

	public void MoveTo(GameObject obj, bool force = false, bool dropVelocity = true)
	{
		if(obj == null)
		{
			return;
		}
		MoveTo(obj.transform.position, force, dropVelocity);
	}

	/// <summary>
	/// A forced move teleports the root and recentres the box. A smooth move disables input and
	/// height tracking until UpdateMove sees it end. Either way, clearing _lastPositionInBox and
	/// momentum cancels any pending return-to-box or glide.
	/// </summary>
	public void MoveTo(Vector3 position, bool force = false, bool dropVelocity = true)
	{
		_lastPositionInBox = Vector3.zero;
		_momentum.Reset();
		_isMove = !force;
		_updateInput = !_isMove;
		if(force)
		{
			rootTransform.position = position;
			SetBoxPosition(rootTransform.position);
			_needMoveBox = true;
			_stopUpdateHeight = false;
		}
		else
		{
			_mover.Prepare(rootTransform, position, rootTransform.rotation, moveTime, false, dropVelocity);
			_stopUpdateHeight = true;
		}
	}

	/// <summary>
	/// Rotate to specified degree
	/// </summary>
	/// <param name="degree">Degree to rotate</param>
	/// <param name="addToCurrent">Add to current rotation?</param>
	/// <param name="force">Apply force or rotate by time?</param>
	public void Rotate(float degree, bool addToCurrent = true, bool force = false)
	{
		if(_isRotate)
		{
			return;
		}
		_isRotate = true;
		if(addToCurrent)
		{
			degree += rootTransform.rotation.eulerAngles.y;
		}
		degree = Utils.ClampAngle(degree);
		Quaternion finalRotation = Quaternion.Euler(new Vector3(0, degree, 0));
		if(!force)
		{
			_rotator.Prepare(rootTransform, rootTransform.position, finalRotation, rotationTime, false, true);
		}
		else
		{
			rootTransform.rotation = finalRotation;
		}
	}

	public void StartSplineMove(int splineId, Transform trans = null)
	{
		if(_splineMovement != null)
		{
			// The camera's local transform is saved before handing control over, so
			// RestoreTransform can bring it back afterwards.
			SaveTransform();
			_splineMovement.StartMove(splineId, trans);
		}
	}

	public void StartTrackMove(Unit[] units, bool foeDead = false, bool qte = false, float attackAngle = 0)
	{
		if(_mecanimMovement != null)
		{
			SaveTransform();
            _mecanimMovement.SetRotationAngle(attackAngle);
            _mecanimMovement.Prepare(units, foeDead, qte);
            _mecanimMovement.Play(mainCamera);
        }
	}

	public void StartTrackMove(Transform[] positions, int trackId)
	{
		if (_mecanimMovement != null)
		{
			SaveTransform();
			_mecanimMovement.Prepare(positions, trackId);
			_mecanimMovement.Play(mainCamera);
		}
	}

	public void StartShowTrackMove(Transform[] positions, int trackId, UnitAnimation.UnitType unitType, bool oneEnemy)
	{
		if (_mecanimMovement != null)
		{
			SaveTransform();
			_mecanimMovement.Prepare(positions, trackId, oneEnemy);
			_mecanimMovement.SetEnemyUnitType(unitType);
			_mecanimMovement.Play(mainCamera);
		}
	}

	public void SetParamFoeDead(bool dead)
	{
		if(_mecanimMovement != null)
		{
			_mecanimMovement.SetParamFoeDead(dead);
		}
	}

	public void SetParamXRayAndDamageSide(bool val, int damageSide)
	{
		if (_mecanimMovement != null)
		{
			_mecanimMovement.SetParamXRayAndDamageSide(val, damageSide);
		}
	}

	public void Shake(float duration)
	{
		if(_shakeMovement != null)
		{
			_shakeMovement.Shake(duration);
		}
	}

	public void SaveTransform()
	{
		_savedPosition = mainCamera.transform.localPosition;
		_savedRotation = mainCamera.transform.localRotation;
	}

	/// <summary>
	/// Turns look-at back on. In smooth mode it sets _isRestores, and Update then runs only
	/// UpdateRestore until the restorer stops.
	/// </summary>
	public void RestoreTransform(bool smooth = false)
	{
		_stopUpdateLookAt = false;
		if(!smooth)
		{
			mainCamera.transform.localPosition = _savedPosition;
			mainCamera.transform.localRotation = _savedRotation;
		}
		else
		{
			_isRestores = true;
			_restorer.Prepare(mainCamera.transform, _savedPosition, _savedRotation, restoreTime, true, true);
		}
	}

	public void SetLockInput(bool val)
	{
		_lockInput = val;
	}

	public bool IsInputLocked()
	{
		return _lockInput;
	}

	public bool IsMove()
	{
		return _isMove || (_splineMovement != null && _splineMovement.IsMove()) || (_mecanimMovement != null && !_mecanimMovement.IsEnd())
			|| _isRestores;
	}

	public bool IsRestores()
	{
		return _isRestores;
	}

	public void AddLevelBound(Collider bound)
	{
		// Null and duplicate colliders are ignored; once any are added, IsInsideBox also requires
		// the point to be inside one of them.
		if(bound == null || _levelBounds.Contains(bound))
		{
			return;
		}
		_levelBounds.Add(bound);
	}
	#endregion

	#region Move and rotate
	private void UpdateRestore()
	{
		if(!_isRestores)
		{
			return;
		}
		_isRestores = _restorer.Update();
	}

	/// <summary>
	/// The box follows the root on every step while _needMoveBox is set. When the mover reports it
	/// has finished, input, box following and height tracking are all turned back on.
	/// </summary>
	private void UpdateMove()
	{
		if(!_isMove)
		{
			return;
		}
		bool result = _mover.Update();
		SetBoxPosition(rootTransform.position);
		if(!result)
		{
			_isMove = false;
			_updateInput = true;
			_needMoveBox = true;
			_stopUpdateHeight = false;
		}
	}

	private void UpdateZoomMove()
	{
		if(!_isZoomMove)
		{
			return;
		}
		_isZoomMove = _zoomMover.Update();
	}

	private void UpdateRotate()
	{
		if(!_isRotate)
		{
			return;
		}
		_isRotate = _rotator.Update();
	}

	private void UpdateHeight()
	{
		// Skipped during a restore and during a smooth MoveTo, so the two tweens do not both drive
		// the root's Y.
		if(_isRestores || _stopUpdateHeight)
		{
			return;
		}

		// This advances the running height tween. The ray below is cast from far above straight
		// down onto the Cell layer.
		_heightMover.Update();

		Vector3 start = rootTransform.position;
		start.y = 99999;
		Ray ray = new Ray(start, Vector3.down);
		int layer = 1 << LayerMask.NameToLayer("Cell");

		RaycastHit hit;
		if(Physics.Raycast(ray, out hit, Mathf.Infinity, layer))
		{
			// The target height is the hit object's transform Y, not the hit point. A new tween
			// starts only when that value changes, so moving onto a new cell starts one
			// heightTime-long transition.
			float newHeight = hit.collider.gameObject.transform.position.y;
		    if(Mathf.Abs(newHeight - _oldHeight) > float.Epsilon)
		    {
				_oldHeight = newHeight;
				Vector3 finalPos = rootTransform.position;
				finalPos.y = newHeight;
				_heightMover.Prepare(rootTransform, finalPos, rootTransform.rotation, heightTime, false, false);
			}
		}
	}
	#endregion

	private void UpdateInput()
	{
		if(!_updateInput || _lockInput)
		{
			return;
		}

		bool isScrolled = SingletonOneScene<InputManager>.Instance().IsScrolled();
		bool isRotated = SingletonOneScene<InputManager>.Instance().IsRotating();
		// True for a single-pointer drag, a scroll or a rotate gesture. Only then does the panning
		// and gesture code below run.
		bool isDrag = (SingletonOneScene<InputManager>.Instance().IsPressed() && SingletonOneScene<InputManager>.Instance().IsDrag()) || isScrolled || isRotated;

		// check gesture state
		if(_gestureState == GestureState.None && isRotated)
		{
			// The first gesture seen from None is latched. The state falls back to None only when
			// fewer than two touches remain and no new gesture starts.
			_gestureState = GestureState.Rotating;
		}
		else if(_gestureState == GestureState.None && isScrolled)
		{
			_gestureState = GestureState.Zoom;
		}
		else if(SingletonOneScene<InputManager>.Instance().GetTouchCount() < 2)
		{
			_gestureState = GestureState.None;
		}
		
		// Fix rotate
		if(!isRotated && _startRotateByGesture)
		{
			// When a rotate gesture ends, the yaw is snapped to the next multiple of 90 in the
			// direction of the gesture. Example: at 120 degrees with a positive angle, fractional
			// is 0.333, so 1 - 0.333 = 0.667 and Rotate(60) gives 180; with a negative angle it is
			// Rotate(-30), giving 90.
			float currentAngle = rootTransform.rotation.eulerAngles.y;
			float rotateAngle = SingletonOneScene<InputManager>.Instance().GetRotationAngle();
			// snap to angles
			float fractional = currentAngle / 90.0f;
			fractional -= Mathf.Floor(fractional);
			fractional = (rotateAngle < 0) ? (-fractional) : (1.0f - fractional);
			Debug.Log("Current angle " + currentAngle + " fractional " + fractional * 90);
			Rotate(90 * fractional);
			_startRotateByGesture = false;
		}

		// Return to last position
		if(_gestureState != GestureState.Zoom && !_isZoomMove && !_lastPositionInZoomRange.Equals(Vector3.zero) && _needReturnInZoomRange)
		{
			InputGoToZoom(_lastPositionInZoomRange, false);
			_needReturnInZoomRange = false;
			return;
		}

		if(!isDrag)
		{
			// return to box
			if(!_isMove && !_lastPositionInBox.Equals(Vector3.zero) && _needReturnToBox)
			{
				InputGoToPosition(_lastPositionInBox,  false);
			    _needReturnToBox = false;
			}
			return;
		}

		if(SingletonOneScene<InputManager>.Instance().IsPressed() && SingletonOneScene<InputManager>.Instance().IsDrag() && SingletonOneScene<InputManager>.Instance().GetTouchCount() < 2)
		{
			// Forcing a move to the current position cancels a running smooth move, so the drag
			// takes over at once.
			if(_isMove)
			{
				InputGoToPosition(rootTransform.position, true);
			}

			Vector2 delta = SingletonOneScene<InputManager>.Instance().GetDelta();
			Vector2 currentPosition = SingletonOneScene<InputManager>.Instance().GetPosition();
			Vector2 newPosition = currentPosition + delta;
			// Both screen points are projected into the world, and the negated XZ difference makes
			// the root follow the pointer.
			Vector3 start = Utils.ScreenPointToWorld(newPosition, mainCamera);
			Vector3 end = Utils.ScreenPointToWorld(currentPosition, mainCamera);

			Vector3 move = start - end;
			Vector3 position = new Vector3(-move.x, 0, -move.z);

			// add momentum
			_momentum.AddMove(position);

			// Maps the step onto the root's yaw before Translate.
			position = Rotate(position);

			// adding brake
			if(!IsInsideBox(rootTransform.position))
			{
				// Outside the bounds, the step is divided by ten times the distance to the last
				// in-box point. Example: 0.5 units out gives a divisor of 5, so the step is one
				// fifth. The floor prevents a division by zero.
				float delta2 = Vector3.Distance(rootTransform.position, _lastPositionInBox);
				if(delta2 < 0.00000001f)
				{
					delta2 = 0.00000001f;
				}
				position /= (delta2 * 10.0f);
			}
			rootTransform.Translate(position);

			if(IsInsideBox(rootTransform.position))
			{
				_lastPositionInBox = rootTransform.position;
			}
			else
			{
				_needReturnToBox = true;
			}
		}
		// drag touch gesture
		else if(_gestureState != GestureState.None)
		{
			// Zoom gesture
			if(_gestureState == GestureState.Zoom)
			{
				// Any eased zoom is stopped so that the gesture controls the camera directly.
				if(_zoomMover.IsMove())
				{
					_zoomMover.Stop();
				}

				Vector3 position = new Vector3(0, SingletonOneScene<InputManager>.Instance().GetScrollDelta(), 0) * scrollMul;
				Vector3 currentPosition = mainCamera.transform.localPosition;
				if(!IsInsideZoomRange())
				{
					// The brake divisor is (distance × scrollBrakeMul) squared, and 20 times that
					// below minZoom. Example: 1 unit out with a multiplier of 2 gives 4, or 80
					// below minZoom.
					float delta2 = Vector3.Distance(currentPosition, _lastPositionInZoomRange) * scrollBrakeMul;
				    delta2 *= delta2;
					if(currentPosition.y < minZoom)
					{
						delta2 *= 20;
					}
					if(delta2 > 0.0f)
					{
						position /= (float)delta2;
					}
				}

				mainCamera.transform.position = mainCamera.transform.position - position;

				if(!IsInsideZoomRange())
				{
					_needReturnInZoomRange = true;
				}
				else
				{
					// This stores the position from before this frame's move, which was in range.
					_lastPositionInZoomRange = currentPosition;
				}
			}

			// Rotate gesture
			if(_gestureState == GestureState.Rotating)
			{
				if(_rotator.IsMove())
				{
					_rotator.Stop();
				}

				// save start rotation
				if(!_startRotateByGesture)
				{
					// The gesture angle is a total since the gesture began, so it is added to the
					// yaw saved on the first frame rather than added up frame by frame.
					_startRotationAngle = rootTransform.rotation.eulerAngles.y;
					_startRotateByGesture = true;
				}

				float rotateAngle = SingletonOneScene<InputManager>.Instance().GetRotationAngle();
				float rotation = _startRotationAngle + rotateAngle;
				Quaternion finalRotation = Quaternion.Euler(new Vector3(0, rotation, 0));
				rootTransform.rotation = finalRotation;
			}
		}
	}

	private void UpdateMomentum()
	{
		// Ticked every frame, but applied only when no move is running, input is enabled and the
		// pointer is not pressed. A step that would leave the bounds is undone, and the momentum
		// is dropped.
		_momentum.Update(0);
		if(_isMove || !_updateInput || !_momentum.IsMomentumLeft() || SingletonOneScene<InputManager>.Instance().IsPressed())
		{
			return;
		}
		Vector3 momentum = _momentum.val;
		momentum = Rotate(momentum);
		Vector3 temp = rootTransform.position;
		rootTransform.Translate(momentum);
		if(!IsInsideBox(rootTransform.position))
		{
			rootTransform.position = temp;
			_momentum.Reset();
		}
		
		_lastPositionInBox = rootTransform.position;
	}

	private void UpdateLookAt()
	{
		if(_stopUpdateLookAt)
		{
			return;
		}
		mainCamera.transform.LookAt(rootTransform);
	}

	/// <summary>
	/// Adjusts a planar vector for yaw near 180, 90 or 270 degrees; any other yaw leaves it
	/// unchanged. Example: (1,0,2) at 90 becomes (-2,0,1), at 270 becomes (2,0,-1) and at 180
	/// becomes (-1,0,-2).
	/// </summary>
	private Vector3 Rotate(Vector3 val)
	{
		Vector3 result = val;
		float eulerY = rootTransform.rotation.eulerAngles.y;
		bool revert = false;
		if(eulerY > 170.0f && eulerY < 190.0f)
		{
			result *= -1;
		}
		else if(eulerY > 80.0f && eulerY < 110.0f)
		{
			result.z *= -1;
			revert = true;
		}
		else if(eulerY > 260.0f && eulerY < 280.0f)
		{
			result.x *= -1;
			revert = true;
		}

		if(revert)
		{
			float temp = result.x;
			result.x = result.z;
			result.z = temp;
		}

		return result;
	}

	private void SetBoxPosition(Vector3 position)
	{
		if(boundingBox == null || !_needMoveBox)
		{
			return;
		}
		position.y = 0;
		boundingBox.transform.position = position;
	}

	/// <summary>
	/// The point is flattened to Y=0. With no box the box test passes, and when level bounds exist
	/// the point must also lie in at least one of them.
	/// </summary>
	private bool IsInsideBox(Vector3 position)
	{
		position.y = 0;
		bool result = true;

		if(boundingBox != null)
		{
			result = boundingBox.renderer.bounds.Contains(position);
		}

		if(result && _levelBounds.Count > 0)
		{
			result = false;
			foreach(Collider bound in _levelBounds)
			{
				if(bound.bounds.Contains(position))
				{
					result = true;
					break;
				}
			}
		}

		return result;
	}

	private bool IsInsideZoomRange()
	{
		return mainCamera.transform.localPosition.y > Mathf.Min(minZoom, maxZoom) && mainCamera.transform.localPosition.y < Mathf.Max(minZoom, maxZoom);
	}

	private void InputGoToPosition(Vector3 position, bool force)
	{
		// MoveTo would clear the saved in-box point and disable input. This keeps the point and
		// re-enables input, so a new drag can interrupt the return, and it stops the box from
		// following.
		Vector3 savePos = _lastPositionInBox;
		_needMoveBox = false;
		MoveTo(position, force, true);
		_lastPositionInBox = savePos;
		_updateInput = true;
	}

	/// <summary>
	/// When not forced, eases the camera's local position back over moveTime and sets _isZoomMove
	/// until the mover finishes; when forced, it sets the position at once.
	/// </summary>
	private void InputGoToZoom(Vector3 position, bool force)
	{
		Vector3 savePos = _lastPositionInZoomRange;
		_isZoomMove = !force;
		if(!force)
		{
			_zoomMover.Prepare(mainCamera.transform, position, mainCamera.transform.localRotation, moveTime, true, true);
		}
		else
        {
			mainCamera.transform.localPosition = position;
		}
		_lastPositionInZoomRange = savePos;
	}

	// Gesture state
	enum GestureState
	{
		None = 0,
		Zoom = 1,
		Rotating = 2,
	} // GestureState

	GestureState _gestureState;
}
