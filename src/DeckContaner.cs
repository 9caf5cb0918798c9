/*
 * Wraps one instantiated DeckUI2 under a holder transform, forwards deck data, localization, label
 * text and button enabling to it, and tells a tap apart from a press-and-hold. OnPress starts a
 * timer that Update advances. Once holdDuration passes, the hold callback fires with true and the
 * next OnDeckClick is swallowed. On release, OnPress fires the hold callback with false. The
 * forwarding methods act on whatever deckPrefab holds, which is the clone only after Init has run.
 */
using System;
using UnityEngine;
using SelroVan.GameData;

public class DeckContaner : MonoBehaviour
{
	public DeckUI2 deckPrefab;
	public Transform deckHolder;
	public UILabel cardsNumLabel;
	public GameObject cardsNumBackLimit;

	public int cardsNum { private set; get; }
	
	private Action<DeckContaner> _onClickCallback;
	private Action<DeckContaner,bool> _onHoldCallback;
	private bool _isInited = false;

	private bool _isHoldTimerStarted;
	private float _holdTimer;
	private bool _ignoreClickCallback;

	public float holdDuration = 0.3f;
	
	public void Awake()
	{
		Init();
	}

	public void Init()
	{
		// Skips when no prefab is assigned or the clone already exists, so an explicit Init after
		// Awake does not clone twice.
		if ( deckPrefab == null || _isInited )
		{
			return;
		}
		_isInited = true;

		// From here on the field holds the clone rather than the assigned prefab.
		deckPrefab = Instantiate(deckPrefab) as DeckUI2;
		// DeckUI2.ShowDeck passes this back reference to the click action.
		deckPrefab.contenerRoot = this;
		Utils.ParentTo(deckPrefab.gameObject, deckHolder);
		deckPrefab.transform.localPosition = Vector3.zero;
	}

	public void Update()
	{
		// Time accumulates only during a press and only with a hold listener set: at 60 fps, about
		// 0.0167 s per frame, the default 0.3 s fires on roughly the 18th frame.
		if ( _isHoldTimerStarted && _onHoldCallback != null)
		{
			_holdTimer += Time.deltaTime;
			if ( _holdTimer >= holdDuration )
			{
				// Marks the press as a hold, so the following click is consumed and the release
				// reports the hold's end.
				_ignoreClickCallback = true;
				_holdTimer = 0f;
				_isHoldTimerStarted = false;
				_onHoldCallback.Invoke(this, true);
			}
		}
	}

	public void SetDeck(DeckData deck, int cardsNum)
	{
		deckPrefab.SetDeck(deck);
	}

	public void UpdateLocalization()
	{
		deckPrefab.UpdateLocalization();
	}

	public void SetTargets()
	{
	}

	public DeckData GetDeck()
	{
		if ( deckPrefab == null )
		{
			return null;
		}

		return deckPrefab.GetDeck();
	}

	public void SetListener(Action<DeckContaner> onClickCallback)
	{
		_onClickCallback = onClickCallback;
		// The same listener also reaches DeckUI2, which invokes it only after the armor unlock
		// check.
		deckPrefab.SetAction(onClickCallback);
	}

	public void SetHoldListener(Action<DeckContaner,bool> onHoldCallback)
	{
		_onHoldCallback = onHoldCallback;
	}
	
	public void OnDeckClick()
	{
		// Consumes exactly one click after a hold by clearing the flag instead of invoking.
		if ( _onClickCallback != null && !_ignoreClickCallback )
		{
			_onClickCallback.Invoke(this);
		}
		else
		{
			_ignoreClickCallback = false;
		}
	}
	
	private void OnPress(bool isPressed)
	{
		// Reports the end of a hold only when the hold actually fired during this press.
		if ( _ignoreClickCallback && !isPressed && _onHoldCallback != null )
		{
			_onHoldCallback.Invoke(this, false);
		}

		_isHoldTimerStarted = isPressed;
		_holdTimer = 0f;
		if ( isPressed )
		{
			// A fresh press clears the flag so a stale hold cannot swallow a later tap.
			_ignoreClickCallback = false;
		}
	}

	public void UpdateCardsNumBack(string text)
	{
		deckPrefab.cardInDeck.text = text;
	}

	public void EnableButton( bool enable )
	{
		deckPrefab.SetButtonActive( enable );
	}
}
