/*
 * A Unity component that clones a card prefab under a holder and shows how many copies of one card
 * there are, either as a number label with a changing background or as a visible stack of clones.
 * Init, run from Awake, builds the clones once; SetCard and SetCardsNum then push the card data
 * and count into them. OnPress, OnDragOut and Update share a hold timer: a press kept past
 * holdDuration fires the hold callback and swallows the click that follows. When no prefab is set,
 * Init returns early and SetCard does nothing.
 */
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using System;

// cardContainer is a holder for several cards, that can show them
// as a pack, or just increase cardNum when there are copies of the same card
public class CardContainer: MonoBehaviour
{
	public CardUI cardPrefab;
	public Transform cardHolder;
	public Transform cardPackOffset;
	public GameObject cardsNumPanel;
	public UILabel cardsNumLabel;
	public GameObject cardsNumBackNormal;
	public GameObject cardsNumBackNoCards;
	public GameObject cardsNumBackLimit;
	public GameObject upgradableHighlight;
	public CardUI card { get; private set; }
	public int cardsNum { get; private set; }
	/// <summary>
	/// With maxCardsInPack above zero, this makes Init create that many clones and shows the count
	/// by how many clones are active instead of by the label.
	/// </summary>
	public bool showAmmountAsPack = false;
	public bool notIncreaseWidgetDepth = false;
	public int maxCardsInPack = 0;

	public float holdDuration = 0.3f;

	private Action<CardContainer> _onClickCallback = null;
	private Action<CardContainer, bool> _onHoldCallback = null;
	private CardUI[] _cardsArray = null;
	private bool _isInited = false;
	private UIFixedRotate _rotator;
	private bool _isHoldTimerStarted = false;
	private float _holdTimer = 0.0f;
	private bool _ignoreClickCallback = false;

	private Action<CardContainer> _onUnPressCallback = null;

	public void Awake()
	{
		Init();
	}

	public void Init()
	{
		if (cardPrefab == null) {
			// This happens on the server
			return;
		}
		if (_isInited) {
			return;
		}
		_isInited = true;

		// For example, pack mode with maxCardsInPack 3 gives three clones; every other setting
		// gives one.
		int cardsInPack = (showAmmountAsPack && (maxCardsInPack > 0)) ? maxCardsInPack : 1;
		_cardsArray = new CardUI[cardsInPack];

		// Each clone is pushed back by the prefab's depth size plus one, so neighbouring clones
		// never interleave; with a depth size of 4, clone 2 is lowered by 10.
		int depthStep = UIUtils.GetDepthSize(cardPrefab.gameObject) + 1;

		Vector3 offset = Vector3.zero;
		if (cardPackOffset != null) 
		{
			offset = cardPackOffset.localPosition;
		}

		for (int i = 0; i < cardsInPack; i++) {
			CardUI newCard = Instantiate(cardPrefab) as CardUI;
			Utils.ParentTo(newCard.gameObject, cardHolder);

			// Clones fan out by whole multiples of the offset, with clone 0 at the holder's
			// origin.
			newCard.transform.localPosition = offset * i;
			if (!notIncreaseWidgetDepth) 
			{
				UIUtils.IncreaseWidgetDepth(newCard.gameObject, -i * depthStep);
			}
			_cardsArray[i] = newCard;

			// The first clone is the front-most, as its depth is lowered by zero, and it is the
			// one that rotation and GetCard work through.
			if (card == null) //first card
			{
				card = newCard;
				card.GetComponent<CardUI>().enabled = true;
			}
		}
		
		if (showAmmountAsPack)
		{
			UIUtils.SetActive(cardsNumPanel, false);
		}

		// The container's rotator is redirected to turn the first card's rotating object and stops
		// rotating on click. If the card has no rotator, _rotator becomes null and SetCanRotate
		// and ResetRotation then do nothing.
		_rotator = this.GetComponent<UIFixedRotate>();
		if (_rotator != null && card != null) 
		{
			var rotator2 = card.GetComponent<UIFixedRotate>();
			if (rotator2 != null)
			{
				_rotator.objectToRotate = rotator2.objectToRotate;
				_rotator.SetRotateOnClick(false);
			}
			else
			{
				_rotator = null;
			}
		}
	}

	public void Update()
	{
		if (_isHoldTimerStarted && _onHoldCallback != null)
		{
			_holdTimer += Time.deltaTime;
			if (_holdTimer >= holdDuration)
			{
				// The release that ends this press then skips the click callback, and OnPress
				// reports the end of the hold with false.
				_ignoreClickCallback = true;
				_holdTimer = 0.0f;
				_isHoldTimerStarted = false;
				_onHoldCallback(this, true);
			}
		}
	}

	public void SetCard(CardData card, int cardsNum)
	{
		if (_cardsArray == null) {
			// This happens on the server
			return;
		}
		foreach (var card2 in _cardsArray) 
		{
			card2.SetCard(card, true);
		}
		SetCardsNum (cardsNum);
	}

