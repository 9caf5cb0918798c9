/*
 * Lock overlay for one armor type and squad mate that plays an unlock animation the first time
 * both are unlocked. Setup hides the overlay at once if the armor is already unlocked and its
 * animation was seen before, a flag kept in PlayerPrefs. Otherwise Update polls the account each
 * frame and launches the animation once. LockAnimationEnded then stores the flag, hides the
 * overlay and releases input.
 */
using System;
using UnityEngine;

using SelroVan.GameData;

public class ArmorLockUI : MonoBehaviour
{
	public Action animStartCallback;

	public Action animEndCallback;

	public bool dontStartAnimation = false;

	private AccountData.ArmorType _type;

	private AccountData.Mate _mate;

	private bool _unlockWatchEnabled = true;

	public void Setup(AccountData.ArmorType type, AccountData.Mate mate = AccountData.Mate.Mate1, Action callback = null)
	{
		_type = type;
		_mate = mate;
		animStartCallback = callback;

		bool mateIsUnlocked = (ServerRequest.account != null) ? ServerRequest.account.IsMateUnlocked(mate) : false;
		if ((int)type == 0 && mateIsUnlocked == true)
		{
			gameObject.SetActive(false);
			SendCallback(animStartCallback);
			return;
		}

		// mateIsUnlocked is only true when the account exists, so this call never receives a null
		// account.
		if (mateIsUnlocked == true && ServerRequest.account.IsArmorUnlocked(type))
		{
			// The key joins the object's hierarchy path with the armor type name, so each lock
			// instance keeps its own seen flag.
			string key = "lobby_unlock_seen_" + NGUITools.GetHierarchy(gameObject) + _type.ToString();
			int isSeen = PlayerPrefs.GetInt(key, 0);
			if (isSeen != 0)
			{
				gameObject.SetActive(false);
				SendCallback(animStartCallback);
			}
		}
	}

	public void Update()
	{
		if (_unlockWatchEnabled == false || dontStartAnimation)
		{
			return;
		}

		if (ServerRequest.account != null && ServerRequest.account.IsArmorUnlocked(_type) && ServerRequest.account.IsMateUnlocked(_mate))
		{
			_unlockWatchEnabled = false;
			LaunchAnimation();
		}
	}

	public void LockAnimationEnded()
	{
		string key = "lobby_unlock_seen_" + NGUITools.GetHierarchy(gameObject) + _type.ToString();
		PlayerPrefs.SetInt(key, 1);
		PlayerPrefs.Save();

		gameObject.SetActive(false);
		SendCallback(animEndCallback);

		if (UICamera.fixedInputHandler == gameObject)
		{
			UICamera.fixedInputHandler = null;
		}
	}

	public void LaunchAnimation()
	{
		SendCallback(animStartCallback);
		transform.GetChild(0).gameObject.SetActive(true);
		GetComponent<UISprite>().enabled = false;

		UICamera.fixedInputHandler = gameObject;
	}

	private void SendCallback(Action callback)
	{
		if(callback != null)
			callback.Invoke();
	}
}
