/*
 * Debug toggle on the U key that hides or shows the UI camera, each unit's HUD stats and damage
 * text, and the FPS counter. It disables itself when the scene has no UIRoot. The shown state
 * starts from the root's active flag and flips on each press.
 */
using UnityEngine;

public class HideUI : MonoBehaviour
{
	private GameObject _uiRoot;
	private Camera _uiCamera;
	private FPSCounter _fpsCounter;
	private bool _isActive;
	
	private void Awake()
	{
		UIRoot uiRootViaFind = (UIRoot)FindObjectOfType(typeof(UIRoot));
		
		if (uiRootViaFind == null)
		{
			enabled = false;
			return;
		}
		
		_uiRoot = uiRootViaFind.gameObject;

		UICamera uiCamViaFind = (UICamera)FindObjectOfType(typeof(UICamera));

		if (uiCamViaFind != null)
		{
			_uiCamera = uiCamViaFind.gameObject.camera;
		}

		_fpsCounter = (FPSCounter)FindObjectOfType(typeof(FPSCounter));
		
		_isActive = _uiRoot.activeSelf;
	}
	
	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.U))
		{
			if (_uiCamera != null)
			{
				_uiCamera.enabled = !_isActive;
			}

			// Units are searched again on every press, so units spawned later are included.
			var playerUnits = FindObjectsOfType(typeof(Unit));
			foreach (var player in playerUnits)
			{
				var hud = (player as Unit).GetHUD();
				if (hud != null)
				{
					hud.SetStatsVisible(!_isActive);
				}
				DamageTextSpawner damageTextSpawner = (player as Unit).GetComponent<DamageTextSpawner>();
				if(damageTextSpawner != null)
				{
					damageTextSpawner.SetVisible(!_isActive);
				}
			}

			if(_fpsCounter != null)
			{
				_fpsCounter.enabled = !_isActive;
			}

			_isActive = !_isActive;
		}
	}
}
