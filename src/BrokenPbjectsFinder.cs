using UnityEngine;

/// <summary>
/// Component holding scene transforms assigned in the Inspector.
/// </summary>
public class BrokenPbjectsFinder : MonoBehaviour
{
	public Transform[] sceneObjects;

	void Start ()
	{


	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
