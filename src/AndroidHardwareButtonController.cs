/*
 * Handles the Escape key, which is also Android's back button, each frame unless tutorial mode is
 * set. Three registries feed it: popup objects, a stack of one-shot back actions, and callbacks
 * keyed by lobby screen name. On a press it closes the newest popup first. Otherwise it runs and
 * drops the newest back action, otherwise opens the game menu if a GameLogic exists, otherwise
 * acts on the lobby's current screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class AndroidHardwareButtonController : SingletonCrossScene<AndroidHardwareButtonController>
{

	bool _istut = false;
	public bool isTutorial
	{
		get { return _istut; }
		set { _istut = value; }
	}

	private Dictionary<string, FuncBack> _listeners = new Dictionary<string, FuncBack>();
	public void Subscribe(string name, FuncBack listener)
	{
		// A name that is already registered keeps its first listener, and the new one is ignored.
		if (!_listeners.ContainsKey(name)) _listeners.Add(name, listener);
	}

	public void Init(){

	}
	
	private List<GameObject> _popups = new List<GameObject>();
	public void Subscribe(GameObject popup)
	{
		if (!_popups.Contains(popup)) _popups.Add(popup);
	}
	
	private List<FuncBack> _back_actions = new List<FuncBack>();
	/// <summary>
	/// Duplicates are allowed, and each Escape press consumes only one entry.
	/// </summary>
	public void Subscribe(FuncBack act)
	{
		_back_actions.Add(act);
	}

	public void Unsubscribe(string name)
	{
		if (_listeners.ContainsKey(name)) _listeners.Remove(name);
	}
	
	public void Unsubscribe(GameObject popup)
	{
		_popups.Remove(popup);
	}
	
	public void Unsubscribe(FuncBack act)
	{
		_back_actions.Remove(act);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !_istut)
		{
			if (_popups.Count > 0) 
			{
				// Closing the language dialog also shows the oldest registered popup again.
				if(_popups[_popups.Count - 1].name == "DialogLanguages")
				{
					_popups[_popups.Count - 1].SetActive(false);
					_popups.RemoveAt(_popups.Count - 1);
					_popups[0].SetActive(true);
				}
				else
				{
					_popups[_popups.Count - 1].SetActive(false);
					_popups.RemoveAt(_popups.Count - 1);
				}
			}
			else if (_back_actions.Count > 0) {
				_back_actions[_back_actions.Count - 1]();
				_back_actions.RemoveAt(_back_actions.Count - 1);
			}
			else if(SingletonOneScene<GameLogic>.IsExists())
			{
				SingletonOneScene<GameLogic>.Instance().gameUi.OnMenuClick();
			}
			else if(SingletonOneScene<LobbyUI>.IsExists())
			{
				string current_win = SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName();
				// On the main lobby screen, Escape asks to confirm leaving the game instead of
				// going back.
				if ( current_win =="_MainLobbyScreen" )
				{
					MobileNativeDialog exitListener = new MobileNativeDialog(null, Localization.Get("exit_game_text"), Localization.Get("button_ok"), Localization.Get("button_cancel"));
					exitListener.addEventListener("complete", OnDialogEvent);					
				}
				else if(_listeners.ContainsKey(current_win))
				{
					_listeners[current_win]();
				}
				else
				{
					Debug.LogError("Window " + current_win + " is null");
				}
			}
		}
	}

	public void OnDialogEvent(CEvent e)
	{
		// Only button index 0 quits the app; any other index leaves the game running.
		int btn = (int)e.data;
		if (btn == 0)
		{
			Application.Quit();
		}

	}
}
