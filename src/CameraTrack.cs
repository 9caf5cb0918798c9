/*
 * Abstract base for scripted camera shots. Play clears the step list and calls the subclass's
 * PlayLogic, which queues steps through SetCamera. For each step the manager's boxes root is aimed
 * at a unit and a box animation is started. LateUpdate then copies that box's transform onto the
 * camera for playTime seconds before moving to the next step. The track ends when the list runs
 * out or a box is missing.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class CameraTrack : MonoBehaviour
{
	public enum CameraBoxes
	{
		BOX_0 = 0,
		BOX_1,
	} // CameraBoxes

	public enum Units
	{
		NONE = 0,
		UNIT,
		TARGET,
		TARGET1,
		TARGET2,
	} // Units

	public void Prepare(CameraTrackManager trackManager, Camera camera, Unit[] units)
	{
		_trackManager = trackManager;
		_camera = camera;
	}

	public void Play()
	{
		enabled = true;
		_trackLogic.Clear();
		_currentLogicIndex = 0;
		_timer = 0;
		_isEnd = false;

		PlayLogic();
		// A PlayLogic that queues nothing ends the track at once.
		if(_trackLogic.Count <= 0)
		{
			enabled = false;
			_isEnd = true;
		}
		else
		{
			PrepareCurrentLogic();
		}
	}

	public bool IsEnd()
	{
		return _isEnd;
	}

	#region PrivateMembers
	/// <summary>
	/// Starts true, so IsEnd reports true before the first Play.
	/// </summary>
	private bool _isEnd = true;
	private CameraTrackManager _trackManager;
	private Camera _camera;
	private List<TrackLogic> _trackLogic;
	private int _currentLogicIndex;
	private float _timer;
	private GameObject _currentBox;
	#endregion

	protected void SetCamera(CameraBoxes box, Units target, float playTime)
	{
		TrackLogic l;
		l.box = box;
		l.target = target;
		l.playTime = playTime;
		_trackLogic.Add(l);
	}

	private void PrepareCurrentLogic()
	{
		if(_currentLogicIndex >= _trackLogic.Count)
		{
			_isEnd = true;
			return;
		}

		TrackLogic currentLogic = _trackLogic[_currentLogicIndex];
		if(currentLogic.target != Units.NONE)
		{
			// Set boxes root target
			_trackManager.SetBoxesRootTarget((int)currentLogic.target - 1);
		}

		// Start box movement
		_trackManager.StartBoxAnimation((int)currentLogic.box);
		_currentBox = _trackManager.GetBox((int)currentLogic.box);
		if(_currentBox == null)
		{
			_isEnd = true;
			return;
		}

		// reset timer
		_timer = 0;
	}

	private void SetCameraTransform(GameObject obj)
	{
		if (_camera == null || obj == null)
		{
			return;
		}
		_camera.transform.position = obj.transform.position;
		_camera.transform.rotation = obj.transform.rotation;
	}

	#region Unity events
	void Awake()
	{
		_trackLogic = new List<TrackLogic>();
		enabled = false;
	}
	
	/// <summary>
	/// LateUpdate runs after all Update calls, so this camera placement is applied after other
	/// scripts have moved the camera that frame.
	/// </summary>
	void LateUpdate()
	{
		if(_isEnd)
		{
			enabled = false;
			return;
		}

		_timer += Time.deltaTime;
		// Once the timer passes the step's playTime, the next step is prepared and the timer is
		// reset.
		if(_timer < _trackLogic[_currentLogicIndex].playTime)
		{
			SetCameraTransform(_currentBox);
		}
		else
		{
			++_currentLogicIndex;
			PrepareCurrentLogic();
		}
	}

    public abstract void PlayLogic();
    #endregion

    struct TrackLogic
    {
        public CameraBoxes box;
        public Units target;
        public float playTime;
    }
}
