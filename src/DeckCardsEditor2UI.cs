/*
 * Runs the card collection and deck editor screen: it lists the cards the account owns, edits one
 * deck per armor type, and runs the upgrade and disassemble panels. Prepare sets up the pools and
 * one deck button per armor type. OnActivated and SetDeck rebuild the collection through
 * UpdateCards, which replays the saved deck through AddCardToDeck so that copies in the deck leave
 * the collection count. Card clicks move copies between the collection and _deckCards, and
 * SaveDeck writes the deck to the account and the server. Upgrades go OnUpgradeClick,
 * CheckCanUpgrade, animation, then SaveUpgradeCards; disassembly collects clicks that ClosePanel
 * commits through SaveDisassembleCards. _currentDeck being null or not decides most branches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// Overrides the SwitchableScreen hooks Prepare, OnActivated, OnDeactivated, PreActivateScreen and
/// OnBackClick; the other public methods are button and grid callbacks.
/// </summary>
public class DeckCardsEditor2UI : SwitchableScreen
{
    /// <summary>
    /// Emptied in ClearCards, where each entry is cleared and returned to the pool from
    /// LobbyUI.GetCardLevelsContainersPool2.
    /// </summary>
    private List<CardLevelsContainer2> _userCards;
    /// <summary>
    /// Maps card id to the pooled row that shows that card in the open deck; the row's cardsNum is
    /// the number of copies in the deck. GetCardsNumInDeck sums these counts, and SaveDeck turns
    /// the map into an id-to-count dictionary. It is emptied by ClearCards.
    /// </summary>
    private Dictionary<int, CardContainer> _deckCards;
    /// <summary>
    /// Taken from LobbyLogic in Prepare and replaced when SetUserAndDeck passes another account.
    /// </summary>
    private AccountData _account;

    /// <summary>
    /// Normal, Evolve while the upgrade panel is open, or Disassemble; UpdateCardsLimit picks its
    /// copy limit from this, and ClosePanel sets it back to Normal.
    /// </summary>
    private CardsCollection2UI.Mode _currentMode;

    /// <summary>
    /// True while the upgrade or disassemble panel is open; ClosePanel does nothing without it, so
    /// Back closes an open panel before it does anything else.
    /// </summary>
    private bool _isCardOpened;
    /// <summary>
    /// Set when the upgrade panel opens; when true, SaveUpgradeCards only stops the animation and
    /// skips all account and server work.
    /// </summary>
    private bool _isNotUpgradableCardView;

    /// <summary>
    /// Disassemble clicks whose effect has not yet called DisassembleDecreaseCardsCount;
    /// CheckCanDisassemble and SaveDisassembleCards add it back because the shown count has not
    /// dropped for these clicks yet.
    /// </summary>
    private int _disassembleCardsPending;
    /// <summary>
    /// Disassemble clicks whose reward has not yet been credited by DisassembleShowRewardFlash;
    /// undo stays blocked while it is above zero, and SaveDisassembleCards credits what is left.
    /// </summary>
    private int _disassembleCashPending;
    /// <summary>
    /// Net disassemble clicks after undos in the open panel; it is passed to
    /// AccountUtils.CanDisassembleCard, and a value above zero makes ClosePanel commit.
    /// </summary>
    private int disassembleCards;

    /// <summary>
    /// Copies of the card that can go into the current upgrade; UpgradeCard(int,int) pulls copies
    /// from the open deck while it is below 2.
    /// </summary>
    private int _upgradeSourceCardsCount;

    /// <summary>
    /// OnBackClick ignores Back while this is false.
    /// </summary>
    private bool _canCloseUpgradePanel = true;

    /// <summary>
    /// The container opened in a panel; its cardsNum stays at the count before disassembly, which
    /// SaveDisassembleCards and OnUndoClick compare against.
    /// </summary>
    private CardContainer _selectedCard;
    /// <summary>
    /// Not null while the upgrade animation is watched; OnUpgradeClick and UpgradeCard(int,int)
    /// return early so a second upgrade cannot start during it.
    /// </summary>
    private Coroutine _upgradeEffectCoroutine;

    /// <summary>
    /// Effects created through SpawnEffect; ClosePanel and SaveDisassembleCards destroy them and
    /// empty the list.
    /// </summary>
    private List<GameObject> _createdEffects;

    /// <summary>
    /// Rows of the open deck, with 15 made in advance under this transform; rows are taken in
    /// AddCardToDeck and given back in OnDeckCardClick and ClearCards.
    /// </summary>
    private ObjectsPool<CardContainer> _cardsInDeckPool;
    /// <summary>
    /// One deck button per armor type, with 3 made in advance and taken in AddDeck.
    /// </summary>
    private ObjectsPool<DeckContaner> _decksPool;

    /// <summary>
    /// Only y is set: half the deck scroll panel's clip height minus its vertical softness.
    /// OnDeckCardHold keeps the preview card between +y and -y.
    /// </summary>
    private Vector3 _deckStartPosition;
    /// <summary>
    /// Measured once by GetDetailedCardBoundSize; a zero size means it has not been measured yet.
    /// </summary>
    private Bounds _detailedCardBound;

    //UI Обьекты
    [SerializeField]
    public GameButtonUI upgradeModeButton;

    [SerializeField]
    public GameButtonUI disassembleModeButton;

    [SerializeField]
    public GameObject upgradePanel; // Панель карт при улучшеии

    [SerializeField]
    public CardUI sourceCard1; // две карты, которые улучшаем

    [SerializeField]
    public CardUI sourceCard2;

    /// <summary>
    /// Shows the copies left beyond the two being merged; Prepare moves it below the card prefab's
    /// depth range.
    /// </summary>
    [SerializeField]
    public CardContainer sourceCards; // количество карт для улучшения

    [SerializeField]
    public CardContainer resultCard; // результирующая карта

    [SerializeField]
    public GameObject upgradeEffect; // эффект при улучшении

    [SerializeField]
    public GameObject sourceCard1RebornEffect;

    [SerializeField]
    public GameObject sourceCard2RebornEffect;

    [SerializeField]
    public GameObject bigCardPanel;

    [SerializeField]
    public CardContainer bigCard;

    [SerializeField]
    public GameObject disassemblePanel;

    /// <summary>
    /// Its count drops by one as each disassemble effect finishes and goes back up on undo.
    /// </summary>
    [SerializeField]
    public CardContainer sourceCard; // карта + равно количество

    [SerializeField]
    public GameButtonUI disassembleButton;

    [SerializeField]
    public GameButtonUI undoButton;

    [SerializeField]
    public UILabel partsReward; // сколько партов можно получить за разборку

    [SerializeField]
    public GameObject ghostCard;

    [SerializeField]
    public GameObject disassembleEffectPrefab; // эффект при разборке

    [SerializeField]
    public GameObject numbersIncreaseEffect; //  -1+1Parts или +1(в upgradePanel)

    [SerializeField]
    public UILabel partsLabel;

    /// <summary>
    /// Active only while a deck is open (SetDeck, UpdateVisualMode) and hidden by
    /// OnCardsInDeckHideAction after the close animation.
    /// </summary>
    [SerializeField]
    public GameObject сardsNumAnchor;

    [SerializeField]
    public GameObject decksTitle;

    [SerializeField]
    public CardsCollection2UI cardsTable;

    [SerializeField]
    public UIGrid deckTable;

    [SerializeField]
    public UIScrollView deckScrollView;

    [SerializeField]
    public CardContainer cardInDeckPrefab;

    [SerializeField]
    public UIGrid decksTable;

    /// <summary>
    /// Keyed by armor type index, which UpdateDecks passes as the DeckData id. UpdateAllCardsNum
    /// and UpdateDeckButtons index it from 0 to ARMORS_COUNT-1, so each armor type needs an entry.
    /// Unity does not serialize dictionaries, so Prepare builds it.
    /// </summary>
    [SerializeField]
    public Dictionary<int, DeckContaner> decks;

    [SerializeField]
    public UIScrollView decksScrollView;

    [SerializeField]
    public DeckContaner deckPrefab;

    [SerializeField]
    public CardUI detailedDeckCard;

    [SerializeField]
    public GameObject detailedDeckCardRoot;

    [SerializeField]
    public UILabel cardsNum;

    /// <summary>
    /// Indexed by armor type; UpdateVisualMode shows only the icon of the open deck's ArmorType.
    /// </summary>
    [SerializeField]
    public GameObject[] classIcons;

    [SerializeField]
    public GameObject cardToDeckEffectPrefab;

    [SerializeField]
    public GameObject cardFromDeckEffectPrefab;

    [SerializeField]
    public GameObject filter;

    [SerializeField]
    public GameObject DeckGameObject;

    [SerializeField]
    public GameObject DecksGameObject;

    // Кнопки фильтров
    [SerializeField]
    public GameButtonUI ButtonRareCommon;

    [SerializeField]
    public GameButtonUI ButtonRareUnCommon;

    [SerializeField]
    public GameButtonUI ButtonRareRare;

    [SerializeField]
    public GameButtonUI ButtonRareEpic;

    [SerializeField]
    public GameButtonUI ButtonRareLegendary;

    [SerializeField]
    public GameButtonUI ButtonTypeMove;

    [SerializeField]
    public GameButtonUI ButtonTypeUse;

    [SerializeField]
    public GameButtonUI ButtonTypeEquip;

    [SerializeField]
    public GameButtonUI ButtonCreate;

    [SerializeField]
    public GameButtonUI buttonFilter;

    [SerializeField]
    public GameButtonUI buttonFilterApply;

    /// <summary>
    /// While it is busy, Back, deck clicks and filter toggles return without doing anything.
    /// </summary>
    [SerializeField]
    public TweenDeck decksAnimator;

    /// <summary>
    /// SaveDeck writes only when this is true; only the end of UpdateCards sets it back to false,
    /// so once set every later SaveDeck for that deck writes again.
    /// </summary>
    private bool _deckWasModified;
    /// <summary>
    /// Built and cleared inside SaveDeck only.
    /// </summary>
    private Dictionary<int, int> _convertedUserDeck;
    /// <summary>
    /// When GameParameters.singleWolfTypeInDeck is non-zero, AddCardToDeck uses this to allow only
    /// one companion-spawning container in the deck. ClearCards, UpdateCards and removing the last
    /// copy set it back to false.
    /// </summary>
    private bool _isCompanionInDeck;
    /// <summary>
    /// The deck being edited, or null while only the collection is browsed; AddCardToDeck,
    /// SaveDeck, UpdateCards and OnBackClick all branch on it.
    /// </summary>
    private DeckContaner _currentDeck;
    /// <summary>
    /// Set while UpgradeCard(int,int) pulls copies out of the deck, so the SaveDeck calls this
    /// triggers do not write a half-changed deck. UpdateCards and SaveUpgradeCards set it back to
    /// false.
    /// </summary>
    private bool removeCardOnDeck;

    /* переменные [ полей сортировки в контейнере ], [ активен ли данный параметр ] */
    private CardsCollectionData2.SortType _currentSortType;
    private GameButtonUI _currentSortTypeButton;
    /// <summary>
    /// Bit flags toggled with XOR in OnTypeFilterClick; zero means no type filter.
    /// </summary>
    private CardsCollectionData2.FilterType currentFilterType;
    /// <summary>
    /// Bit flags toggled with XOR in OnRareFilterClick; FilterRare.All is treated as no rarity
    /// filter.
    /// </summary>
    private CardsCollectionData2.FilterRare currentFilterRare;
    /// <summary>
    /// True while the big card panel is open; Back closes that panel first.
    /// </summary>
    private bool bigCardVisible;
    /// <summary>
    /// Runs once to wire callbacks, build pools and add the three deck buttons. The deck buttons
    /// must exist before UpdateAllCardsNum, which writes into decks[i].
    /// </summary>
    protected override void Prepare()
    {
        windowFrame.SetLeftButtonListener2(gameObject, BACK_FUNCTION_NAME);
        _userCards = new List<CardLevelsContainer2>();
        _deckCards = new Dictionary<int, CardContainer>();
        _createdEffects = new List<GameObject>();

        _account = SingletonOneScene<LobbyLogic>.Instance().GetUserAccount();

        // правильный порядок для панели апгрейда
         sourceCards.Init();
         // The depth span of the card prefab sets the offsets: sourceCard2 moves above it by
         // span+1 and the sourceCards stack moves below by the same amount, so their widget depths
         // do not mix.
         int dSize = UIUtils.GetDepthSize(sourceCard.cardPrefab.gameObject);
         UIUtils.IncreaseWidgetDepth(sourceCard2.gameObject, dSize + 1);
         UIUtils.IncreaseWidgetDepth(sourceCards.gameObject, -dSize - 1);

        bigCard.Init();
        // The big card can be rotated, while the hold preview of a deck card cannot (see below).
        bigCard.card.SetCanRotate(true);

        SingletonOneScene<LobbyLogic>.Instance().AddCashChangeListener(OnCashChanged);

        windowFrame.SwitchToVariant4();

        _cardsInDeckPool = new ObjectsPool<CardContainer>(transform, 15, cardInDeckPrefab);
        _decksPool = new ObjectsPool<DeckContaner>(transform, 3, deckPrefab);
        decks = new Dictionary<int, DeckContaner>();

        // Container clicks, card clicks and changes of the current card in the selected-cards grid
        // all come back to this screen.
        cardsTable.SetContainerClickCallback(OnContainerClick);
        cardsTable.selectedCardsGrid.ClickCard = OnCardClick;
        cardsTable.selectedCardsGrid.ChangeContainerCard = SetContainerCard;
        // Pools of 10 each for the effects that ShowEffectOnContainer spawns when a card moves
        // into or out of a deck.
        SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(cardToDeckEffectPrefab, 10);
        SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(cardFromDeckEffectPrefab, 10);
        detailedDeckCard.SetUseBigHeader(false);
        detailedDeckCard.SetDescriptionHintsVisible(false);
        detailedDeckCard.SetCanRotate(false);

        var scrollViewPanel = deckScrollView.GetComponent<UIPanel>();
        // Example: a clip region height (w) of 800 and a softness y of 20 give y = 400 - 20 = 380.
        _deckStartPosition = new Vector3(0, scrollViewPanel.finalClipRegion.w * 0.5f - scrollViewPanel.clipSoftness.y, 0);

        // Each call adds a deck button to decksTable in the order 2, 0, 1 and sets _initDecs, so
        // OnActivated does not add them again.
        UpdateDecks(2);
        UpdateDecks(0);
        UpdateDecks(1);

        UpdateAllCardsNum();
    }
    
    /// <summary>
    /// Called by the grid when its current card changes; the buttons refresh only when a different
    /// container is set.
    /// </summary>
    public void SetContainerCard(CardContainer cardContainer)
    {
        if (currentCardContainer != cardContainer)
        {
            currentCardContainer = cardContainer;
            UpdateUpgradeDisassembleButton();
        }
    }

    /// <summary>
    /// Always refreshes the table's mode visuals, then enables the two mode buttons for the current
    /// single card if there is one.
    /// </summary>
    private void UpdateUpgradeDisassembleButton() {
        cardsTable.UpdateModeVisual2();
        if (currentCardContainer == null)
        {
            return;
        }

        upgradeModeButton.SetEnabled(currentCardContainer.IsUpgradable());

        CardData cardData = currentCardContainer.GetCard();
        int count = 0;
        if (_account.cardsOwned.ContainsKey(cardData.id))
            count = _account.cardsOwned[cardData.id].count;

        // Enabled only when some owned copy is not used in any deck; for example 4 owned and 3
        // used enables it, while 3 owned and 3 used does not.
        disassembleModeButton.SetEnabled(count - _account.HowManyCardsUsed(cardData.id) > 0);
    }
	
    /// <summary>
    /// Rebuilds the collection on every activation, then applies the stored filter and sort again
    /// because the rebuilt collection does not keep them.
    /// </summary>
    protected override void OnActivated()
    {
        ClearCards();
        UpdateCards();
        // UpdateDecks sets _initDecs, so this block runs only if Prepare did not add the deck
        // buttons.
        if (!_initDecs)
        {
            UpdateDecks(2);
            UpdateDecks(0);
            UpdateDecks(1);

            UpdateAllCardsNum();
        }
        foreach (var i in decks)
        {
            i.Value.UpdateLocalization();
        }
        cardsTable.GetCollection().AplyFilter(currentFilterRare, currentFilterType);
        cardsTable.GetCollection().SetSortType(_currentSortType);
        UpdateVisualMode();
    }

    private bool _initDecs = false;
    /// <summary>
    /// Builds a DeckData for armor index j from the account's saved deck; a null deck gives an
    /// empty card array. Calling it again for the same j takes another pooled button and replaces
    /// decks[j].
    /// </summary>
    private void UpdateDecks(int j)
    {
        int[] arr = new int[0];

        AccountData.AccountDeck deck = _account.decks[j];
        if (deck != null)
        {
            arr = new int[deck.cards.Count];
            int i = 0;
            foreach (AccountData.DeckCard card in deck.cards)
            {
                // Each DeckCard gives one id here whatever its count, so the array lists ids and
                // not copies.
                arr[i++] = card.cardId;
            }
        }

        DeckData data = new DeckData(j, arr);
        AddDeck(data, true);
        // AddDeck with initialization true skips repositioning, so the table is asked to
        // reposition on its next update.
        decksTable.repositionNow = true;
        _initDecs = true;
    }

    protected override void OnDeactivated()
    {
        ClearCards();
    }

	/// <summary>
	/// Saves the open deck; SaveDeck itself writes nothing unless the deck was modified.
	/// </summary>
	public void Deactivating()
	{
		if (_currentDeck != null)
        {
            SaveDeck();
        }
	}

    ///
    /// Methods
    ///

    private void AddCard(int cardId, int cardsCount)
    {
        CardsCollectionData2 collection = cardsTable.GetCollection();
        collection.AddToCollection(cardId, cardsCount);
    }

    /// <summary>
    /// Takes copies out of the collection and removes the whole levels container only when no copy
    /// of any level is left, counting copies of this card in the open deck. Example: a container
    /// with 2 copies loses 2 and the deck holds none, so 0 + 0 == 0 and it is removed.
    /// </summary>
    private void CardsRemoved(int cardId, int cardsCount)
    {
        CardLevelsContainerData2 container = FindContainer(cardId);
        container.DecreaseCardsNum(cardId, cardsCount);
        int cardInDeckCount = 0;
        if (_currentDeck != null && _deckCards.ContainsKey(cardId))
        {
            cardInDeckCount = _deckCards[cardId].cardsNum;
        }
        if (container.GetCardsNum() + cardInDeckCount == 0)
        {
            cardsTable.GetCollection().RemoveFromCollection(container);
            cardsTable.repositionNow = true;
        }
        else if (container.GetCardsNum(cardId) + cardInDeckCount == 0)
        {
           
        }
    }

    /// <summary>
    /// Shows the limit marker when the copies free for the current mode are below its need: 1 for
    /// disassembly, 2 for an upgradable card, otherwise 0. Example: 3 copies with 2 used gives 1
    /// &lt; 2, so the marker shows.
    /// </summary>
    private void UpdateCardsLimit(CardContainer container)
    {
        int limit = (_currentMode == CardsCollection2UI.Mode.Disassemble) ? 1 : (container.GetCard().IsUpgradable() ? 2 : 0);
        bool isLimit = false;
        if (_currentDeck != null)
        {
            // With a deck open, the open deck's id is passed to HowManyCardsUsed, so the usage
            // count for that deck comes from the account.
            isLimit = container.cardsNum - _account.HowManyCardsUsed(container.GetCard().id, _currentDeck.GetDeck().id) < limit;
        }
        else
        {
            isLimit = container.cardsNum - _account.HowManyCardsUsed(container.GetCard().id) < limit;
        }
        container.SetLimitCardsVisible(isLimit);
        container.SetUpgradable(false);
        if (_currentMode == CardsCollection2UI.Mode.Evolve)
        {
            // For the upgrade stack, sourceCard1 looks depleted when no copies are left and
            // sourceCard2 when fewer than two are left.
            if (container == sourceCards)
            {
                SetCardDepleted(sourceCard1, _upgradeSourceCardsCount <= 0);
                SetCardDepleted(sourceCard2, _upgradeSourceCardsCount < 2);
            }
            else
            {
                container.SetUpgradable(container.GetCard().IsUpgradable() && !isLimit);
            }
        }
        else if (container == sourceCard)
        {
            SetCardDepleted(container.card, container.cardsNum == 0);
        }
    }

    /// <summary>
    /// Opens a deck, or closes it when given null. With a deck given, it rebuilds the collection
    /// for that armor; if a levels container was selected, it pages to it and clicks it again one
    /// frame later, because the rebuild replaced the container objects.
    /// </summary>
    private void SetDeck(DeckContaner deck)
    {
        _currentDeck = deck;
        // UpdateDeckButtons returns at once when a deck is open, so it only has an effect when
        // closing.
        UpdateDeckButtons();
        if (deck != null) {
            UpdateCards();
            if (currentCardLevelsContainerData != null)
            {
                CardData card = currentCardLevelsContainerData.GetInitialCard();
                cardsTable.GetCollection().SetCurrentPageCard(card.id);
                cardsTable.repositionNow = true;
                
                StartCoroutine(setContainer(card.id));
            }
        }
        if (_currentDeck != null)
        {
            UIUtils.SetActive(сardsNumAnchor, true, false);
        }   
    }

    /// <summary>
    /// Each Back press undoes one layer, in this order: animation busy, big card, upgrade lock,
    /// open panel, selected card, filter, open deck, and finally the base screen's back.
    /// </summary>
    public override void OnBackClick()
    {
        if (decksAnimator.IsBusy())
                return;
        if (bigCardVisible)
        {
            bigCardVisible = false;
            UIUtils.ClearCardsTextures(bigCardPanel);
            UIUtils.SetActive(bigCardPanel, false, false);
            return;
        }
        if (!_canCloseUpgradePanel)
            return;
        if (ClosePanel())
        {
            return;
        }
        if (cardsTable.CloseSelectedCard())
        {
            UIUtils.SetActive(buttonFilter.gameObject, true, true);
            UpdateDeckButtons();
            return;
        }
        if (filterIsOpen)
        {
            OnFilterDialogClick();
            return;
        }
        
        if (_currentDeck != null)
        {
            SaveDeck();
            SetDeck(null);
            // SetDeck(null) does not clear _deckCards, so the count here still gives the number of
            // deck rows that the reverse animation hides.
            decksAnimator.PlayReverse(_deckCards.Count+1, OnCardsInDeckHideAction);
            return;
        }
        
        base.OnBackClick();
    }

    

    /// <summary>
    /// Saves any open deck before another screen becomes active; it always allows the switch.
    /// </summary>
    public override bool PreActivateScreen()
    {
        if (_currentDeck != null)
        {
            SaveDeck();
        }

        return true;
    }

    private void OnCardsInDeckHideAction()
    {
       
        UIUtils.SetActive(сardsNumAnchor, false, false);
    }

    /// <summary>
    /// Returns true only when a panel was open, which stops OnBackClick. Clicks left in the
    /// disassemble panel are committed here.
    /// </summary>
    private bool ClosePanel()
    {
        if (!_isCardOpened)
        {
            return false;
        }

        _isCardOpened = false;
        currentCardLevelsContainerData = null;

        UIUtils.ClearCardsTextures(upgradePanel);
        UIUtils.ClearCardsTextures(disassemblePanel);

        UIUtils.SetActive(upgradePanel, false, false);
        UIUtils.SetActive(disassemblePanel, false, false);

        _currentMode = CardsCollection2UI.Mode.Normal;
        cardsTable.SetVisible(true);

        foreach (var effect in _createdEffects) {
            DestroyObject(effect);
        }
        _createdEffects.Clear();

        // Applies a reposition that an upgrade requested while the table was hidden.
        if (cardsTable.repositionNow) {
            cardsTable.Reposition();
        }

        if (disassembleCards > 0) {
            SaveDisassembleCards();
        }
        UpdateUpgradeDisassembleButton();

        return true;
    }

    /// <summary>
    /// Commits the upgrade, then lowers the spare stack by the two copies used. Example: 6 owned
    /// shows 4 spare and drops to 2; a stack of 2 or less shows 0 because anything under 3 becomes
    /// 0.
    /// </summary>
    private void OnUpgradeAnimationFinished()
    {
        SaveUpgradeCards();

        sourceCards.SetCardsNum(sourceCards.cardsNum < 3 ? 0 : sourceCards.cardsNum - 2);
        sourceCards.gameObject.SetActive(sourceCards.cardsNum > 0);
        UpdateCardsLimit(sourceCards);

        UIUtils.SetActive(sourceCard1.gameObject, true, false);
        UIUtils.SetActive(sourceCard2.gameObject, true, false);

    }

    /// <summary>
    /// Takes the two merged copies off the source count, adds one to the result count with a +1
    /// effect, hides both source cards and allows the panel to close again.
    /// </summary>
    public void OnHideUpgradeSourceCards()
    {
        _upgradeSourceCardsCount -= 2;

        resultCard.IncreaseCardsNum();
        SpawnEffect(numbersIncreaseEffect, resultCard.cardsNumLabel.transform);
        UIUtils.SetActive(sourceCard1.gameObject, false, false);
        UIUtils.SetActive(sourceCard2.gameObject, false, false);
        sourceCard1.gameObject.SetActive(false);
        sourceCard2.gameObject.SetActive(false);
        _canCloseUpgradePanel = true;
    }

    /// <summary>
    /// Each call shows one copy leaving and settles one pending click, so the count shown on
    /// sourceCard catches up with the clicks.
    /// </summary>
    public void DisassembleDecreaseCardsCount()
    {
        sourceCard.DecreaseCardsNum();
        UpdateCardsLimit(sourceCard);
        UIUtils.PlayTweens(ghostCard, true, true, true);
        _disassembleCardsPending--;
    }

    /// <summary>
    /// Credits the reward for one card per call; when the last pending reward is credited, undo
    /// works again. Rewards not credited here are paid in SaveDisassembleCards.
    /// </summary>
    public void DisassembleShowRewardFlash() 
    {
        int[] reward = OperationsCalculator.GetDisassembleReward(sourceCard.GetCard().id, 1);
        _account.AddCash(reward);
        _disassembleCashPending--;
        if (_disassembleCashPending == 0) 
        {
            SetUndoBlocked(false);
        }
        UpdateCardsLimit(sourceCard);
    }

    /// <summary>
    /// Turns only the collider on or off, so the button keeps its look but takes no clicks while
    /// blocked.
    /// </summary>
    private void SetUndoBlocked(bool isBlocked) 
    {
        undoButton.colliderToResize.enabled = !isBlocked;
    }

    private CardContainer currentCardContainer;
    private CardLevelsContainerData2 currentCardLevelsContainerData;
    /// <summary>
    /// Called for levels-container clicks, and with null. It clears the single-card selection, and
    /// with no deck open it only refreshes which deck buttons are enabled. With a deck open, it
    /// dims deck rows outside the clicked container and scrolls so the rows inside it are visible;
    /// null dims none.
    /// </summary>
    private void OnContainerClick(CardLevelsContainerData2 cardLevelsContainer)
    {
        if (filterIsOpen)
        {
            OnFilterDialogClick();
        }

        currentCardContainer = null;
        currentCardLevelsContainerData = cardLevelsContainer;

        if (_currentDeck == null)
        {
            UpdateDeckButtons();
            return;
        }
        
        foreach (var deckCard in _deckCards)
        {
            var dimmed = cardLevelsContainer != null && !cardLevelsContainer.Contains(deckCard.Key);
            deckCard.Value.SetDimmed(dimmed);
        }
        
        if (cardLevelsContainer != null)
        {
            var visibleCards = new List<GameObject>();
            foreach (var keyValuePair in cardLevelsContainer.GetCards())
            {
                CardContainer existingContainer = null;
                if (_deckCards.TryGetValue(keyValuePair.Key, out existingContainer))
                    visibleCards.Add(existingContainer.gameObject);
            }
            if (visibleCards.Count > 0)
                UIUtils.MakeObjectsVisibleInScrollView(deckScrollView, visibleCards, 10);
        }
    }

    /// <summary>
    /// Keeps the effect in _createdEffects so the panel can destroy it when it closes.
    /// </summary>
    private GameObject SpawnEffect(GameObject effectPrefab, Transform parent)
    {
        GameObject effect = (GameObject)Instantiate(effectPrefab);
        _createdEffects.Add(effect);
        effect.ParentTo(parent);
        return effect;
    }

    private void SetCardDepleted(CardUI card, bool isDepleted)
    {
        card.SetDepleted(isDepleted);
    }

    private void OnCashChanged()
    {
        Debug.Log("CardsScreen: OnCashChanged");
        UIUtils.UpdateCashLabel(partsLabel, OperationsCalculator.GetParts(_account.cash));
    }

    #region UI Callbacks
    
    /// <summary>
    /// Opens the upgrade panel for the card before the grid's current index; the grid index is
    /// one-based, matching OnCardClick's SetTarget(index+1). An index of 0 or less does nothing.
    /// </summary>
    public void UpgradeCard()
    {
        if (currentCardContainer == null)
        {
            return;
        }

        int index = cardsTable.selectedCardsGrid.GetCurrentIndex();
        if (index <= 0) {
            return;
        }
        CardContainer cardContainer = cardsTable.selectedCardsGrid.cards[index - 1].GetComponent<CardContainer>();
            _selectedCard = cardContainer;
            CardData card = cardContainer.GetCard();
            if (card.IsUpgradable())
            {
                UIUtils.SetActive(upgradePanel, true, false);
                _currentMode = CardsCollection2UI.Mode.Evolve;
                sourceCard1.SetCard(card, true);

                sourceCard2.SetCard(card, true);

                // Example: 5 copies gives a source count of 5 and a spare stack of 3; with 2
                // copies the stack is 0 and hidden.
                _upgradeSourceCardsCount = cardContainer.cardsNum;
                sourceCards.SetCard(card, cardContainer.cardsNum < 3 ? 0 : cardContainer.cardsNum - 2);
                sourceCards.gameObject.SetActive(sourceCards.cardsNum > 0);
                UpdateCardsLimit(sourceCards);

                int cardsNum = 0;
                // The result card shows how many copies of the next-level card are already in the
                // collection, or 0 when no container holds it.
                CardLevelsContainerData2 container = FindContainer(card.greaterCardId);
                if (container != null && container.Contains(card.greaterCardId))
                {
                    cardsNum = container.GetCardsNum(card.greaterCardId);
                }
                resultCard.SetCard(CardsDB.Get(card.greaterCardId), cardsNum);

                // пересчет позиций для анимации
                UIUtils.SetActive(sourceCard1.gameObject, false, true);
                UIUtils.SetActive(sourceCard2.gameObject, false, true);
                UIUtils.SetActive(sourceCard1.gameObject, true, false);
                UIUtils.SetActive(sourceCard2.gameObject, true, false);
            }
            // Set even for a card that cannot be upgraded: then no panel is shown, but the table
            // is hidden and _isCardOpened is true, so Back goes through ClosePanel.
            _isNotUpgradableCardView = !card.IsUpgradable();
            _isCardOpened = true;
            cardsTable.SetVisible(false);
    }

    /// <summary>
    /// Opens the disassemble panel for the current single card, showing its collection count, the
    /// parts reward per card and an undo that starts disabled.
    /// </summary>
    public void DisassembleCard()
    {
        if (currentCardContainer == null)
        {
            return;
        }
        CardData cardData = currentCardContainer.GetCard();
        _selectedCard = currentCardContainer;
        UIUtils.SetActive(disassemblePanel, true, false);
        _currentMode = CardsCollection2UI.Mode.Disassemble;
        sourceCard.SetCard(cardData, currentCardContainer.cardsNum);
        UpdateCardsLimit(sourceCard);

        int[] reward = OperationsCalculator.GetDisassembleReward(cardData.id, 1);
        partsReward.text = OperationsCalculator.GetParts(reward).ToString();
        SetUndoBlocked(false);
        undoButton.SetEnabled(false);

        UIUtils.UpdateCashLabel(partsLabel, OperationsCalculator.GetParts(_account.cash), false);

        _isCardOpened = true;
        cardsTable.SetVisible(false);
    }
    #endregion

    #region New Deck functional

    /// <summary>
    /// Forwarded with no levels container.
    /// </summary>
    public void OnCardClick(CardContainer cardContainer)
    {
        OnCardClick(null, cardContainer);
    }
	
    /// <summary>
    /// A click on a card that is not current only scrolls the grid to it; a click on the current
    /// card adds one copy to the open deck if the collection still holds one.
    /// </summary>
    public void OnCardClick(CardLevelsContainerData2 cardLevelsContainer, CardContainer cardContainer)
    {
        _selectedCard = cardContainer;
        int cardIndex = cardsTable.selectedCardsGrid.GetIndexCardContainer(cardContainer);
        if(cardsTable.selectedCardsGrid.GetCurrentIndex() != cardIndex)
        {
            cardsTable.selectedCardsGrid.SetTarget(cardIndex+1);
            return;
        }
            if(_currentDeck != null && cardContainer.cardsNum > 0 
                && AddCardToDeck(cardContainer.GetCard().id, 1))
            {
                ShowEffectOnContainer(cardsTable.gameObject, cardToDeckEffectPrefab);
                _deckWasModified = true;
                UpdateCardsNum();
            }
    }

    /// <summary>
    /// Always returns true. With initialization false, the deck table repositions and scrolls to
    /// show the new button.
    /// </summary>
    private bool AddDeck(DeckData data, bool initialization)
    {
        DeckContaner deckContainer = _decksPool.Get();
        deckContainer.SetListener(OnDeckClick);
        deckContainer.gameObject.ParentTo(decksTable.transform);
        deckContainer.SetDeck(data, 0);

        deckContainer.gameObject.SetActive(false);
        deckContainer.gameObject.SetActive(true);

        decks[data.id] = deckContainer;

        if (!initialization)
        {
            decksTable.Reposition();
            UIUtils.MakeObjectVisibleInScrollView(decksScrollView, deckContainer.gameObject, 10);
        }
        return true;
    }
    
    /// <summary>
    /// Checks run in this order: a deck is open, the size limit, the container exists, the armor
    /// type fits, the companion rule, the container's per-card limit, and the collection count
    /// decrease. After that it raises an existing row's count or sets up a pooled row.
    /// Initialization skips scrolling and saving.
    /// </summary>
    private bool AddCardToDeck(int cardId, int cardsCount, bool initialization = false)
    {
        if(_currentDeck == null)
        {
            return false;
        }

        // Only the current total is compared; cardsCount is not added to it.
        if(GetCardsNumInDeck() >= GameParameters.maxDeckSize)
        {
            LobbyUI.ShowPopup("popup_deck_limit_reached");
            return false;
        }
        CardLevelsContainerData2 container = FindContainer(cardId);
        
        if(container == null)
        {
            Debug.LogError("No card container found for cardInDeck " + cardId + "(" + CardsDB.Get(cardId) + ")");
            return false;
        }
        
        if(!container.GetInitialCard().IsCompatibleArmorType((AccountData.ArmorType)_currentDeck.GetDeck().ArmorType))
        {
            Debug.LogError("Card : " + CardsDB.Get(cardId) + " not for armor: " +(AccountData.ArmorType)_currentDeck.GetDeck().ArmorType);
            return false;
        }
        
        // The first companion-spawning card added sets the flag; after that, a companion container
        // with no copies in the deck yet is refused, while more copies of the one already there
        // are allowed.
        if(GameParameters.singleWolfTypeInDeck != 0)
        {
            var isCompanion = container.IsSpawnCompanion();
            
            if (_isCompanionInDeck)
            {
                if (isCompanion && container.GetCardsInDeck() == 0)
                {
                    LobbyUI.ShowPopup("popup_companion_limit_reached");
                    return false;
                }
            }
            else
            {
                _isCompanionInDeck = isCompanion;
            }
        }

        if(!container.AddCardToDeck(cardId, cardsCount))
        {
            LobbyUI.ShowPopup("popup_card_in_deck_limit_reached");
            return false;
        }
        
        if(!container.DecreaseCardsNum(cardId, cardsCount)){
            return false;
        }

        if (_deckCards.ContainsKey(cardId))
        {
            _deckCards[cardId].SetCardsNum(_deckCards[cardId].cardsNum + cardsCount);
            if (!initialization)
            {
                UIUtils.MakeObjectVisibleInScrollView(deckScrollView, _deckCards[cardId].gameObject, 10);
                SaveDeck();
            }
            return true;
        }


        CardContainer cardInDeck = _cardsInDeckPool.Get();
        cardInDeck.enabled = true;
        cardInDeck.SetListener(OnDeckCardClick);
        cardInDeck.SetHoldListener(OnDeckCardHold);
        cardInDeck.SetCard(CardsDB.Get(cardId), cardsCount);
        cardInDeck.SetDimmed(false);

        // The pooled row's SpringPosition is turned off before it is moved under the deck table.
        SpringPosition springPosition = cardInDeck.gameObject.GetComponent<SpringPosition>();
        if (springPosition)
            springPosition.enabled = false;
        cardInDeck.gameObject.ParentTo(deckTable.transform);
        UIUtils.SetActive(cardInDeck.gameObject, false, true);
        UIUtils.SetActive(cardInDeck.gameObject, true, true);

        _deckCards[cardId] = cardInDeck;

        if (!initialization)
        {
            UIUtils.ForceGridReposition(deckTable);
            UIUtils.MakeObjectVisibleInScrollView(deckScrollView, cardInDeck.gameObject, 10);
            SaveDeck();
        }
        return true;
    }

    /// <summary>
    /// Moves one copy from the deck back to the collection. When the last copy leaves, the row goes
    /// back to the pool, and when a companion's last copy leaves, the companion rule is cleared.
    /// </summary>
    private void OnDeckCardClick(CardContainer cardContainer)
    {
        if (cardContainer == null || cardContainer.cardsNum == 0)
        {
            return;
        }
        
        CardData card = cardContainer.GetCard();
        if (card == null)
        {
            Debug.LogError("Container has null card!");
            return;
        }
        var container = FindContainer(card.id);
        if (container == null)
        {
            return;
        }
        // The count of -1 lowers the container's in-deck count by one.
        container.AddCardToDeck(card.id, -1);
        cardsTable.GetCollection().AddToCollection(card.id, 1);
        
        ShowEffectOnContainer(cardContainer.gameObject, cardFromDeckEffectPrefab);
        
        cardContainer.DecreaseCardsNum();
        if (container.IsSpawnCompanion() && container.GetCardsInDeck() == 0)
            _isCompanionInDeck = false;
        if (cardContainer.cardsNum == 0)
        {
            _deckCards.Remove(card.id);
            _cardsInDeckPool.Return(cardContainer);
            deckTable.Reposition();
        }
        
        _deckWasModified = true;
        SaveDeck();
        UpdateCardsNum();
    }
   
	/// <summary>
	/// Shows the enlarged preview while a deck row is held, at the row's height, clamped so that it
	/// stays inside the clipped deck area; releasing hides it.
	/// </summary>
	private void OnDeckCardHold(CardContainer cardContainer, bool isHold)
    {
        if (detailedDeckCardRoot == null)
        {
            Debug.LogError("detailedDeckCardRoot is null!");
            return;
        }
        if (!isHold)
        {
            detailedDeckCardRoot.SetActive(false);
            return;
        }

        if(cardContainer == null)
        {
            Debug.LogError("Container is null!");
            return;
        }
        CardData card = cardContainer.GetCard();
        if (card == null)
        {
            Debug.LogError("Container has null card!");
            return;
        }

        detailedDeckCard.SetCard(card,true);

        var contTransform = cardContainer.transform;

        var parent = detailedDeckCardRoot.transform.parent;
        var localPos = parent.InverseTransformPoint(contTransform.position);
        var detCardPosition = detailedDeckCardRoot.transform.localPosition;
        detCardPosition.y = localPos.y;

        var boundSize = GetDetailedCardBoundSize();
        // Example: bounds 200 high at scale 1 give 100; a row at y 330 with a top of 380 reaches
        // 430 > 380, so the card moves to 280.
        var distToCorner = boundSize.size.y * detailedDeckCardRoot.transform.localScale.y * 0.5f;

        if ((detCardPosition.y + distToCorner) > _deckStartPosition.y)
        {
            detCardPosition.y = _deckStartPosition.y - distToCorner;
        }    

        // The lower limit is the negative top, also shifted by the parent's local y so the bottom
        // edge stays inside.
        if (detCardPosition.y - distToCorner < (-_deckStartPosition.y - parent.localPosition.y))
        {
            detCardPosition.y = -_deckStartPosition.y - parent.localPosition.y + distToCorner;
        }
        detailedDeckCardRoot.transform.localPosition = detCardPosition;
            
        detailedDeckCardRoot.SetActive(true);
    }

    /// <summary>
    /// Writes "count/max" for the open deck, using NGUI color markup to make the count red whenever
    /// it is not exactly the maximum; for example 25 of 30 is red and 30 of 30 is not.
    /// </summary>
    private void UpdateCardsNum()
    {
        if (cardsNum == null)
        {
            return;
        }
        int tempCardsNum = GetCardsNumInDeck();

        string curColor = tempCardsNum.ToString();
        if (tempCardsNum < GameParameters.maxDeckSize || tempCardsNum > GameParameters.maxDeckSize)
        {
            curColor = "[FF0000]"+ curColor+"[-]";
        }
        cardsNum.text = curColor +"/"+ GameParameters.maxDeckSize;
        
        cardsTable.UpdateCardsInDeck();
    }

    /// <summary>
    /// For each armor type it totals the copies in the saved account deck and writes the same
    /// red-or-plain label onto that deck's button; a null deck gets an empty label.
    /// </summary>
    private void UpdateAllCardsNum()
    {
        for (int i = 0; i < AccountData.ARMORS_COUNT; i++)
        {
            string curColor = string.Empty;
            AccountData.AccountDeck deck = _account.decks[i];
            if (deck != null)
            {
                var numcard = 0;

                foreach(AccountData.DeckCard card in deck.cards)
                {
                    numcard += card.count;
                }

                string curColordeck = numcard.ToString(); 
                if (numcard < GameParameters.maxDeckSize || numcard > GameParameters.maxDeckSize)
                {
                    curColordeck = "[FF0000]"+ curColordeck +"[-]";
                }
                curColor = curColordeck +"/"+ GameParameters.maxDeckSize;
            }
            decks[i].UpdateCardsNumBack(curColor);
        }
    }

    /// <summary>
    /// Only runs with no deck open: it enables the deck buttons whose armor type fits the selected
    /// container's base card, or all of them when nothing is selected.
    /// </summary>
    private void UpdateDeckButtons()
    {
        if (_currentDeck != null)
            return;
        for (int i = 0; i < AccountData.ARMORS_COUNT; i++) 
        {
            var type = (AccountData.ArmorType)decks[i].GetDeck().ArmorType;
            decks[i].EnableButton(currentCardLevelsContainerData == null || CardsDB.Get(currentCardLevelsContainerData.GetInitialCard().id).IsCompatibleArmorType(type));
        }
    }

    private int GetCardsNumInDeck()
    {
        int res = 0;
        foreach(var i in _deckCards)
        {
            res += i.Value.cardsNum;
        }
        return res;
    }

    private void ResetScrollView(UIScrollView scrollView)
    {
        if(scrollView != null)
        {
            scrollView.MoveRelative(Vector3.zero);
            scrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Clears and refills the collection. With a deck open it adds only owned cards that fit the
    /// armor type, then replays the saved deck with initialization true so those copies leave the
    /// collection. Without a deck it adds every owned card.
    /// </summary>
    public void UpdateCards()
    {
        ClearCards();
        removeCardOnDeck = false;
        if (_currentDeck != null)
        {
            AccountData.ArmorType currentArmor = (AccountData.ArmorType)_currentDeck.GetDeck().ArmorType;
            cardsTable.SetCurrentArmorType(currentArmor);
            
            foreach(AccountData.AccountCard card in _account.cardsOwned.Values)
            {
                if (card.count == 0)	
                {
                    continue;
                }

                if (!CardsDB.Get(card.cardId).IsCompatibleArmorType(currentArmor))
                {
                    continue;
                }
                AddCard(card.cardId, card.count);
            }
            
            cardsTable.GetCollection().PrepareForUseInDeckEditor();
            
            _isCompanionInDeck = false;
            bool changed = false;
            foreach(AccountData.DeckCard card in _account.GetDeck(currentArmor).cards)
            {
                if (card.count == 0)
                {
                    continue;
                }

                // A refused entry, for example one over the size or companion limit, marks the
                // deck so it is saved in its trimmed form.
                if(!AddCardToDeck(card.cardId, card.count, true))
                {
                    changed = true;
                }
            }

            if (changed)
            {
                _deckWasModified = true;
                SaveDeck();
            }
            UpdateCardsNum();
            
            gameObject.SetActive(true);

            if (detailedDeckCardRoot != null)
            {
                detailedDeckCardRoot.SetActive(false);
            }
            cardsTable.Reposition();
            UIUtils.ForceGridReposition(deckTable);
            ResetScrollView(deckScrollView);
        }
        else
        {
            foreach (AccountData.AccountCard card in _account.cardsOwned.Values) {
                if (card.count == 0)
                {
                    continue;
                }
                AddCard(card.cardId, card.count);
            }
            cardsTable.Reposition();
        }
        // Set after any save above, so a freshly loaded deck starts out as unmodified.
        _deckWasModified = false;
        UpdateVisualMode();
        cardsTable.GetCollection().AplyFilter(currentFilterRare, currentFilterType);
        cardsTable.GetCollection().SetSortType(_currentSortType);
    }

    /// <summary>
    /// Measures the preview's widget bounds the first time; the root is turned on for the
    /// measurement and then set back to its earlier activeInHierarchy value.
    /// </summary>
    private Bounds GetDetailedCardBoundSize()
    {
        if(_detailedCardBound.size.Equals(Vector3.zero) && detailedDeckCardRoot != null)
        {
            var am = detailedDeckCardRoot.activeInHierarchy;
            if(!am)
                detailedDeckCardRoot.SetActive(true);
            _detailedCardBound = NGUIMath.CalculateRelativeWidgetBounds(detailedDeckCardRoot.transform, detailedDeckCard.transform);
            detailedDeckCardRoot.SetActive(am);
        }
        return _detailedCardBound;
    }
    /// <summary>
    /// Waits until the end of the frame so the rebuilt level containers exist, then clicks the one
    /// whose base card has this id, if there is one.
    /// </summary>
    IEnumerator setContainer(int cardId)
    {
        yield return new WaitForEndOfFrame();
        CardLevelsContainer2 cont = FindLevelsContainer(cardId);
        if (cont != null) 
        { 
            cardsTable.OnContainerClickCallback(cont);
        }
    }
    
    /// <summary>
    /// The deck counter and armor class icon show only while a deck is open.
    /// </summary>
    private void UpdateVisualMode()
    {
        cardsTable.SetMode(_currentMode);
        UIUtils.SetActive(сardsNumAnchor, _currentDeck != null, false);
        if (_currentDeck != null)
        {
            for (int i = 0; i < classIcons.Length; i++)
            {
                UIUtils.SetActive(classIcons[i], _currentDeck != null && i == _currentDeck.GetDeck().ArmorType, false);
            }
        }

    }

    /// <summary>
    /// Gives every deck row back to the pool and empties the collection and the container pool
    /// list; the companion flag is reset together with the rows.
    /// </summary>
    private void ClearCards()
    {
        ResetScrollView(deckScrollView);
        ResetScrollView(decksScrollView);
        if (_deckCards != null)
        {
            foreach (var container in _deckCards)
            {
                _cardsInDeckPool.Return(container.Value);
            }
            _isCompanionInDeck = false;
            _deckCards.Clear();
        }
        cardsTable.Clear();
        var pool = LobbyUI.GetCardLevelsContainersPool2();
        _userCards.ForEach((card) =>{ card.Clear(); pool.Return(card); });
        _userCards.Clear();
        cardsTable.HideCardsImages();
    }

    /// <summary>
    /// With a deck already open, a click on any deck button acts as Back, saving and closing the
    /// open deck instead of switching.
    /// </summary>
    public void OnDeckClick(DeckContaner deck)
    {
        if(decksAnimator.IsBusy())
            return;
        if(_currentDeck != null)
        {
            OnBackClick();  
            return;
        }
        
        SetDeck(deck);
        decksAnimator.PlayForward(_deckCards.Count+1);
    }

    // Opens the editor on the deck of the armour (DecksScreenUI's per-armour deck buttons).
    public void SetUserAndDeck(AccountData account, AccountData.ArmorType armorType)
    {
        ActivateScreen(this);
        _account = account;
        DeckContaner deck;
        // Opens the deck only if none is open yet and a button exists for the armor type.
        if (_currentDeck == null && decks != null && decks.TryGetValue((int)armorType, out deck))
        {
            OnDeckClick(deck);
        }
    }
    #endregion New Deck functional

    /// <summary>
    /// May return null; callers check for it before using the result.
    /// </summary>
    private CardLevelsContainerData2 FindContainer(int cardId)
    {
        return cardsTable.GetCollection().FindContainerData(cardId);
    }

    private CardLevelsContainer2 FindLevelsContainer(int cardId)
    {
        return cardsTable.GetCardLevelContainers().FirstOrDefault(x => x.GetInitialCard().id == cardId);
    }

    /// <summary>
    /// Spawns a pooled effect under the container, then moves it under this screen. Setting
    /// transform.parent keeps the world position, so the effect stays where the container is even
    /// after the row changes.
    /// </summary>
    private void ShowEffectOnContainer(GameObject container, GameObject effect)
    {
        if (container == null || effect == null)
        {
            return;
        }

        GameObject obj = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(effect);
        obj.ParentTo(container.transform);
        obj.transform.parent = transform;
    }

    /// <summary>
    /// The Escape key (also the Android back button) goes to OnBackClick, but not during the
    /// tutorial.
    /// </summary>
    public void Update() {
        if (Input.GetKeyDown(KeyCode.Escape) && !SingletonCrossScene<HardwareButtonController>.Instance().isTutorial)
        {
            OnBackClick();
        }
    }

    #region Effect Animation 
    /// <summary>
    /// Checks once per frame until the animation stops, then commits the upgrade and clears the
    /// coroutine handle.
    /// </summary>
    public IEnumerator WaitAnimationFinish(Animation animation)
    {
        while (animation.isPlaying)
        {
            yield return null;
        }

        OnUpgradeAnimationFinished();
        _upgradeEffectCoroutine = null;
    }

    /// <summary>
    /// Counts copies of the card in the open deck so they can cover a shortage of free copies.
    /// </summary>
    public void OnUpgradeClick()
    {
        if(_upgradeEffectCoroutine != null)
        {
            return;
        }

        int cardId = sourceCard1.GetCard().id;
        int usedMax = _account.HowManyCardsUsed(cardId);
        int cardInDeck = 0;
        if (_currentDeck != null && _deckCards.ContainsKey(cardId))
        {
            cardInDeck = _deckCards[cardId].cardsNum;
        }

        CheckCanUpgrade(usedMax, cardInDeck);
    }

    //возвращает - можно ли начать улучшение карты
    private bool CheckCanUpgrade(int usedMax, int cardInDeck)
    {
        if (_upgradeSourceCardsCount + cardInDeck - usedMax >= 2)
        {
            UpgradeCard(usedMax, cardInDeck);
            return true;
        }
        else if (_upgradeSourceCardsCount + cardInDeck < 2)
        {
            LobbyUI.ShowPopup("popup_upgrade_no_cards");
            return false;
        }
        else if (!AccountUtils.CanUpgradeCard(_account, sourceCard1.GetCard().id, 1))
        {
            LobbyUI.ShowPopup("popup_not_can_complete_deck");
            return false;
        }
        else if (_upgradeSourceCardsCount + cardInDeck - usedMax == 1)
        {
            UpgradeCard(usedMax, cardInDeck);
            return true;
        }
        else
        {
            MessageBox.ShowMessage("popup_deck_will_not_complete", null, null, "button_ok", () => { UpgradeCard(usedMax, cardInDeck); }, "button_cancel", null);
        }

        return true;
    }

    /// <summary>
    /// Refuses when all shown copies are already pending, when the account check fails, or when no
    /// copy beyond those used in decks is left.
    /// </summary>
    private bool CheckCanDisassemble()
    {
        //первая проверка на 0 - check butons
        if (sourceCard.cardsNum - _disassembleCardsPending == 0)
        {
            LobbyUI.ShowPopup("popup_disassemble_no_cards");
            return false;
        }
        
        if (!AccountUtils.CanDisassembleCard(_account, sourceCard.GetCard().id, disassembleCards))
        {
            LobbyUI.ShowPopup("popup_not_can_complete_deck");
            return false;
        }

        int cardInDeck = 0;
        if (_currentDeck != null && _deckCards.ContainsKey(sourceCard.GetCard().id))
        {
            cardInDeck = _deckCards[sourceCard.GetCard().id].cardsNum;
        }

        // Example: shown 2, in deck 0, pending 1, used 1 gives 2 + 0 - 1 - 1 = 0 < 1, so the
        // disassembly is refused.
        if (sourceCard.cardsNum + cardInDeck - _disassembleCardsPending - _account.HowManyCardsUsed(sourceCard.GetCard().id) < 1)
        {
            LobbyUI.ShowPopup("popup_disassemble_cards_used");
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Tops the source count up to 2 by pulling copies out of the open deck one at a time, with
    /// removeCardOnDeck set so the SaveDeck calls inside do not write. First throws
    /// InvalidOperationException if the deck has no row for the card.
    /// </summary>
    private void UpgradeCard(int usedMax, int cardInDeck)
    {
        if(_upgradeEffectCoroutine != null)
        {
            return;
        }

        // если нехватает карта, то удаляем карту из колоды
        while(_upgradeSourceCardsCount < 2)
        {
            var pair = _deckCards.First(x=> x.Key == sourceCard1.GetCard().id);
            var cardContainer = pair.Value;
            removeCardOnDeck = true;
            OnDeckCardClick(cardContainer);
            _upgradeSourceCardsCount++;
        }
        upgradeEffect.SetActive(true);
        Animation anim = upgradePanel.GetComponent<Animation>();
        if (anim)
        {
            anim.enabled = true;
            anim.Rewind();
            anim.Play();
            _canCloseUpgradePanel = true;
            // From here, WaitAnimationFinish leads on to OnUpgradeAnimationFinished and
            // SaveUpgradeCards.
            _upgradeEffectCoroutine = StartCoroutine(WaitAnimationFinish(anim));
        }
    }
    
    /// <summary>
    /// Adds one pending click and blocks undo until the spawned effect has credited the reward.
    /// </summary>
    public void OnDisassembleClick()
    {
        if(!CheckCanDisassemble())
        {
            return;
        }
        undoButton.SetEnabled(true);
        GameObject effect = SpawnEffect(disassembleEffectPrefab, disassemblePanel.transform);
        // The effect's MessageSender is pointed at this screen's GameObject.
        effect.GetComponent<MessageSender>().target = gameObject;
        _disassembleCardsPending++;
        _disassembleCashPending++;
        disassembleCards++;
        SetUndoBlocked(true);
    }

    /// <summary>
    /// Puts back one copy, takes back one card's reward from the account and disables undo once the
    /// shown count is back to the original.
    /// </summary>
    public void OnUndoClick() 
    {
        CardData card = sourceCard.GetCard();
        sourceCard.IncreaseCardsNum();
        UpdateCardsLimit(sourceCard);
        int[] reward = OperationsCalculator.GetDisassembleReward(card.id, 1);
        _account.ChargeCash(reward, AccountUtils.CashOperationType.DisassembleCard);
        SpawnEffect(numbersIncreaseEffect, sourceCard.cardsNumLabel.transform);
        if (sourceCard.cardsNum == _selectedCard.cardsNum) {
            undoButton.SetEnabled(false);
        }
        disassembleCards--;
    }
    #endregion

    #region Filter

    private bool filterIsOpen = false;
    /// <summary>
    /// Switches between the filter dialog and the deck views, and swaps the filter button for the
    /// apply button.
    /// </summary>
    public void OnFilterDialogClick() 
    {
        if (decksAnimator.IsBusy())
            return;
        filterIsOpen = !filterIsOpen;
        UIUtils.SetActive(filter, filterIsOpen, false);
        UIUtils.SetActive(DeckGameObject, !filterIsOpen, false);
        UIUtils.SetActive(DecksGameObject, !filterIsOpen, false);
        UIUtils.SetActive(buttonFilter.gameObject, !filterIsOpen, false);
        UIUtils.SetActive(buttonFilterApply.gameObject, filterIsOpen, false);
    }

    /// <summary>
    /// The clicked button's GameObject name is parsed as a FilterRare member name, and Enum.Parse
    /// throws ArgumentException if it is not one. XOR turns that rarity on or off, and the filter
    /// marker shows while any type flag is set or the rarity is not All.
    /// </summary>
    public void OnRareFilterClick(GameObject obj)
    {
        CardsCollectionData2.FilterRare rare = (CardsCollectionData2.FilterRare)System.Enum.Parse(typeof(CardsCollectionData2.FilterRare), obj.name);
        currentFilterRare = currentFilterRare ^ rare;
        UpdateFilterButton(currentFilterRare, currentFilterType);
        cardsTable.GetCollection().AplyFilter(currentFilterRare, currentFilterType);
        buttonFilter.SetMarkerVisible(currentFilterType != 0 || currentFilterRare != CardsCollectionData2.FilterRare.All );
    }

    public void OnTypeFilterClick(GameObject obj)
    {
        CardsCollectionData2.FilterType type = (CardsCollectionData2.FilterType)System.Enum.Parse(typeof(CardsCollectionData2.FilterType), obj.name);
        currentFilterType = currentFilterType ^ type;
        UpdateFilterButton(currentFilterRare, currentFilterType);
        cardsTable.GetCollection().AplyFilter(currentFilterRare, currentFilterType);
        buttonFilter.SetMarkerVisible(currentFilterType != 0 || currentFilterRare != CardsCollectionData2.FilterRare.All);
    }

    /// <summary>
    /// The button's name picks the sort type; only that button stays highlighted.
    /// </summary>
    public void OnSortClick(GameObject obj)
    {
        _currentSortType = (CardsCollectionData2.SortType)System.Enum.Parse(typeof(CardsCollectionData2.SortType), obj.name);
        if (_currentSortTypeButton != null)
        {
            _currentSortTypeButton.SetHighlight(false);
        }
        _currentSortTypeButton = obj.GetComponent<GameButtonUI>();
        _currentSortTypeButton.SetHighlight(true);
        cardsTable.GetCollection().SetSortType(_currentSortType);
    }

    /// <summary>
    /// Lights each filter button whose flag is fully set in the given masks.
    /// </summary>
    public void UpdateFilterButton(CardsCollectionData2.FilterRare rare, CardsCollectionData2.FilterType type)
    {
        ButtonRareCommon.SetHighlight((rare & CardsCollectionData2.FilterRare.Common) == CardsCollectionData2.FilterRare.Common);
        ButtonRareUnCommon.SetHighlight((rare & CardsCollectionData2.FilterRare.UnCommon) == CardsCollectionData2.FilterRare.UnCommon);
        ButtonRareRare.SetHighlight((rare & CardsCollectionData2.FilterRare.Rare) == CardsCollectionData2.FilterRare.Rare);
        ButtonRareEpic.SetHighlight((rare & CardsCollectionData2.FilterRare.Epic) == CardsCollectionData2.FilterRare.Epic);
        ButtonRareLegendary.SetHighlight((rare & CardsCollectionData2.FilterRare.Legendary) == CardsCollectionData2.FilterRare.Legendary);

        ButtonTypeMove.SetHighlight((type & CardsCollectionData2.FilterType.Move) == CardsCollectionData2.FilterType.Move);
        ButtonTypeUse.SetHighlight((type & CardsCollectionData2.FilterType.Use) == CardsCollectionData2.FilterType.Use);
        ButtonTypeEquip.SetHighlight((type & CardsCollectionData2.FilterType.Equip) == CardsCollectionData2.FilterType.Equip);
    }
    #endregion Filter End

    /// <summary>
    /// With changes and no upgrade in progress, it writes the id-to-count map to the account, saves
    /// locally, sends it to the server, selects this armor and destroys the hero model. It always
    /// refreshes the mode buttons and the per-deck counts.
    /// </summary>
    private void SaveDeck()
    {
        if(_deckWasModified && !removeCardOnDeck)
        {
            AccountData.ArmorType currentArmor = (AccountData.ArmorType)_currentDeck.GetDeck().ArmorType;
            _convertedUserDeck = new Dictionary<int, int>();
            foreach (var i in _deckCards)
            {
                _convertedUserDeck[i.Key] = i.Value.cardsNum;
            }

            if (_convertedUserDeck != null) 
            {
                AccountUtils.ModifyDeck(_account, currentArmor, _convertedUserDeck);
                Utils.SaveAccount();
            }

            MessageBox.HideMessage();
            ServerRequest.ModifyDeck(currentArmor, _convertedUserDeck);
            _convertedUserDeck = null;
            _account.selectedArmor = currentArmor;
            SingletonOneScene<CharactersModelsManager>.Instance().DestroyModel(_account.GetPlayerUnitDataId(AccountData.PlayerUnits.Hero), -1, true);
        }
        UpdateUpgradeDisassembleButton();
        UpdateAllCardsNum();
    }

    /// <summary>
    /// Disassembled count = count before opening - shown count + pending clicks. Example: 5 copies,
    /// 3 clicks, 2 effects done, so 3 are shown and 1 is pending: 5 - 3 + 1 = 3. It credits the
    /// rewards not yet paid, removes the cards from the account, saves and sends the request.
    /// </summary>
    private void SaveDisassembleCards()
    {
        int cardsNum = _selectedCard.cardsNum; // количество карт до разборки
        int realyDisassembleNum = cardsNum - sourceCard.cardsNum + _disassembleCardsPending;

        _disassembleCardsPending = 0;

        if (realyDisassembleNum > 0)
        {
            int[] reward = OperationsCalculator.GetDisassembleReward(sourceCard.GetCard().id, _disassembleCashPending);
            _account.AddCash(reward);
            _disassembleCashPending = 0;

            AccountUtils.RemoveAccountCards(_account, sourceCard.GetCard().id, realyDisassembleNum);

            Utils.SaveAccount();
            CardsRemoved(sourceCard.GetCard().id, realyDisassembleNum);
            MessageBox.HideMessage();
            ServerRequest.DisassembleCard(sourceCard.GetCard().id, realyDisassembleNum);
        }

        foreach (var effect in _createdEffects)
        {
            DestroyObject(effect);
        }
        _createdEffects.Clear();
        disassembleCards = 0;
    }

    /// <summary>
    /// Stops the upgrade animation, then merges one pair: two copies of the card go and one
    /// next-level copy is added. AccountUtils.UpgradeCard2 returns one entry per armor index, and
    /// the two loops below use them in order.
    /// </summary>
    private void SaveUpgradeCards()
    {
        if (_selectedCard == null)
        {

            return;
        }

        int cardId = _selectedCard.GetCard().id;

        //Останавливаем бортоваый эффект
        Animation anim = upgradePanel.GetComponent<Animation>();
        if (anim)
        {
            if (_upgradeEffectCoroutine != null)
            {
                StopCoroutine(_upgradeEffectCoroutine);
                _upgradeEffectCoroutine = null;
            }
            anim.Stop();
            anim.Rewind();
            anim.enabled = false;
        }
        UIUtils.SetActive(sourceCard1.gameObject, false, false);
        UIUtils.SetActive(sourceCard2.gameObject, false, false);

        if (!_isNotUpgradableCardView)
        {
            int i = 1;

            // отправка на сервер
            AccountData.AccountDeck[] data = AccountUtils.UpgradeCard2(_account, cardId, i);
            Utils.SaveAccount();
            AddCard(resultCard.GetCard().id, i);
            cardsTable.repositionNow = true;
            CardsRemoved(cardId, 2*i);
            MessageBox.HideMessage();

            upgradeEffect.SetActive(false);
            upgradePanel.GetComponent<Animation>().enabled = false;

            // The position in data is taken as the armor index; armor types with no deck or with
            // no change are skipped.
            int cArmor = -1;
            foreach (AccountData.AccountDeck d in data)
            {
                ++cArmor;
                if (_account.decks[cArmor] == null || d.cards.Count <= 0)
                    continue; 
                Dictionary<int, int> deckBd = _account.decks[cArmor].ToCardsDictionary();
                // The first request for each changed deck leaves out the cards with a positive
                // count, and the full deck is sent again after the upgrade request.
                var tmpCards = d.cards.Where(x => x.count > 0);
                foreach	(AccountData.DeckCard c in tmpCards)
                {
                    deckBd.Remove(c.cardId);
                }
                ServerRequest.ModifyDeck((AccountData.ArmorType)cArmor, deckBd);
            }

            ServerRequest.UpgradeCard(cardId, i);
            cArmor = -1;
            foreach (AccountData.AccountDeck d in data)
            {
                ++cArmor;
                if (_account.decks[cArmor] == null || d.cards.Count <= 0)
                    continue;   

                Dictionary<int, int> deckBd = _account.decks[cArmor].ToCardsDictionary();
                ServerRequest.ModifyDeck((AccountData.ArmorType)cArmor, deckBd);
                if (_currentDeck != null && cArmor == _currentDeck.GetDeck().ArmorType)
                {
                    var cardData = d.cards.FirstOrDefault(x=>x.count > 0);
                    if(cardData != null)
                    {
                        // For the open deck, the number of lower-level copies taken out is the
                        // negative count; the same number of new cards is added back, up to the
                        // number owned.
                        var upgradedCardPower = -d.cards.First(x=>x.count < 0).count;
                        int addCount = Math.Min(upgradedCardPower, _account.cardsOwned[cardData.cardId].count);
                        if (AddCardToDeck(cardData.cardId, addCount))
                            UpdateCardsNum();
                    }
                }
            }
            UpdateCardsNum();
            
            removeCardOnDeck = false;
        }
    }
    #region New button filter deck
    /// <summary>
    /// Opens the big card view of the current single card with its rotation reset.
    /// </summary>
    public void ShowBigCard()
    {
        bigCardVisible = true;
        UIUtils.SetActive(bigCardPanel, true, false);
        bigCard.SetCard(currentCardContainer.GetCard(),0);
        bigCard.card.ResetRotation();
    }

    public void ResetCardsScroll()
    {
        ResetScrollView(deckScrollView);
    }
    #endregion
}
