using UnityEngine;

// The x-ray look of a killing shot: its camera and screen effects are on while a unit shows its bones.
public class XRayManager : SingletonOneScene<XRayManager>
{
	public Camera xRayCamera;
	public GameObject[] xRayEffects = new GameObject[0];

	private bool _isXRay;

	private void Awake()
	{
		SetVisible(false);
	}

	public void StartXRay()
	{
		if (_isXRay)
		{
			return;
		}
		_isXRay = true;
		SetVisible(true);
	}

	public void EndXRay()
	{
		if (!_isXRay)
		{
			return;
		}
		_isXRay = false;
		SetVisible(false);
	}

	private void SetVisible(bool visible)
	{
		if (xRayCamera != null)
		{
			xRayCamera.enabled = visible;
		}
		if (xRayEffects == null)
		{
			return;
		}
		foreach (GameObject effect in xRayEffects)
		{
			if (effect != null)
			{
				effect.SetActive(visible);
			}
		}
	}
}
