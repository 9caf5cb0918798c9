/*
 * Handles the back key (Escape) game-wide by trying handlers in a fixed order. An active
 * interstitial swallows the press; otherwise the newest popup closes, or else the newest back
 * action runs. Failing those, the in-game menu opens, or in the lobby the current screen's named
 * listener runs, or the main lobby screen asks to exit. Popups and back actions are stacks
 * consumed one per press.
 */
using System.Collections.Generic;

using UnityEngine;
using SelroVan.GameData;

public class HardwareButtonController : SingletonCrossScene<HardwareButtonController>
{
	private Dictionary<string, FuncBack> _listeners = new Dictionary<string, FuncBack>();
	private List<GameObject> _popups = new List<GameObject>();
	private List<FuncBack> _back_actions = new List<FuncBack>();
	private bool _istut;

	public bool isTutorial
	{
		get
		{
			return _istut;
		}
		set
		{
			_istut = value;
		}
	}

	public void Subscribe(string name, FuncBack listener)
	{
		// Registering a second listener under the same screen name replaces the first.
		_listeners[name] = listener;
	}

	public void Init()
	{
	}

	public void Subscribe(GameObject popup)
	{
		if (!_popups.Contains(popup))
		{
			_popups.Add(popup);
		}
	}

	public void Subscribe(FuncBack act)
	{
		_back_actions.Add(act);
	}

	public void Unsubscribe(string name)
	{
		if (!_listeners.ContainsKey(name))
		{
			return;
		}
		_listeners.Remove(name);
	}

	public void Unsubscribe(GameObject popup)
	{
		_popups.Remove(popup);
	}

	public void Unsubscribe(FuncBack act)
	{
		_back_actions.Remove(act);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !_istut)
		{
			// HandleEscapeEvent returns false only after it removes a popup that was null or
			// already inactive. The loop therefore drops stale popups until one closes or another
			// handler runs; for example, two stale popups on top of an open one take three passes.
			while (!HandleEscapeEvent())
			{
			}
		}
	}

	public void OnDialogEvent(CEvent e)
	{
		// Event data of 0 quits the application; any other value does nothing.
		if ((int)e.data == 0)
		{
			Application.Quit();
		}
	}

	public void Reset()
	{
		_popups.Clear();
		_back_actions.Clear();
	}

	private bool HandleEscapeEvent()
	{
		if (SingletonCrossScene<AdsHelper>.Instance() != null && SingletonCrossScene<AdsHelper>.Instance().IsInterstitialActive())
		{
			return true;
		}
		if (_popups.Count > 0)
		{
			GameObject gameObject = _popups[_popups.Count - 1];
			_popups.RemoveAt(_popups.Count - 1);
			if (gameObject != null && gameObject.activeSelf)
			{
				gameObject.SetActive(false);
				return true;
			}
			return false;
		}
		else if (_back_actions.Count > 0)
		{
			FuncBack funcBack = _back_actions[_back_actions.Count - 1];
			_back_actions.RemoveAt(_back_actions.Count - 1);
			funcBack();
			return true;
		}
		if (SingletonOneScene<GameLogic>.IsExists())
		{
			SingletonOneScene<GameLogic>.Instance().gameUi.OnMenuClick();
			return true;
		}
		if (SingletonOneScene<LobbyUI>.IsExists())
		{
			string currentScreenName = SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName();
			if (currentScreenName == "_MainLobbyScreen")
			{
				MobileNativeDialog mobileNativeDialog = new MobileNativeDialog(null, Localization.Get("exit_game_text"), Localization.Get("button_ok"), Localization.Get("button_cancel"));
				mobileNativeDialog.addEventListener("complete", OnDialogEvent);
			}
			else if (_listeners.ContainsKey(currentScreenName))
			{
				_listeners[currentScreenName]();
			}
			else
			{
				Debug.LogError("Window " + currentScreenName + " is null");
			}
			return true;
		}
		return true;
	}
}
