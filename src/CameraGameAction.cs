/*
 * Drives the scene camera as a game action, either panning to a fixed point or playing a numbered
 * track on a transform and then restoring the camera. It walks through Prepare, WaitEnd and, for
 * tracks, WaitRestore, and polls the shared camera movement each frame. Optional flags hide unit
 * controls and stats while the camera moves and show them again on finish. A turn popup may also
 * play at the end.
 */
using UnityEngine;

public class CameraGameAction : AbstractGameAction
{
	private enum Type
	{
		MoveToPosition,
		PlayTrack
	}

	private enum State
	{
		None,
		Prepare,
		WaitEnd,
		WaitRestore
	}

	private CameraMovement _cameraMovement;
	private Type _type;
	private Vector3 _position;
	private Transform _transform;
	private int _trackId;
	private State _state;
	private bool _hideUI;
	private bool _hideStats;
	private bool _playTurnEffect;

	private CameraGameAction(Type type, bool playTurnEffect = false)
	{
		_cameraMovement = SingletonOneScene<GameLogic>.Instance().GetCameraMovement();
		_type = type;
		_playTurnEffect = playTurnEffect;

		// Without a camera movement the state stays None, so the first update ends the action at
		// once.
		if (_cameraMovement != null)
			_state = State.Prepare;
	}

	public CameraGameAction(GameObject obj, bool playTurnEffect = false) : this(Type.MoveToPosition, playTurnEffect)
	{
		// The position is read once here, so later movement of the object is not followed.
		_position = obj.transform.position;
	}

	public CameraGameAction(Vector3 position) : this(Type.MoveToPosition)
	{
		_position = position;
	}

	public CameraGameAction(Transform transform, int trackId) : this(Type.PlayTrack)
	{
		_transform = transform;
		_trackId = trackId;
	}

	public void SetHideUI(bool val)
	{
		_hideUI = val;
	}

	public void SetHideStats(bool val)
	{
		_hideStats = val;
	}

	protected override bool OnUpdate()
	{
		bool result = true;
		switch (_state)
		{
			case State.None:
				result = false;
				break;
			case State.Prepare:
				Prepare();
				break;
			case State.WaitEnd:
				// A track finishes in two phases: the track itself ends, then RestoreTransform
				// starts a second movement that WaitRestore waits out.
				if (!_cameraMovement.IsMove())
				{
					if (_type == Type.PlayTrack)
					{
						_cameraMovement.RestoreTransform();
						_state = State.WaitRestore;
					}
					else
					{
						Finish();
						result = false;
					}
				}
				break;
			case State.WaitRestore:
				if (!_cameraMovement.IsMove())
				{
					Finish();
					result = false;
				}
				break;
		}

		return result;
	}

	private void Prepare()
	{
		switch (_type)
		{
			case Type.MoveToPosition:
				_cameraMovement.MoveTo(_position);
				break;
			case Type.PlayTrack:
				_cameraMovement.StartTrackMove(new Transform[]{ _transform }, _trackId);
				break;
		}

		if (_hideUI)
		{
			// The flag keeps the return value, so Finish shows the controls again only if this
			// call reports true.
			_hideUI = SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
			SingletonOneScene<GameLogic>.Instance().ResetGameSpeed(true);
		}

		if (_hideStats)
			SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(false);
		_state = State.WaitEnd;
	}

	private void Finish()
	{
		// Resetting to None makes any further update end the action instead of finishing twice.
		_state = State.None;

		if (_playTurnEffect && 
			SingletonOneScene<GameLogic>.Instance().gameUi != null &&
			SingletonOneScene<GameLogic>.Instance().GetCurrentUnit() != null)
		{
			SingletonOneScene<GameLogic>.Instance().gameUi.ShowPopupTeamTurnFx(SingletonOneScene<GameLogic>.Instance().GetCurrentUnit().team);
		}

		if (_hideUI)
			SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(true, false);
		if (_hideStats)
			SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(true);
	}
}
