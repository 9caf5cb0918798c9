/*
 * Holds the animated camera boxes, their common root and the track instances. Prepare stores the
 * units before Play hands a track the manager and the camera. While it runs, the track calls back
 * into SetBoxesRootTarget, StartBoxAnimation and GetBox, and each of these logs an error and does
 * nothing on a bad index.
 */
using UnityEngine;

public class CameraTrackManager : MonoBehaviour
{
	public GameObject[] boxes;
	public Transform boxesRoot;
	public CameraTrack[] tracks;

	private Unit[] _units;

	#region Unity events
	void Awake()
	{
		if(tracks != null)
		{
			for(int i = 0; i < tracks.Length; ++i)
			{
				// Each prefab entry is replaced with its own instance, so the tracks run as
				// separate objects.
				tracks[i] = Instantiate(tracks[i]) as CameraTrack;
			}
		}
	}
	#endregion

	public void Prepare(Unit[] units)
	{
		_units = units;
	}

	public bool Play(Camera camera, int trackId)
	{
		if(boxesRoot == null || boxes == null || tracks == null)
		{
			Debug.LogError ("Can't play track, missing objects");
			return false;
		}

		if(trackId < 0 || trackId >= tracks.Length)
		{
			return false;
		}
		// The track's steps then index into the units given to Prepare through SetBoxesRootTarget.
		tracks[trackId].Prepare(this, camera, _units);
		tracks[trackId].Play();
		return true;
	}

	public bool IsPlay(int trackId)
	{
		// An out-of-range id reports not playing.
		if(trackId < 0 || trackId >= tracks.Length)
		{
			return false;
		}
		return !tracks[trackId].IsEnd();
	}

	public void SetBoxesRootTarget(int unitIndex)
	{
		if(_units == null || unitIndex < 0 || unitIndex >= _units.Length)
		{
			Debug.LogError("Unit index out of bound " + unitIndex);
			return;
		}

		// The root takes the unit's full position and rotation, so the boxes' animation plays
		// relative to that unit.
		boxesRoot.transform.position = _units[unitIndex].GetTransform().position;
		boxesRoot.transform.rotation = _units[unitIndex].GetTransform().rotation;
	}

	public void StartBoxAnimation(int boxIndex)
	{
		if(boxes == null || boxIndex < 0 || boxIndex >= boxes.Length)
		{
			Debug.LogError("Box index out of bound " + boxIndex);
			return;
		}

		GameObject box = boxes[boxIndex];
		// A box without an animation only logs an error; GetBox still returns it and the track
		// still uses it.
		if(box.animation != null)
		{
			box.animation.Play();
		}
		else
		{
			Debug.LogError("Box animation is empty " + box.name);
		}
	}

	public GameObject GetBox(int boxIndex)
	{
		if(boxes == null || boxIndex < 0 || boxIndex >= boxes.Length)
		{
			Debug.LogError("Box index out of bound " + boxIndex);
			return null;
		}
		return boxes[boxIndex];
	}
}
