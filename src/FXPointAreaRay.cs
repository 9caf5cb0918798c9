/*
 * Each frame, casts a ray along this object's forward axis and, when EndMove is set, moves End to
 * the hit point.
 */
using UnityEngine;

public class FXPointAreaRay : MonoBehaviour {

  RaycastHit hit = new RaycastHit();
  Vector3 pos;

  [SerializeField]
  Transform End;

  [SerializeField]
  bool EndMove;
	
	void Start () {

	}
	
	void Update () {
    if (Physics.Raycast(transform.position, transform.forward, out hit))
    {
     if(EndMove) End.position = hit.point;               
    }
	}
}
