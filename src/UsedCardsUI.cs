/*
 * Plays a sequence of used cards as tweened CardUI instances laid out in a row. AddUsedCard
 * appends each card to a history list and a play queue. StartAnimation spawns the first card, and
 * Update spawns each next one once the previous tween has ended and chainFx is inactive. When the
 * queue runs dry, the spawned cards move to a deletion list and are destroyed after
 * afterAnimEndShowDuration, unless SetCanDestroyAfterAnimationFinish(false) holds them. Clicking a
 * card, or ShowBigCard with a history index, shows an enlarged copy in bigCardContainer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class UsedCardsUI : MonoBehaviour, CardUI.IListener
{
    /// <summary>
    /// Depth added per spawned card: 0, 20, 40…, so each later card draws above the earlier ones.
    /// </summary>
    private const int DEPTH_STEP = 20;

    public CardUI cardPrefab;

    public Transform usedCard1;
    public Transform usedCard2;

    public float afterAnimEndShowDuration = 0.5f;

    public GameObject bigCardContainer;
    public GameObject bigCardMask;

    public PopupFxUI chainFx;

    private List<GameObject> _animatedCards = new List<GameObject>();
    /// <summary>
    /// History of every card added since the last Clear; ShowBigCard indexes into it, and it is not
    /// trimmed when a sequence ends.
    /// </summary>
    private List<CardData> _usedCards = new List<CardData>();
    /// <summary>
    /// Cards still waiting to animate, each paired with whether it was triggered, which decides
    /// whether chainFx plays first.
    /// </summary>
    private Queue<KeyValuePair<CardData, bool>> _usedCardsQueue = new Queue<KeyValuePair<CardData, bool>>();

    private List<GameObject> _objectsToDelete = new List<GameObject>();

    private CardUI _bigCard;

    private Vector3 _usedCardOffset;
    private Vector3 _lastPosition;

    private TriggerCardTween _currentTweener;

    private float _deleteTimer;

    private int _currentDepth;

    private float _defaultAfterAnimEndShowDuration;
    private bool _isRageAttack;
    private bool _canDestroyCardsAfterAnimationFinish = true;

    void Awake()
    {
        if (cardPrefab == null || usedCard1 == null || usedCard2 == null || chainFx == null)
        {
            Log.Error("Missing fields!");
            return;
        }

        // Spacing between consecutive cards. For example, usedCard1 at x 0 and usedCard2 at x 150
        // place the cards at 0, 150, 300.
        _usedCardOffset = usedCard2.localPosition - usedCard1.localPosition;
        _lastPosition = usedCard1.localPosition;
        // Kept so RestoreAfterAnimEndShowDuration can undo outside changes to the public duration.
        _defaultAfterAnimEndShowDuration = afterAnimEndShowDuration;

        if (bigCardContainer != null)
        {
            _bigCard = (CardUI) Instantiate(cardPrefab);
            _bigCard.SetCanRotate(true);
            Utils.ParentTo(_bigCard.gameObject, bigCardContainer.transform);
            bigCardContainer.SetActive(false);
        }

        // The prefab reference is replaced by a parented instance, so later Show and activeSelf
        // checks use that instance.
        chainFx = Utils.InstatiateAndParent(chainFx, transform.parent);
    }

    void Update()
    {
        // The component stops updating once nothing is animating and nothing is waiting to be
        // deleted; StartAnimation re-enables it.
        if (_currentTweener == null && _objectsToDelete.Count == 0)
        {
            enabled = false;
            return;
        }

        if (!HasAnimatedCard())
        {
            bool spawn = SpawnCard();
            // An empty queue ends the sequence: the shown cards become pending deletions, and the
            // layout position and depth reset for the next run.
            if (!spawn)
            {
                _currentTweener = null;
                foreach (var card in _animatedCards)
                {
                    _objectsToDelete.Add(card);
                }

                _animatedCards.Clear();

                _usedCardsQueue.Clear();

                _lastPosition = usedCard1.localPosition;
                _currentDepth = 0;
            }
        }

        // The delete timer only runs after the sequence ends and while destruction is allowed;
        // DestroyCards resets it.
        if (_currentTweener == null && _canDestroyCardsAfterAnimationFinish)
        {
            _deleteTimer += Time.deltaTime;

            if (_deleteTimer > afterAnimEndShowDuration)
            {
                DestroyCards();
            }
        }
    }

    public void AddUsedCard(CardData card, bool isTriggered)
    {
        if (card == null)
        {
            return;
        }

        _usedCards.Add(card);
        _usedCardsQueue.Enqueue(new KeyValuePair<CardData, bool>(card, isTriggered));
        // Removes any cards left from a finished sequence before a new one starts. This also
        // resets the timer and re-allows destruction.
        DestroyCards();
    }

    public bool StartAnimation(bool isRageAttack = false)
    {
        _isRageAttack = isRageAttack;
        // OR keeps the component enabled if it already was, for example with pending deletions.
        // The result is false only when nothing was spawned and it was not already running.
        enabled |= SpawnCard();
        return enabled;
    }

    public bool IsAnimEnd()
    {
        // True only when no tween or chain effect is running and no cards are queued;
        // IsAppearAnimationEnd instead checks only that no tween is current.
        return !HasAnimatedCard() && _usedCardsQueue.Count == 0;
    }

    public bool IsAppearAnimationEnd()
    {
        return _currentTweener == null;
    }

    public void Clear()
    {
        _currentTweener = null;
        _usedCards.Clear();
        _usedCardsQueue.Clear();

        foreach (var card in _animatedCards)
        {
            // Spawned cards are destroyed at once here, instead of waiting for the timed deletion
            // that Update would give them.
            DestroyImmediate(card);
        }

        _animatedCards.Clear();

        DestroyCards();

        _lastPosition = usedCard1.localPosition;
        _currentDepth = 0;
        _canDestroyCardsAfterAnimationFinish = true;
        chainFx.gameObject.SetActive(false);
        enabled = false;
    }

    public void RestoreAfterAnimEndShowDuration()
    {
        afterAnimEndShowDuration = _defaultAfterAnimEndShowDuration;
    }

    public void SetCanDestroyAfterAnimationFinish(bool can)
    {
        _canDestroyCardsAfterAnimationFinish = can;
    }

    public void ShowBigCard(int cardIndex)
    {
        if (bigCardContainer == null || cardIndex < 0 || cardIndex >= _usedCards.Count)
        {
            return;
        }

        _bigCard.SetCard(_usedCards[cardIndex]);
        SetBigCardVisible(true);
    }

    public void SetBigCardVisible(bool visible)
    {
        if (bigCardContainer == null)
        {
            return;
        }

        UIUtils.SetActive(bigCardContainer, visible);
        UIUtils.SetActive(bigCardMask, visible, false);
    }

    public void OnCardClick(CardUI cardUI)
    {
        if (bigCardContainer == null)
        {
            return;
        }

        _bigCard.SetCard(cardUI.GetCard());
        SetBigCardVisible(true);
    }

    // Return false if usedCardsQueue is empty
    private bool SpawnCard()
    {
        if (_usedCardsQueue.Count == 0)
        {
            return false;
        }

        var card = _usedCardsQueue.Dequeue();
        StartAnimateCard(card.Key, card.Value);
        return true;
    }

    private void StartAnimateCard(CardData card, bool isTriggered)
    {
        if (card == null)
        {
            return;
        }

        CardUI cardUI = (CardUI) Instantiate(cardPrefab);

        cardUI.listener = this;
        // After being configured, the card is deactivated again and stays hidden until
        // StartCurrentTweener activates it at its tween position.
        cardUI.gameObject.SetActive(true);

        BoxCollider cardUiCollider = cardUI.GetComponent<BoxCollider>();
        if (cardUiCollider != null)
        {
            Vector3 center = cardUiCollider.center;
            center.z = -10;
            cardUiCollider.center = center;
        }

        _animatedCards.Add(cardUI.gameObject);

        // Card parent is card container
        Utils.ParentTo(cardUI.gameObject, usedCard1.transform.parent);

        cardUI.SetCard(card);
        UIUtils.IncreaseWidgetDepth(cardUI.gameObject, _currentDepth);
        _currentDepth += DEPTH_STEP;

        cardUI.gameObject.SetActive(false);

        TriggerCardTween tweener = cardUI.GetComponent<TriggerCardTween>();
        _currentTweener = tweener;

        // Triggered cards wait for chainFx, which gets StartCurrentTweener as its callback. During
        // a rage attack the effect is skipped and the tween starts at once.
        if (isTriggered && !_isRageAttack)
        {
            chainFx.Show(StartCurrentTweener);
        }
        else
        {
            StartCurrentTweener();
        }
    }

    private void HideBigCard()
    {
        SetBigCardVisible(false);
    }

    private void DestroyCards()
    {
        foreach (var card in _objectsToDelete)
        {
            // Card textures are cleared before each object is destroyed.
            UIUtils.ClearCardsTextures(card);
            DestroyImmediate(card);
        }

        _objectsToDelete.Clear();
        _deleteTimer = 0;
        _canDestroyCardsAfterAnimationFinish = true;
    }

    private bool HasAnimatedCard()
    {
        // The && binds first, so an active chainFx alone counts as an ongoing animation even when
        // the tween has ended.
        return _currentTweener != null && !_currentTweener.IsEnd() || chainFx.gameObject.activeSelf;
    }

    private void StartCurrentTweener()
    {
        if (_currentTweener == null)
        {
            return;
        }

        // The last spawned card belongs to _currentTweener. It is shown, tweened into the current
        // slot at usedCard1's scale, and then the slot advances by one offset.
        _animatedCards[_animatedCards.Count - 1].gameObject.SetActive(true);
        _currentTweener.startPosition.x = _lastPosition.x;
        _currentTweener.Begin(_lastPosition, usedCard1.transform.localScale);
        _lastPosition += _usedCardOffset;
    }
}
