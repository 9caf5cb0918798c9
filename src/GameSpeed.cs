/*
 * Eases Time.timeScale between a normal and an increased value over changeTime seconds of real
 * time. IncreaseSpeed and DecreaseSpeed only set a target and restart the timer, and Update then
 * moves the scale each frame until it arrives. ResetSpeed jumps to normal at once.
 */
using UnityEngine;

// The speed of the game while the player watches (enemy turns): normal or increased, changed smoothly.
public class GameSpeed : MonoBehaviour
{
	public enum GameSpeedState
	{
		Normal,
		Increased
	}

	public float normalSpeed = 1f;
	public float increasedSpeed = 2f;
	public float changeTime = 0.3f;

	private GameSpeedState _state = GameSpeedState.Normal;
	private float _startSpeed = 1f;
	private float _targetSpeed = 1f;
	private float _timer;
	private bool _isChanging;

	private void Awake()
	{
		_targetSpeed = normalSpeed;
	}

	public void IncreaseSpeed()
	{
		SetState(GameSpeedState.Increased);
	}

	public void DecreaseSpeed()
	{
		SetState(GameSpeedState.Normal);
	}

	public void ResetSpeed()
	{
		_state = GameSpeedState.Normal;
		_targetSpeed = normalSpeed;
		_isChanging = false;
		Time.timeScale = normalSpeed;
	}

	public bool IsSpeedNormal()
	{
		return _state == GameSpeedState.Normal;
	}

	public float GetTargetSpeed()
	{
		return _targetSpeed;
	}

	private void SetState(GameSpeedState state)
	{
		_state = state;
		// Starting from the present scale, not the old target, lets a switch made mid-change carry
		// on without a jump.
		_startSpeed = Time.timeScale;
		_targetSpeed = state == GameSpeedState.Increased ? increasedSpeed : normalSpeed;
		_timer = 0f;
		_isChanging = true;
	}

	private void Update()
	{
		if (!_isChanging)
		{
			return;
		}

		// the real time: the change must not speed itself up
		_timer += RealTime.deltaTime;
		// Example going from 1 to 2 with changeTime 0.3: after 0.15 s progress is 0.5 and the
		// scale is 1.5. A changeTime of 0 or less finishes in one frame.
		float progress = changeTime > 0f ? Mathf.Clamp01(_timer / changeTime) : 1f;
		Time.timeScale = Mathf.Lerp(_startSpeed, _targetSpeed, progress);
		_isChanging = progress < 1f;
	}
}