	public CardData GetCard()
	{
		if (card == null)
			return null;
		return card.GetCard ();
	}

	public void SetLimitCardsVisible(bool visible)
	{
		if (cardsNumBackLimit == null) {
			return;
		}
		UIUtils.SetActive (cardsNumBackLimit, visible);
		if (visible) {
			UIUtils.SetActive (cardsNumBackNoCards, false);
			UIUtils.SetActive (cardsNumBackNormal, false);
		} else {
			UpdateCardsNumBack ();
		}
	}

	public void IncreaseCardsNum()
	{
		SetCardsNum(cardsNum + 1);
	}

	public bool DecreaseCardsNum()
	{
		return SetCardsNum(cardsNum - 1);
	}

	/// <summary>
	/// A negative count is refused and the old one kept, so DecreaseCardsNum at zero returns false.
	/// </summary>
	public bool SetCardsNum(int newCardsNum)
	{
		if (newCardsNum < 0) {
			return false;
		}
		cardsNum = newCardsNum;
		
		if (showAmmountAsPack)
		{
			SetPackCardsCount (cardsNum);
		} else {
			SetCardsNumLabelValue(cardsNum);
		}

		return true;
	}

	public void SetListener(Action<CardContainer> onClickCallback)
	{
		_onClickCallback = onClickCallback;
	}

	public void SetHoldListener(Action<CardContainer, bool> onHoldCallback)
	{
		_onHoldCallback = onHoldCallback;
	}

	public void SeUnPressListener(Action<CardContainer> onUnPressCallback)
	{
		_onUnPressCallback = onUnPressCallback;
	}

	public void OnCardClick()
	{
		// The else branch clears the flag, so only the one click right after a hold is swallowed.
		if (_onClickCallback != null && !_ignoreClickCallback)
		{
			_onClickCallback(this);
		}
		else
		{
			_ignoreClickCallback = false;
		}
	}

	private void OnPress(bool isPressed)
	{
		// Only a press that reached the hold time reports its release to the hold listener.
		if (_ignoreClickCallback) {
			if (!isPressed && _onHoldCallback != null)
			{
				_onHoldCallback(this, false);
			}
		}
		_isHoldTimerStarted = isPressed;
		_holdTimer = 0.0f;

		if (isPressed) {
			_ignoreClickCallback = false;
		} else if (_onUnPressCallback != null)
		{
			_onUnPressCallback(this);
		}
	}

	private void OnDragOut()
	{
		// Dragging out counts as a release: it stops the timer and fires the unpress callback.
		OnPress (false);
	}

	private void SetCardsNumLabelValue(int num)
	{
		if(cardsNumLabel != null)
		{
			cardsNumLabel.text = num.ToString();
		}

		UpdateCardsNumBack ();
	}

	private void SetPackCardsCount(int cardsNum)
	{
		for (int i = 0; i < _cardsArray.Length; i++) 
		{
			// For example, three clones and a count of 1 leave only clone 0 active.
			bool active = i < cardsNum;
			UIUtils.SetActive (_cardsArray [i].gameObject, active);
			if (!active)
				_cardsArray [i].HideCardImage ();
		}
	}

	private void UpdateCardsNumBack()
	{
		// Without a no-cards object, a zero count falls through to the normal background.
		if (cardsNum == 0 && cardsNumBackNoCards != null) {
			UIUtils.SetActive (cardsNumBackNoCards, true);
			UIUtils.SetActive (cardsNumBackNormal, false);
		} else  {
			UIUtils.SetActive (cardsNumBackNoCards, false);
			UIUtils.SetActive (cardsNumBackNormal, true);
		}
	}

	public void SetCanRotate(bool canRotate)
	{
		if (card != null && _rotator != null) 
		{
			card.SetCanRotate(canRotate);
			_rotator.enabled = canRotate;
		}
	}

	public void ResetRotation()
	{
		if (_rotator != null && _rotator.enabled) 
		{
			_rotator.OnEnable();
			card.ResetRotation(false);
		}
	}

	public void SetUpgradable(bool isUpgradable)
	{
		UIUtils.SetActive (upgradableHighlight, isUpgradable);
	}

	public bool IsUpgradable()
	{
		return upgradableHighlight != null && upgradableHighlight.activeSelf;
	}

	public void SetDimmed(bool isDimmed)
	{
		// Dimming and depletion apply to every clone, not just the front one.
		Array.ForEach (_cardsArray, o => o.SetDimmed (isDimmed));
	}

	public void SetDepleted(bool isDepleted)
	{
		Array.ForEach (_cardsArray, o => o.SetDepleted (isDepleted));
	}

	public UIFixedRotate GetRotate()
	{
		return _rotator;
	}
}
