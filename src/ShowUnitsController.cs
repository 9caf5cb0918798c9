/*
 * Plays a short showcase of a group of units, advanced one step per frame by Update after Init.
 * Init resolves unit ids through GameLogic and hides their meshes. Update then shows the meshes
 * again, optionally with a spawn animation, and sends the camera along a track to a focus
 * transform. It waits for the camera to stop and be restored and for spawn animations to finish,
 * then cleans up. Update returns true while the sequence runs and false once it reaches
 * State.None, which is also where Init leaves it when there are no units or no camera movement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShowUnitsController
{
  
    /// <summary>
    /// Steps of the showcase; each Update call handles one step, and None means idle or finished.
    /// </summary>
    private enum State
    {
        None,
        PrepareTrack,
        StartTrack,
        ShowTrack,
        RestoreCamera,
    }

    private State _state;
    private CameraMovement _cameraMovement;
    /// <summary>
    /// Temporary focus object made by CalculatePosition for groups of two or more units; destroyed
    /// in the RestoreCamera step.
    /// </summary>
    private GameObject _gameObject;
    private List<int> _units;
    private List<Unit> _realUnits;
    private bool       _playTrack;
    private bool       _playSpawnAnimation;

    /// <summary>
    /// Countdown before the track starts; it is reset to zero, so the track starts on the first
    /// StartTrack frame with a positive Time.deltaTime, while a zero deltaTime keeps it waiting.
    /// </summary>
    private float _delayStartTrack;

    public ShowUnitsController()
    {
    }  

    /// <summary>
    /// Must be called before Update. The flags are stored first, then the state stays None, so
    /// Update does nothing, when the list is null or empty or no camera movement is available.
    /// </summary>
    public  void  Init(List<int> units, bool playTrack, bool playSpawnAnimation)
    {
        _state = State.None;

        _playTrack          = playTrack;
        _playSpawnAnimation = playSpawnAnimation;

        _delayStartTrack = 0.0f;

        if (units == null || units.Count == 0)
        {
            return;
        }

        _cameraMovement = SingletonOneScene<GameLogic>.Instance().GetCameraMovement();
        if (!HasCameraMovement())
        {
            return;
        }

        _units = units;
        _state = State.PrepareTrack;

        // Ids are resolved in list order, and each FindUnit result is stored as returned.
        _realUnits = new List<Unit>();
        units.ForEach((unitId) =>
        {
            _realUnits.Add(SingletonOneScene<GameLogic>.Instance().FindUnit(unitId));
        });
		
		// Meshes stay hidden until the PrepareTrack step turns them on again.
		foreach (var unit in _realUnits)
        {
            if ((unit as Unit).GetAnimation() != null)
            {
                (unit as Unit).GetAnimation().TurnOffMesh();
            }
        }
    }

    public bool Update()
    {
        switch (_state)
        {
            case State.None:
                {
                    break;
                }
            case State.PrepareTrack:
                {
                    // Runs once: every unit with an animation is shown again, and with the spawn
                    // flag its animator is first set to always animate, even when culled, before
                    // Spawn starts.
                    foreach (var unit in _realUnits)
                    {
                        var animation = (unit as Unit).GetAnimation();
                        if (animation == null)
                        {
                            continue;
                        }

                        if (_playSpawnAnimation) //во вьюхах идет анимация появления
                        {
                            if (animation.GetAnimator() != null)
                            {
                                animation.GetAnimator().cullingMode = AnimatorCullingMode.AlwaysAnimate;
                            }
							
                            animation.Spawn();
                            animation.TurnOnMesh();
                        }
                        else
                        {
                            animation.TurnOnMesh();
                        }
                    }

                    _delayStartTrack = 0.0f;
                    _state = State.StartTrack;
                    break;
                }
            case State.StartTrack:
                {
                    _delayStartTrack -= Time.deltaTime;
                    if (_delayStartTrack < 0.0f)
                    {
                        _delayStartTrack = 0.0f;
                        // CalculatePosition runs once, on the frame the countdown drops below
                        // zero, and a single-unit list is passed as the one-enemy flag.
                        StartTrack(CalculatePosition(), -1, _units.Count == 1);
                    }
                    break;
                }
            case State.ShowTrack:
                {
                    // Waits for the camera to stop; the saved camera transform is restored only
                    // when a track was played.
                    if (!_cameraMovement.IsMove())
                    {
                        if (_playTrack)
                        {
                            _cameraMovement.RestoreTransform(true);
                        }
                        _state = State.RestoreCamera;
                    }
                    break;
                }
            case State.RestoreCamera:
                {
                    // Finishes only when the camera is idle and no unit is still spawning;
                    // otherwise this step repeats next frame.
                    bool result = !_cameraMovement.IsMove();
                    foreach (var unit in _realUnits)
                    {
                        UnitAnimation animation = (unit as Unit).GetAnimation();
                        if (animation != null)
                        {
                            result &= !animation.IsSpawn();
                        }
                    }

                    if (result)
                    {
                        if (_gameObject != null)
                        {
                            GameObject.DestroyImmediate(_gameObject);
                            _gameObject = null;
                        }

                        _state = State.None;

                        // Units whose culling was set to AlwaysAnimate in PrepareTrack get
                        // CullUpdateTransforms back.
                        foreach (var unit in _realUnits)
                        {
                            UnitAnimation animation = (unit as Unit).GetAnimation();
                            if (_playSpawnAnimation && animation != null && animation.GetAnimator() != null)
                            {
                                animation.GetAnimator().cullingMode = AnimatorCullingMode.CullUpdateTransforms;
                            }
                        }
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }

        return (_state != State.None);
    }

    private  bool HasCameraMovement()
    {
        return _cameraMovement != null;
    }

    /// <summary>
    /// The camera track uses the first unit's animation type, or Human when it has no animation;
    /// the state moves to ShowTrack even when no track is played.
    /// </summary>
    private void StartTrack(Transform transform, int trackId, bool oneEnemy)
    {
        if (_playTrack)
        {
            UnitAnimation.UnitType type = UnitAnimation.UnitType.Human;
            if (_realUnits[0].GetAnimation() != null)
            {
                type = _realUnits[0].GetAnimation().unitType;
            }

            _cameraMovement.StartShowTrackMove(new Transform[] { transform }, trackId, type, false);
        }
        _state = State.ShowTrack;
    }
    /// <summary>
    /// A single unit's own transform is used directly and no temporary object is made. For more
    /// units the focus is the center of the axis-aligned box around their positions: units at
    /// (0,0,0) and (4,0,2) give min (0,0,0), max (4,0,2) and center (2,0,1).
    /// </summary>
    private Transform CalculatePosition()
    {
        if(_realUnits.Count == 1)
        {   
            return _realUnits[0].transform;
        }
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        Bounds b = new Bounds();
        foreach (Unit unit in _realUnits)
        {
            Vector3 pos = unit.transform.position;
            min = Vector3.Min(min, pos);
            max = Vector3.Max(max, pos);
        }
        b.SetMinMax(min, max);

        _gameObject = new GameObject();
        _gameObject.transform.position = b.center;

        // The focus takes the rotation of a randomly chosen unit, then its yaw, after
        // Utils.ClampAngle, is moved by a random amount from -30 to 30 degrees: a clamped yaw of
        // 90 yields a value from 60 to 120.
        Unit u = _realUnits[UnityEngine.Random.Range(0, _realUnits.Count)];
        _gameObject.transform.rotation = u.transform.rotation;
        
        Quaternion rot = _gameObject.transform.rotation;
        Vector3 euler = rot.eulerAngles;
        euler.y = Utils.ClampAngle(euler.y);
        euler.y = UnityEngine.Random.Range(euler.y - 30.0f, euler.y + 30.0f);
        rot.eulerAngles = euler;
        _gameObject.transform.rotation = rot;

        return _gameObject.transform;
    }
}
