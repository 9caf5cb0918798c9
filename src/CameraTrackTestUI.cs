/*
 * On click, passes every Unit found in the scene at Awake to the first CameraTrackManager found,
 * then plays it on the main camera with start argument 0.
 */
using UnityEngine;

public class CameraTrackTestUI : MonoBehaviour
{

    private CameraTrackManager _trackManager;
    private Unit[] _units;


    void Awake()
    {
        _trackManager = FindObjectOfType(typeof(CameraTrackManager)) as CameraTrackManager; ;
        _units = FindObjectsOfType(typeof(Unit)) as Unit[];
    }

    public void OnPlayClick()
    {
        if (_trackManager == null || _units == null)
        {
            return;
        }
        
        _trackManager.Prepare(_units);
        _trackManager.Play(Camera.main, 0);
    }

}
