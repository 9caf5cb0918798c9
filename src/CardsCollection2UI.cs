/*
 * Shows a card collection as a paged grid of pooled container views, with a detail strip that
 * opens for one selected card group. Init takes numCol × numRow containers and ten strip cards
 * from the lobby pools, creates a CardsCollectionData2 and registers this component as its
 * listener. Reposition lays out the data page the collection currently points at, and the
 * collection's notifications call back in to schedule that layout. Paging by buttons or horizontal
 * drag deactivates the panel, and OnEndDisappearAnim starts a coroutine that lays out the new page
 * and shows the panel again. Most public methods expect Init to have run, which CheckInited
 * guards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class CardsCollection2UI : MonoBehaviour, CardsCollectionData2.IListener
{
	public enum Mode
	{
		Normal = 0,
		Evolve,
		Disassemble
	}

	/// <summary>
	/// Normal puts the grid's top-left at the transform origin. Centered centres the grid on the
	/// origin. CenteredIfFits centres it unless it is wider or taller than the panel's clip region,
	/// and then aligns it to that region's edge.
	/// </summary>
	public enum Alignment
	{
		Normal = 0,
		Centered,
		CenteredIfFits
	}

	public Alignment alignment;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>
	/// numCol and numRow are clamped to at least 1 in Init, and their product sets both the page
	/// size and how many containers the first Init takes from the pool.
	/// </summary>
	public int numCol = 4;
	public int numRow = 3;
	public UILabel pageNumberLabel;
	public GameButtonUI prevPageButton;
	public GameButtonUI nextPageButton;
	public GameObject pageControllers;
	public GameObject filtersButton;
	public GameObject collectionRoot;
	public GameObject selectedCardsRoot;
	public UICardScroll selectedCardsGrid;
	public UILabel cardsInDeckLabel;
	public GameObject labelNoCard;
	private bool _initDone;
	private UIPanel _panel;
	/// <summary>
	/// Set through repositionNow and consumed by Update or Reposition.
	/// </summary>
	private bool _needReposition;
	private int _itemsPerPage;
	private CardsCollectionData2 _collecton;
	private List<CardLevelsContainer2> _cardLevelsContainers;
	/// <summary>
	/// Non-null only while the detail strip is open for this view container.
	/// </summary>
	private CardLevelsContainer2 _selectedCardLevelsContainer;
	private List<CardContainer> _selectedCardContainers;
	private Action<CardLevelsContainerData2> _onContainerClick;
	private Action<CardLevelsContainerData2, CardContainer> _onCardClick;
	private Mode _mode = Mode.Normal;
	/// <summary>
	/// A component greater than zero replaces that axis of the collider size with that fraction of
	/// the screen size.
	/// </summary>
	public Vector2 pageColliderRelativeSize = Vector2.zero;
	public float cardLevelContainerScale = 1f;
	/// <summary>
	/// Kept as an int so that -1 can mean no armor filter is in effect.
	/// </summary>
	private int _currentArmorType = -1;

	/// <summary>
	/// Horizontal drag since the last press, where a full screen width equals 5, so the 0.5
	/// threshold is one tenth of the screen width.
	/// </summary>
	private float _dragAmount;
	/// <summary>
	/// Set once a drag has switched the page, so the rest of that gesture is ignored until the next
	/// press or release.
	/// </summary>
	private bool _ignoreDrag;
	private bool _dragDisabled;
	/// <summary>
	/// True from the moment the panel is hidden for a page change until the coroutine shows it
	/// again, so a second page step cannot start another hide.
	/// </summary>
	private bool _waitAnimationFinishCallback;

	/// <summary>
	/// Setting true marks a pending layout and enables the component so Update runs once. Setting
	/// false does nothing.
	/// </summary>
	public bool repositionNow
	{
		get
		{
			return this._needReposition;
		}
		set
		{
			if (value)
			{
				this._needReposition = true;
				base.enabled = true;
			}
		}
	}

	private void Awake()
	{
		this.CheckInited();
	}

	/// <summary>
	/// Detaches from the collection so it no longer calls back into a destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		if (this._collecton != null)
		{
			this._collecton.Clear();
			this._collecton.SetListener(null);
		}
	}

	public void CheckInited()
	{
		if (!this._initDone)
		{
			this.Init();
		}
	}

	/// <summary>
	/// Returns the view to its start state: links and data cleared, strip closed and its tweens
	/// reset, page controls and dragging enabled. Needs Init to have run, because it reads the
	/// container list and the panel.
	/// </summary>
	public void Clear()
	{
		foreach (CardLevelsContainer2 current in this._cardLevelsContainers)
		{
			current.RemoveLinkedCards();
		}
		if (this._collecton != null)
		{
			this._collecton.Clear();
		}
		this._selectedCardLevelsContainer = null;
		this.selectedCardsRoot.gameObject.SetActive(false);
		UIUtils.ClearCardsTextures(this.selectedCardsRoot.gameObject);
		this._currentArmorType = -1;
		UIUtils.ResetTweens(this._panel.gameObject, false, false);
		UIUtils.ResetTweens(this.selectedCardsRoot, true, false);
		UIShowHide component = this._panel.GetComponent<UIShowHide>();
		component.isActivated = true;
		component = this.selectedCardsRoot.GetComponent<UIShowHide>();
		component.isActivated = false;
		this.SetActiveButtonPage(true);
		this._ignoreDrag = false;
		this._dragDisabled = false;
	}

	private void SetActiveButtonPage(bool active)
	{
		UIUtils.SetActive(this.pageControllers, active, false);
		UIUtils.SetActive(this.filtersButton, active, false);
	}

	/// <summary>
	/// Only stores the mode. Nothing is redrawn until a visual update reads it.
	/// </summary>
	public void SetMode(Mode mode)
	{
		if (mode == this._mode)
		{
			return;
		}
		this._mode = mode;
	}

	public void SetCurrentArmorType(AccountData.ArmorType armorType)
	{
		this._currentArmorType = (int)armorType;
	}

	public void SetVisible(bool visible)
	{
		this.collectionRoot.SetActive(visible);
	}

	/// <summary>
	/// Returns true only if the strip was open and has now been closed.
	/// </summary>
	public bool CloseSelectedCard()
	{
		return this.OnCloseSelectedCards();
	}

	public void SetContainerClickCallback(Action<CardLevelsContainerData2> onContainerClick)
	{
		this._onContainerClick = onContainerClick;
	}

	public void SetCardClickCallback(Action<CardLevelsContainerData2, CardContainer> onCardClick)
	{
		this._onCardClick = onCardClick;
	}

	public CardsCollectionData2 GetCollection()
	{
		this.CheckInited();
		return this._collecton;
	}

	public List<CardLevelsContainer2> GetCardLevelContainers()
	{
		return this._cardLevelsContainers;
	}

	public List<CardContainer> GetSelectedCardContainers()
	{
		return this._selectedCardContainers;
	}

	public void SetDragDisabled(bool disabled)
	{
		this._dragDisabled = disabled;
	}

	/// <summary>
	/// Advances the data page and returns whether it moved. It closes the strip, points the panel's
	/// position tween at negative x and deactivates the panel. If a hide is already pending, the
	/// page still moves but no second hide starts.
	/// </summary>
	public bool NextPage()
	{
		bool result = false;
		if (this._collecton.NextPage())
		{
			this.OnCloseSelectedCards();
			if (!this._waitAnimationFinishCallback)
			{
				TweenPosition component = this._panel.GetComponent<TweenPosition>();
				if (component != null)
				{
					component.from.x = Mathf.Abs(component.from.x) * -1f;
				}
				this._waitAnimationFinishCallback = true;
				UIUtils.SetActive(this._panel.gameObject, false, false);
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Mirrors NextPage, but the position tween points at positive x.
	/// </summary>
	public bool PrevPage()
	{
		bool result = false;
		if (this._collecton.PrevPage())
		{
			this.OnCloseSelectedCards();
			if (!this._waitAnimationFinishCallback)
			{
				TweenPosition component = this._panel.GetComponent<TweenPosition>();
				if (component != null)
				{
					component.from.x = Mathf.Abs(component.from.x);
				}
				this._waitAnimationFinishCallback = true;
				UIUtils.SetActive(this._panel.gameObject, false, false);
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Continues only when a page switch is pending and the strip is closed. The coroutine then
	/// lays out the new page and shows the panel.
	/// </summary>
	public void OnEndDisappearAnim()
	{
		if (!this.selectedCardsRoot.gameObject.activeSelf && this._waitAnimationFinishCallback)
		{
			base.StartCoroutine(this.UpdateAndRunFadeOutAnimation());
		}
	}

	/// <summary>
	/// The page-size update runs on every call, and the rest runs once. Changing numCol or numRow
	/// later changes the collection's page size but not the number of pooled containers, and
	/// Reposition stops at that count.
	/// </summary>
	protected void Init()
	{
		if (this.numRow <= 0)
		{
			this.numRow = 1;
		}
		if (this.numCol <= 0)
		{
			this.numCol = 1;
		}
		if (this._itemsPerPage != this.numCol * this.numRow)
		{
			this._itemsPerPage = this.numCol * this.numRow;
			if (this._collecton != null)
			{
				this._collecton.SetItemsPerPage(this._itemsPerPage);
			}
		}
		if (this._initDone)
		{
			return;
		}
		this._initDone = true;
		this._panel = NGUITools.FindInParents<UIPanel>(base.gameObject);
		ObjectsPool<CardLevelsContainer2> cardLevelsContainersPool = LobbyUI.GetCardLevelsContainersPool2();
		this._cardLevelsContainers = new List<CardLevelsContainer2>();
		// One pooled container per grid cell, scaled and wired so clicks come back to this
		// component.
		for (int i = 0; i < this._itemsPerPage; i++)
		{
			CardLevelsContainer2 cardLevelsContainer = cardLevelsContainersPool.Get();
			Utils.ParentTo(cardLevelsContainer.gameObject, base.transform);
			cardLevelsContainer.transform.localScale = new Vector3(this.cardLevelContainerScale, this.cardLevelContainerScale, this.cardLevelContainerScale);
			cardLevelsContainer.SetOnContainerClickCallback(new Action<CardLevelsContainer2>(this.OnContainerClickCallback));
			cardLevelsContainer.SetOnCardClickCallback(new Action<CardLevelsContainer2, CardContainer>(this.OnCardClickCallback));
			this._cardLevelsContainers.Add(cardLevelsContainer);
		}
		ObjectsPool<CardContainer> cardsPool = LobbyUI.GetCardsPool();
		this._selectedCardContainers = new List<CardContainer>();
		// The strip holds ten card views, so UpdateSelectedCards can show at most ten cards of a
		// group.
		for (int j = 0; j < 10; j++)
		{
			CardContainer cardContainer = cardsPool.Get();
			Utils.ParentTo(cardContainer.gameObject, this.selectedCardsGrid.transform);
			UIUtils.SetFixedFontScaleRecursively(cardContainer.cardsNumLabel.gameObject, 2f);
			UIUtils.SetFixedFontScaleRecursively(cardContainer.card.gameObject, 1f);
			this._selectedCardContainers.Add(cardContainer);
		}
		this.selectedCardsRoot.gameObject.SetActive(false);
		this._collecton = new CardsCollectionData2();
		this._collecton.SetListener(this);
		this._collecton.SetItemsPerPage(this._itemsPerPage);
		// The collider defaults to the grid size. With 4 columns of 200, the width is 800. With
		// pageColliderRelativeSize.x of 0.5 on a 1280-wide screen, it becomes 640.
		if (base.collider != null)
		{
			BoxCollider component = base.GetComponent<BoxCollider>();
			if (component != null)
			{
				Vector3 vector = new Vector3((float)this.numCol * this.cellWidth, (float)this.numRow * this.cellHeight, component.size.z);
				Vector2 screenSize = UIUtils.GetScreenSize();
				if (this.pageColliderRelativeSize.x > 0f)
				{
					vector.x = screenSize.x * this.pageColliderRelativeSize.x;
				}
				if (this.pageColliderRelativeSize.y > 0f)
				{
					vector.y = screenSize.y * this.pageColliderRelativeSize.y;
				}
				component.size = vector;
			}
		}
	}

	/// <summary>
	/// Lays out once and then disables the component, so Update only runs after repositionNow
	/// re-enables it.
	/// </summary>
	protected void Start()
	{
		this.CheckInited();
		this.Reposition();
		base.enabled = false;
	}

	/// <summary>
	/// Turns itself off after one frame, whether or not a layout was pending.
	/// </summary>
	protected void Update()
	{
		if (this._needReposition)
		{
			this.Reposition();
		}
		base.enabled = false;
	}

	/// <summary>
	/// While playing, before Init, on an active object, it only marks the layout as pending.
	/// Otherwise it fills containers from the current page in row-major order, hides unused ones,
	/// re-links the open strip and refreshes the upgrade markers and the page label.
	/// </summary>
	public void Reposition()
	{
		if (Application.isPlaying && !this._initDone && NGUITools.GetActive(this))
		{
			this._needReposition = true;
			return;
		}
		this.Init();
		this._needReposition = false;
		Transform transform = base.transform;
		// Drops listeners left from the previous page before Setup gives the containers new data.
		this._collecton.RemoveCardDataListeners();
		if (this._selectedCardLevelsContainer != null)
		{
			foreach (CardLevelsContainer2 current in this._cardLevelsContainers)
			{
				current.RemoveLinkedCards();
			}
		}
		int num = 0;
		int num2 = 0;
		float num3 = this.CalcStartPositionX();
		float num4 = this.CalcStartPositionY();
		float num5 = 0f;
		float num6 = 0f;
		// With Normal alignment, every cell is shifted by half a cell so the container sits at the
		// cell's centre.
		if (this.alignment == Alignment.Normal)
		{
			num5 = this.cellWidth * 0.5f;
			num6 = this.cellHeight * 0.5f;
		}
		List<CardLevelsContainerData2> currentPage = this._collecton.GetCurrentPage();
		int num7 = 0;
		using (List<CardLevelsContainerData2>.Enumerator enumerator2 = currentPage.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				CardLevelsContainerData2 current2 = enumerator2.Current;
				if (num7 >= this._cardLevelsContainers.Count)
				{
					break;
				}
				CardLevelsContainer2 cardLevelsContainer = this._cardLevelsContainers[num7];
				cardLevelsContainer.Setup(current2);
				if (this._currentArmorType != -1)
				{
					cardLevelsContainer.UpdateArmorTypes((AccountData.ArmorType)this._currentArmorType);
				}
				float z = cardLevelsContainer.transform.localPosition.z;
				// Centered with 4 columns of 200 starts at -300, giving x of -300, -100, 100 and
				// 300. Normal gives 100, 300, 500 and 700. Rows go downward as negative y.
				Vector3 vector = new Vector3(num3 + this.cellWidth * (float)num + num5, -num4 - this.cellHeight * (float)num2 - num6, z);
				cardLevelsContainer.transform.localPosition = vector;
				num7++;
				// Moves to the next column, then wraps to a new row, and stops once numRow rows
				// are filled.
				if (++num >= this.numCol)
				{
					num = 0;
					if (++num2 >= this.numRow)
					{
						break;
					}
				}
			}
		}
		for (int i = 0; i < this._cardLevelsContainers.Count; i++)
		{
			this._cardLevelsContainers[i].gameObject.SetActive(i < num7);
		}
		// Re-links the strip to the same view object, which after Setup may hold a different
		// group, because UpdateSelectedCards looks up the data by that view's initial card.
		if (this._selectedCardLevelsContainer != null)
		{
			this.UpdateSelectedCards(this._selectedCardLevelsContainer);
		}
		this.UpdateModeVisual2();
		this.OnPageChanged();
	}

	public void HideCardsImages()
	{
		if (this._cardLevelsContainers == null)
		{
			return;
		}
		foreach (CardLevelsContainer2 current in this._cardLevelsContainers)
		{
			current.HideCardImage();
		}
	}

	/// <summary>
	/// Centered start for n cells of width w is -n·w/2 + w/2. CenteredIfFits switches to the clip
	/// region's centre minus half its width when n·w exceeds that width.
	/// </summary>
	private float CalcStartPositionX()
	{
		if (this.alignment == Alignment.Normal)
		{
			return 0f;
		}
		float num = (float)this.numCol;
		float result = num * 0.5f * -this.cellWidth + this.cellWidth * 0.5f;
		if (this.alignment == Alignment.CenteredIfFits)
		{
			Vector4 baseClipRegion = this._panel.baseClipRegion;
			// A clip width of zero means no clipping, so the screen width is used instead.
			float num2 = (baseClipRegion.z == 0f) ? ((float)Screen.width) : baseClipRegion.z;
			if (num * this.cellWidth > num2)
			{
				result = baseClipRegion.x - num2 * 0.5f + this.cellWidth * 0.5f;
			}
		}
		return result;
	}

	private float CalcStartPositionY()
	{
		if (this.alignment == Alignment.Normal)
		{
			return 0f;
		}
		float num = (float)this.numRow;
		float result = num * 0.5f * -this.cellHeight + this.cellHeight * 0.5f;
		if (this.alignment == Alignment.CenteredIfFits)
		{
			Vector4 baseClipRegion = this._panel.baseClipRegion;
			float num2 = (baseClipRegion.w == 0f) ? ((float)Screen.height) : baseClipRegion.w;
			if (num * this.cellHeight > num2)
			{
				result = baseClipRegion.y - num2 * 0.5f + this.cellHeight * 0.5f;
			}
		}
		return result;
	}

	/// <summary>
	/// Marks a grid container upgradable when any card in its group is upgradable and the account
	/// owns at least two copies. The result does not depend on _mode. While the strip is open, each
	/// visible strip card is marked by whether at least two copies of its lesserCardId are owned.
	/// </summary>
	public void UpdateModeVisual2()
	{
		AccountData account = ServerRequest.account;
		List<CardLevelsContainer2>.Enumerator enumerator = this._cardLevelsContainers.GetEnumerator();
		while (enumerator.MoveNext())
		{
			CardLevelsContainer2 current = enumerator.Current;
			if (!current.gameObject.activeSelf)
			{
				continue;
			}
			current.SetUpgradable(false);
			// If no data is found for the initial card, the container stays not upgradable.
			CardLevelsContainerData2 cardLevelsContainerData = this._collecton.FindContainerByInitialCard(current.GetInitialCard().id);
			bool upgradable = false;
			if (cardLevelsContainerData != null)
			{
				foreach (KeyValuePair<int, int> current2 in cardLevelsContainerData.GetCards())
				{
					CardData cardData = CardsDB.Get(current2.Key);
					// A card the account does not own counts as zero copies and is skipped.
					int num = (!account.cardsOwned.ContainsKey(current2.Key)) ? 0 : account.cardsOwned[current2.Key].count;
					if (num <= 0)
					{
						continue;
					}
					if (cardData.IsUpgradable() && num >= 2)
					{
						upgradable = true;
						break;
					}
				}
			}
			current.SetUpgradable(upgradable);
			if (this._selectedCardLevelsContainer != null)
			{
				List<CardContainer>.Enumerator enumerator3 = this._selectedCardContainers.GetEnumerator();
				while (enumerator3.MoveNext())
				{
					CardContainer current3 = enumerator3.Current;
					if (!current3.gameObject.activeSelf)
					{
						continue;
					}
					int lesserCardId = current3.GetCard().lesserCardId;
					// A lesser id of 0 leaves that card's current marker unchanged.
					if (lesserCardId == 0)
					{
						continue;
					}
					// For example, owning 3 copies of the lesser card marks the strip card
					// upgradable, while owning 1 does not.
					int num2 = (!account.cardsOwned.ContainsKey(lesserCardId)) ? 0 : account.cardsOwned[lesserCardId].count;
					current3.SetUpgradable(num2 >= 2);
				}
			}
		}
	}

	/// <summary>
	/// Mode-dependent variant. In Evolve, a container is upgradable when an upgradable card has at
	/// least two free copies, that is held minus used in decks. Decks are counted for the current
	/// armor type in deck editor mode, otherwise across all.
	/// </summary>
	private void UpdateModeVisual()
	{
		AccountData account = ServerRequest.account;
		List<CardLevelsContainer2>.Enumerator enumerator = this._cardLevelsContainers.GetEnumerator();
		while (enumerator.MoveNext())
		{
			CardLevelsContainer2 current = enumerator.Current;
			if (!current.gameObject.activeSelf)
			{
				continue;
			}
			current.SetUpgradable(false);
			CardLevelsContainerData2 cardsDataCollection = this._collecton.FindContainerByInitialCard(current.GetInitialCard().id);
			if (this._mode == CardsCollection2UI.Mode.Evolve)
			{
				bool upgradable = false;
				foreach (KeyValuePair<int, int> current2 in cardsDataCollection.GetCards())
				{
					CardData cardData = CardsDB.Get(current2.Key);
					int num = (!cardData.IsUpgradable()) ? 0 : 2;
					bool flag = current2.Value - account.HowManyCardsUsed(cardData.id, (!current.IsDeckEditorMode()) ? -1 : this._currentArmorType) < num;
					if (cardData.IsUpgradable() && !flag)
					{
						upgradable = true;
						break;
					}
				}
				current.SetUpgradable(upgradable);
			}
		}
		if (this._selectedCardLevelsContainer != null)
		{
			List<CardContainer>.Enumerator enumerator3 = this._selectedCardContainers.GetEnumerator();
			while (enumerator3.MoveNext())
			{
				CardContainer current3 = enumerator3.Current;
				if (!current3.gameObject.activeSelf)
				{
					continue;
				}
				if (this._mode != CardsCollection2UI.Mode.Normal)
				{
					// Disassemble needs 1 free copy, Evolve needs 2 for an upgradable card, and
					// anything else needs 0. For example, Evolve with 3 held and 2 used leaves 1
					// free, which is below 2, so the limit is shown and the card is not
					// upgradable.
					int num2 = (this._mode == CardsCollection2UI.Mode.Disassemble) ? 1 : ((!current3.GetCard().IsUpgradable()) ? 0 : 2);
					bool limitCardsVisible = false;
					if (this._selectedCardLevelsContainer != null && this._selectedCardLevelsContainer.IsDeckEditorMode())
					{
						limitCardsVisible = (current3.cardsNum - account.HowManyCardsUsed(current3.GetCard().id, this._currentArmorType) < num2);
					}
					else
					{
						limitCardsVisible = (current3.cardsNum - account.HowManyCardsUsed(current3.GetCard().id) < num2);
					}
					current3.SetLimitCardsVisible(limitCardsVisible);
					current3.SetUpgradable(false);
					current3.SetDepleted(false);
					if (this._mode == CardsCollection2UI.Mode.Evolve)
					{
						current3.SetUpgradable(current3.GetCard().IsUpgradable() && !limitCardsVisible);
					}
				}
				else
				{
					current3.SetLimitCardsVisible(false);
					current3.SetUpgradable(false);
				}
			}
		}
	}

	/// <summary>
	/// With an armor filter set, an incompatible group shows a popup and nothing opens. Otherwise
	/// the strip's tween starts at the clicked tile, converted into the strip parent's space so it
	/// grows out of that tile, while the grid fades out. The callback receives the group's data.
	/// </summary>
	public void OnContainerClickCallback(CardLevelsContainer2 container)
	{
		if (this._currentArmorType != -1)
		{
			CardData initialCard = container.GetInitialCard();
			if (!initialCard.IsCompatibleArmorType((AccountData.ArmorType)this._currentArmorType))
			{
				LobbyUI.ShowPopup("popup_card_not_compatible_with_armor", true);
				return;
			}
		}
		CardLevelsContainerData2 cardLevelsContainerData = this._collecton.FindContainerByInitialCard(container.GetInitialCard().id);
		TweenPosition component = this.selectedCardsRoot.GetComponent<TweenPosition>();
		if (component != null)
		{
			Vector3 position = container.transform.position;
			Transform transform = this.selectedCardsRoot.transform.parent.transform;
			position = transform.InverseTransformPoint(position);
			component.from = position;
		}
		this.SetCardsCollectionVisible(false);
		UIUtils.SetActive(this.selectedCardsRoot, true, false);
		this.UpdateSelectedCards(container);
		this.UpdateModeVisual2();
		if (this._onContainerClick != null)
		{
			this._onContainerClick(cardLevelsContainerData);
		}
	}

	/// <summary>
	/// Links the ten strip views to the group's data and shows the first count of them, so a group
	/// of 12 still shows 10. The page controls are hidden while the strip is open.
	/// </summary>
	private void UpdateSelectedCards(CardLevelsContainer2 container)
	{
		CardLevelsContainerData2 cardLevelsContainerData = this._collecton.FindContainerByInitialCard(container.GetInitialCard().id);
		container.RemoveLinkedCards();
		container.LinkCards(this._selectedCardContainers, cardLevelsContainerData);
		int count = cardLevelsContainerData.GetCards().Count;
		for (int i = 0; i < this._selectedCardContainers.Count; i++)
		{
			this._selectedCardContainers[i].gameObject.SetActive(i < count);
			this._selectedCardContainers[i].ResetRotation();
		}
		this.selectedCardsGrid.ReInit();
		this._selectedCardLevelsContainer = container;
		this.UpdateCardsInDeck();
		this.SetActiveButtonPage(false);
	}

	/// <summary>
	/// Does nothing without a registered callback. The deck label is refreshed after the callback
	/// so any deck change it made is shown.
	/// </summary>
	private void OnCardClickCallback(CardLevelsContainer2 container, CardContainer card)
	{
		if (this._onCardClick != null)
		{
			CardLevelsContainerData2 arg = this._collecton.FindContainerData(container.GetInitialCard().id);
			this._onCardClick(arg, card);
			this.UpdateCardsInDeck();
		}
	}

	/// <summary>
	/// Returns false when the strip is not open. Otherwise it unlinks cards, fades the grid back
	/// in, restores the page controls and calls the container callback with null to signal that
	/// nothing is selected.
	/// </summary>
	public bool OnCloseSelectedCards()
	{
		if (!this.selectedCardsRoot.activeSelf || this._selectedCardLevelsContainer == null)
		{
			return false;
		}
		UIUtils.ClearCardsTextures(this.selectedCardsRoot);
		foreach (CardLevelsContainer2 current in this._cardLevelsContainers)
		{
			current.RemoveLinkedCards();
		}
		this._selectedCardLevelsContainer = null;
		UIUtils.SetActive(this.selectedCardsRoot, false, false);
		this.SetCardsCollectionVisible(true);
		this.SetActiveButtonPage(true);
		if (this._onContainerClick != null)
		{
			this._onContainerClick(null);
		}
		return true;
	}

	/// <summary>
	/// The filled count comes from the deck editor data, or from summing deck use over the group's
	/// cards. The label gets one glyph per possible deck slot, with filled slots in one NGUI color
	/// tag and the rest in the other. For example, a maximum of 3 with 1 used gives one filled
	/// glyph and two empty ones.
	/// </summary>
	public void UpdateCardsInDeck()
	{
		if (this._selectedCardLevelsContainer == null)
		{
			return;
		}
		CardLevelsContainerData2 cardLevelsContainerData = this._collecton.FindContainerByInitialCard(this._selectedCardLevelsContainer.GetInitialCard().id);
		if (cardLevelsContainerData == null)
		{
			return;
		}
		int num = 0;
		if (cardLevelsContainerData.IsDeckEditorMode())
		{
			num = cardLevelsContainerData.GetCardsInDeck();
		}
		else
		{
			AccountData account = ServerRequest.account;
			foreach (KeyValuePair<int, int> current in cardLevelsContainerData.GetCards())
			{
				num += account.HowManyCardsUsed(current.Key);
			}
		}
		string text = LocalizationUtils.LocalizeText("label_in_deck", new object[0]);
		text += ":";
		for (int i = 0; i < cardLevelsContainerData.GetMaxCardsNumInDeck(); i++)
		{
			text += " ";
			text += ((i >= num) ? "[423712]" : "[A98F30]");
			text += "⅓";
		}
		this.cardsInDeckLabel.text = text;
	}

	/// <summary>
	/// Waits one frame before laying out the new page, then shows the panel and clears the pending
	/// flag.
	/// </summary>
	private IEnumerator UpdateAndRunFadeOutAnimation()
	{
		yield return null;
		this.Reposition();
		TweenPosition tweenPosition = this._panel.GetComponent<TweenPosition>();
		if (tweenPosition != null)
		{
			// Mirrors the start side that NextPage or PrevPage set, so the panel comes back in
			// from the opposite side.
			tweenPosition.from.x = -tweenPosition.from.x;
		}
		UIUtils.SetActive(this._panel.gameObject, true, false);
		this._waitAnimationFinishCallback = false;
		yield break;
	}

	/// <summary>
	/// Plays the panel's alpha tween forward to show the grid or backward to hide it.
	/// </summary>
	private void SetCardsCollectionVisible(bool visible)
	{
		TweenAlpha component = this._panel.GetComponent<TweenAlpha>();
		UIUtils.PlayTweener(component, visible, true);
	}

	/// <summary>
	/// Closes the strip if its group is no longer in the collection, and lays out again on the next
	/// Update.
	/// </summary>
	public void OnCollectionChanged()
	{
		this.repositionNow = true;
		if (this._selectedCardLevelsContainer != null && this._selectedCardLevelsContainer.GetInitialCard() != null && this._collecton.FindContainerByInitialCard(this._selectedCardLevelsContainer.GetInitialCard().id) == null)
		{
			this.OnCloseSelectedCards();
		}
	}

	/// <summary>
	/// The page index is 1-based. On page 1 of 3 the label reads "1/3", Prev is disabled and Next
	/// is enabled.
	/// </summary>
	public void OnPageChanged()
	{
		this.pageNumberLabel.text = this._collecton.GetCurrentPageIndex() + "/" + this._collecton.GetPagesCount();
		this.prevPageButton.SetEnabled(this._collecton.GetCurrentPageIndex() > 1);
		this.nextPageButton.SetEnabled(this._collecton.GetCurrentPageIndex() < this._collecton.GetPagesCount());
	}

	/// <summary>
	/// A new sort invalidates the open group and the layout. The empty-collection label shows when
	/// there are zero pages.
	/// </summary>
	public void OnSortChanged()
	{
		this.repositionNow = true;
		if (this._selectedCardLevelsContainer != null)
		{
			this.OnCloseSelectedCards();
		}
		UIUtils.SetActive(this.labelNoCard, this._collecton.GetPagesCount() == 0, false);
	}

	/// <summary>
	/// Pressing resets the drag total, and releasing decides whether to switch pages or snap back.
	/// Both clear the ignore flag so the next gesture starts fresh.
	/// </summary>
	public void OnPress(bool isPressed)
	{
		if (this._dragDisabled)
		{
			return;
		}
		if (isPressed)
		{
			this._dragAmount = 0f;
		}
		else
		{
			this.CheckNeedSwitchPage(false);
		}
		this._ignoreDrag = false;
	}

	/// <summary>
	/// Lets the panel follow the finger. Each tweener is sampled at 1 − |drag|, so a drag of 0.3
	/// gives 0.7, and the position tween's start side follows the drag direction.
	/// </summary>
	public void OnDrag(Vector2 delta)
	{
		if (delta.x == 0f || this._ignoreDrag || this._dragDisabled)
		{
			return;
		}
		// On a 1000-pixel-wide screen, a 100-pixel drag adds 0.5.
		float num = 5f * delta.x / (float)Screen.width;
		this._dragAmount += num;
		float num2 = Mathf.Clamp01(1f - Mathf.Abs(this._dragAmount));
		UITweener[] components = this._panel.GetComponents<UITweener>();
		foreach (UITweener uITweener in components)
		{
			if (uITweener.GetType() == typeof(TweenPosition))
			{
				TweenPosition tweenPosition = (TweenPosition)uITweener;
				float num3 = Mathf.Abs(tweenPosition.from.x);
				if (this._dragAmount < 0f)
				{
					num3 *= -1f;
				}
				tweenPosition.from.x = num3;
			}
			uITweener.Sample(num2, false);
			uITweener.tweenFactor = num2;
		}
		this.CheckNeedSwitchPage(true);
	}

	/// <summary>
	/// Past 0.5, a positive (rightward) drag goes to the previous page and a negative one to the
	/// next page. Below that, nothing happens during a drag. On release, or when the page cannot
	/// move, the tweeners snap back to fully shown.
	/// </summary>
	private void CheckNeedSwitchPage(bool checkForDrag = false)
	{
		bool flag = true;
		if (Mathf.Abs(this._dragAmount) > 0.5f)
		{
			flag = ((this._dragAmount >= 0f) ? this.PrevPage() : this.NextPage());
			this._dragAmount = 0f;
			this._ignoreDrag = true;
		}
		else if (checkForDrag)
		{
			return;
		}
		// Skipped only when a page switch succeeded in this gesture, because the hide animation
		// then takes over the panel.
		if (!this._ignoreDrag || !flag)
		{
			UITweener[] components = this._panel.GetComponents<UITweener>();
			foreach (UITweener uITweener in components)
			{
				uITweener.Sample(1f, false);
			}
		}
	}
}
