/*
 * Booster pack card that plays an opening effect, then after a timed delay switches to a reveal
 * effect and lets the card rotate. Init must run before the card methods, because it initialises
 * child object references and finds the CardUI they use.
 */
using UnityEngine;

using SelroVan.GameData;

public class BoosterCardUI : MonoBehaviour
{
	public ObjectReference cardRef;

	public ObjectReference openingEffect;

	public ObjectReference revealEffect;

	protected float _revealTime;

	protected CardUI _cardUI;

	public void Init()
	{
		foreach (ObjectReference objRef in Utils.GetComponentsInChildren<ObjectReference>(transform))
		{
			objRef.Init();
		}

		if (_cardUI == null)
		{
			_cardUI = Utils.GetComponentInChildren<CardUI>(transform);
		}
	}

	public void HideCardImage()
	{
		_cardUI.HideCardImage();
	}

	public void SetCard(int cardId)
	{
		_cardUI.SetCard(CardsDB.Get(cardId));
	}

	public CardData GetCard()
	{
		return _cardUI.GetCard();
	}

	public void Show(float revealTime)
	{
		UIUtils.PlayTweens(gameObject, true, true, false);
		openingEffect.instance.SetActive(true);
		revealEffect.instance.SetActive(false);

		_revealTime = revealTime;

		// Enabling the component starts the countdown in Update, which disables it again once the
		// reveal fires, so the reveal happens once per Show. For example, a revealTime of 0.5 at
		// 60 frames per second fires after about 30 frames.
		enabled = true;
	}

	public void Update()
	{
		_revealTime -= Time.deltaTime;

		if (_revealTime > 0 == true)
		{
			return;
		}

		revealEffect.instance.SetActive(true);
		openingEffect.instance.SetActive(false);
		_cardUI.SetCanRotate(AllowCardRotation());

		enabled = false;
	}

	public void DisableRotation()
	{
		_cardUI.ResetRotation(false);
		_cardUI.SetCanRotate(false);
	}

	public bool IsRevealPlaying()
	{
		return openingEffect.instance.activeInHierarchy || revealEffect.instance.activeInHierarchy;
	}

	protected virtual bool AllowCardRotation()
	{
		return true;
	}

	public CardUI GetCardUI()
	{
		return _cardUI;
	}
}
