/*
 * Each frame, stretches a two-point LineRenderer between the world positions of two assigned
 * objects, provided both are still assigned.
 */
using UnityEngine;

public class FXLightningActive : MonoBehaviour {
  [SerializeField]
  private GameObject StartPointObject;
  [SerializeField]
  private GameObject EndPointObject;
  private LineRenderer linerenderer;
  private Vector3[] points = new Vector3[2];

	// Use this for initialization
	void Start () {
    linerenderer = gameObject.GetComponent<LineRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
    // If either end is missing, the line keeps its last positions.
    if (StartPointObject && EndPointObject)
    {
      points[0] = (StartPointObject.transform.position);
      points[1] = (EndPointObject.transform.position);
      linerenderer.SetPosition(0, points[0]);
      linerenderer.SetPosition(1, points[1]);
    }
	}
}
