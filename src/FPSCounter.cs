/*
 * Measures frames per second, averaging over windows of updateInterval seconds and storing the
 * result as text in fpsText.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour {

	private string 		fpsText;
	public string		text;
	public GUIStyle		guiStyle;
	private float		accum;
	private int			frames;
	private float		timeleft;
	public float		updateInterval = 0.5f;
	
	void Update()
	{
		timeleft -= Time.deltaTime;
		accum += Time.timeScale / Time.deltaTime;
		++frames;
		
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 )
		{
			// Averages the per-frame rates scaled by timeScale: thirty frames of 1/60 s at
			// timeScale 1 give accum 1800, so fps is 60. timeleft starts at zero, so the first
			// window closes after a single frame.
			int fps = (int) (accum / frames);
			fpsText = "" + fps;
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
