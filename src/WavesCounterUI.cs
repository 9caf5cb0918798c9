/*
 * Shows a popup with the arena wave number whenever the quest state reports a new positive wave.
 * Awake clones the popup under popupsRoot and finds its Text label, Init hides the counter outside
 * arenas, and QuestChanged reads the ArenaWave parameter and ignores repeated values.
 */
using UnityEngine;
using SelroVan.QuestEvents;

public class WavesCounterUI : MonoBehaviour
{
	private QuestEventManager 		_questEventManager;
	private int						_currentWave = -1;

	public Transform				popupsRoot;
	public PopupFxUI				popupFx;
	private UILabel					_waveLabel;

	private void Awake()
	{
		if (popupFx == null)
		{
			Log.Error("Missing fields!");
			return;
		}
		// From here on the field holds the clone, not the prefab.
		popupFx = Utils.InstatiateAndParent<PopupFxUI>(popupFx, popupsRoot, false);
		Transform labelTransform = popupFx.transform.FindChild("Text");
		_waveLabel = labelTransform != null ? labelTransform.GetComponent<UILabel>() : null;
	}

	public bool Init(QuestEventManager questEventManager)
	{
		_questEventManager = questEventManager;
		if (!_questEventManager.IsArena())
		{
			gameObject.SetActive(false);
			return false;
		}
		bool isActive = gameObject.activeSelf;
		UIUtils.SetActive(gameObject, true);
		
		return true;
	}

	public void QuestChanged()
	{
		if (_questEventManager == null)
		{
			return;
		}
		int wave = _questEventManager.GetGlobalParameterValueByName("ArenaWave");
		if (wave > 0 && wave != _currentWave)
		{
			_currentWave = wave;
			if (_waveLabel != null)
			{
				_waveLabel.text = wave.ToString();
				popupFx.gameObject.SetActive(true);
 			}
		}
	}
}
