/*
 * Plays a camera move along animator-driven tracks. Prepare places tracksRoot at the first
 * position, turned to face the second on the ground plane, and sets the animator parameters. Play
 * then parents the camera to cameraPoint at zero offset, sets Play and enables Update, which ends
 * the move and restores the camera's parent; callers poll IsEnd. The Transform overloads zero the
 * rotation angle before placing, so only the Unit overload uses an angle set beforehand.
 */
using UnityEngine;

public class CameraMecanimMovement : MonoBehaviour
{
	public Animator animator;
	public Transform tracksRoot;
	public Transform cameraPoint;

	// tracks of an attack, chosen at random for each one (ids 0 .. count-1)
	public int attackTracksCount = 1;
	// the longest a track plays when its state gives no end
	public float maxTrackTime = 3f;

	private int _paramTrack, _paramPlay, _paramFoeDead, _paramQte, _paramXRay, _paramDamageSide, _paramEnemyType, _paramOneEnemy;
	private int _stateTrack;

	private Camera _camera;
	private Transform _cameraParent;
	private float _rotationAngle;
	private bool _isPlaying;
	private bool _stateEntered;
	private float _timer;

	private void Awake()
	{
		_paramTrack = Animator.StringToHash("Track");
		_paramPlay = Animator.StringToHash("Play");
		_paramFoeDead = Animator.StringToHash("FoeDead");
		_paramQte = Animator.StringToHash("Qte");
		_paramXRay = Animator.StringToHash("XRay");
		_paramDamageSide = Animator.StringToHash("DamageSide");
		_paramEnemyType = Animator.StringToHash("EnemyType");
		_paramOneEnemy = Animator.StringToHash("OneEnemy");
		// Compared with the current state's tag, not its name, in Update.
		_stateTrack = Animator.StringToHash("Track");

		if (tracksRoot == null)
		{
			tracksRoot = transform;
		}
		if (cameraPoint == null)
		{
			cameraPoint = tracksRoot;
		}
		// Disabled until Play so Update runs only while a move is playing.
		enabled = false;
	}

	public void Prepare(Unit[] units, bool foeDead, bool qte)
	{
		Transform[] positions = new Transform[units != null ? units.Length : 0];
		for (int i = 0; i < positions.Length; i++)
		{
			positions[i] = units[i] != null ? units[i].GetTransform() : null;
		}

		Place(positions);
		// The integer Random.Range excludes its upper bound, so this gives 0 .. count-1; Max keeps
		// a count of 0 at track 0.
		SetInteger(_paramTrack, Random.Range(0, Mathf.Max(1, attackTracksCount)));
		SetBool(_paramFoeDead, foeDead);
		SetBool(_paramQte, qte);
		// Two or fewer transforms count as one enemy.
		SetBool(_paramOneEnemy, positions.Length <= 2);
	}

	public void Prepare(Transform[] positions, int trackId)
	{
		Prepare(positions, trackId, true);
	}

	public void Prepare(Transform[] positions, int trackId, bool oneEnemy)
	{
		_rotationAngle = 0f;
		Place(positions);
		SetInteger(_paramTrack, trackId);
		SetBool(_paramFoeDead, false);
		SetBool(_paramQte, false);
		SetBool(_paramOneEnemy, oneEnemy);
	}

	public void Play(Camera camera)
	{
		if (camera == null)
		{
			return;
		}

		// Returns a camera left attached by a previous play to its parent before taking the new
		// one.
		Stop();

		_camera = camera;
		_cameraParent = camera.transform.parent;
		camera.transform.parent = cameraPoint;
		camera.transform.localPosition = Vector3.zero;
		camera.transform.localRotation = Quaternion.identity;

		SetBool(_paramPlay, true);
		_timer = 0f;
		_stateEntered = false;
		_isPlaying = true;
		enabled = true;
	}

	public bool IsEnd()
	{
		return !_isPlaying;
	}

	public void SetRotationAngle(float angle)
	{
		_rotationAngle = angle;
	}

	public void SetEnemyUnitType(UnitAnimation.UnitType unitType)
	{
		SetInteger(_paramEnemyType, (int)unitType);
	}

	public void SetParamFoeDead(bool foeDead)
	{
		SetBool(_paramFoeDead, foeDead);
	}

	public void SetParamXRayAndDamageSide(bool xray, int damageSide)
	{
		SetBool(_paramXRay, xray);
		SetInteger(_paramDamageSide, damageSide);
	}

	private void Update()
	{
		if (!_isPlaying)
		{
			enabled = false;
			return;
		}

		_timer += Time.deltaTime;

		// Fallback end: with maxTrackTime 3 the move stops after 3 s even if no tagged state is
		// reached.
		bool ended = _timer >= maxTrackTime;
		if (animator != null)
		{
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			// Non-track states before the first tagged one do not end the move; once entered,
			// leaving the tagged state does.
			if (state.tagHash == _stateTrack)
			{
				_stateEntered = true;
				// A normalized time of 1 means one full pass of the state.
				ended |= state.normalizedTime >= 1f;
			}
			else if (_stateEntered)
			{
				ended = true;
			}
		}

		if (ended)
		{
			Stop();
		}
	}

	private void Stop()
	{
		if (!_isPlaying)
		{
			return;
		}

		_isPlaying = false;
		SetBool(_paramPlay, false);
		if (_camera != null)
		{
			_camera.transform.parent = _cameraParent;
		}
		_camera = null;
		_cameraParent = null;
	}

	private void Place(Transform[] positions)
	{
		if (positions == null || positions.Length == 0 || positions[0] == null)
		{
			return;
		}

		tracksRoot.position = positions[0].position;
		Quaternion rotation = positions[0].rotation;
		if (positions.Length > 1 && positions[1] != null)
		{
			Vector3 direction = positions[1].position - positions[0].position;
			// Zeroing y keeps only the yaw; directions shorter than 0.01 units keep the first
			// position's own rotation.
			direction.y = 0f;
			if (direction.sqrMagnitude > 0.0001f)
			{
				rotation = Quaternion.LookRotation(direction);
			}
		}
		// The extra yaw is applied on top of the facing.
		tracksRoot.rotation = rotation * Quaternion.Euler(0f, _rotationAngle, 0f);
	}

	/// <summary>
	/// Both setters do nothing without an animator, so all parameter calls are safe when none is
	/// assigned.
	/// </summary>
	private void SetBool(int id, bool value)
	{
		if (animator != null)
		{
			animator.SetBool(id, value);
		}
	}

	private void SetInteger(int id, int value)
	{
		if (animator != null)
		{
			animator.SetInteger(id, value);
		}
	}
}
