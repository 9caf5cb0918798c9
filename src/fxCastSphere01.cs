/*
 * Hides itself at Start, and StartTestFx toggles it off and on to re-run its enable-time logic.
 */
using UnityEngine;

public class fxCastSphere01 : MonoBehaviour {


	void Start () {
    gameObject.SetActive(false);
	}
	
  public void StartTestFx()
  {
    gameObject.SetActive(false);
    gameObject.SetActive(true);
  }
}
