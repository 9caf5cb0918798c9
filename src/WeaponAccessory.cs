/*
 * Shows or hides one weapon accessory: it switches its own object along with the objects in
 * turnOnList, and switches the objects in turnOffList the opposite way. Weapon reads the mesh-name
 * arrays when equipping.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponAccessory : MonoBehaviour 
{
	public WeaponAccessoryTypes type;

	public List<GameObject> turnOnList;
	public List<GameObject> turnOffList;

    public string[] turnOnMesh;
    public string[] turnOffMesh;

	public void SetVisible(bool visible)
	{
		// Returns early when already in the requested state, so the linked objects are not toggled
		// again.
		if (visible == gameObject.activeSelf)
		{
			return;
		}

		gameObject.SetActive(visible);

		SetObjectsVisible(turnOnList, visible);
		SetObjectsVisible(turnOffList, !visible);
	}

	public bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	void SetObjectsVisible(List<GameObject> objects, bool visible)
	{
		if (objects == null)
		{
			return;
		}

		foreach (GameObject obj in objects)
		{
			obj.SetActive(visible);
		}
	}
}
