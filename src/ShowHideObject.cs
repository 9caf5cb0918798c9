/*
 * Over showTime seconds after enabling, fades a MeshRenderer's material alpha from 0 to 1 when
 * show is set, or from 1 to 0 otherwise.
 */
using UnityEngine;

public class ShowHideObject : MonoBehaviour {

	public float showTime = 1f;

	public bool show = true;

	private float _time=0;

	public MeshRenderer renderer;

	public Color cachedColor = Color.black;

	void OnEnable()
	{
		if(showTime<=0) return;
		_time = showTime;
	}

	void Update()
	{
		if(_time<=0) return;
		_time -= Time.deltaTime;
		if(_time<=0) _time  = 0;

		// Here v falls from 1 to 0; e.g. halfway through, v is 0.5 and alpha is 0.5 either way.
		var v = _time / showTime;
		if(show) 
      cachedColor.a = 1f - v;
    else 
      cachedColor.a = v;

		renderer.material.color = cachedColor;
	}
}
