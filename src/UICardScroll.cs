/*
 * A horizontal card carousel driven by NGUI touch input. currentPosition is a 1-based float, where
 * card N is in focus when it equals N. Press and Drag turn pointer movement on a plane into
 * changes of currentPosition, and LateUpdate applies momentum and then springs toward a
 * whole-number target. Movement methods call ReScale, which sizes, places and fades each card,
 * then Reposition shifts the panel to the interpolated x of the cards around the position. ReInit
 * must run first, since it builds the card list and the scale and step values the other methods
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using SelroVan.GameData;

[DisallowMultipleComponent]
[AddComponentMenu("Scripts/UICardScroll")]
public class UICardScroll : UIWidgetContainer
{
    //Донастройка генерации карточки
    private int target;
    [HideInInspector]
    public List<CardContainer> cards;
    /// <summary>
    /// ReInit divides both heights by the first card collider's height to get minScale and
    /// maxScale.
    /// </summary>
    public Vector2 hightMinMax; //Минимальная и максимальная высота картчки
    public int distance; //Дистанция между карточками
    private int currentWidth = 0; //Текущия ширина коллайдера(информация усредненная)
    private float minScale; //Сколько раз; - уменьшить ширину карточки
    private float maxScale; //Сколько раз; - увеличить ширину карточки
    private Transform mTrans;
    private UIPanel mPanel;
    private Plane mPlane;
    private Vector3 mLastPos;
    private bool mPressed = false;
    private bool ignorePress = false;
    private Vector2 mBounds;

    /// <summary>
    /// Set by SetTarget so RestrictWithinBounds leaves the target alone; cleared once the spring
    /// reaches it.
    /// </summary>
    private bool isManualTarget;
    private bool mDragStarted = false;
    private Boolean isInited = false;

    public Action<CardContainer> ChangeContainerCard; //Обработчик перехода между карточками
    public Action<CardContainer> ClickCard; //Обработчик нажатия на ненажатую карту

    private CardContainer currentCardContainer; //Карта, которая является текущей

    /// <summary>
    /// 1.5 means halfway between the first and second card; a target of 0 elsewhere means no
    /// target.
    /// </summary>
    public float currentPosition = 1f; //Текущая позиция прокручиваемого контента
    private Vector3 scrollAmount = Vector3.zero;
    /// <summary>
    /// Converts local x drag distance into position units; ReInit sets it to one over an average
    /// card width plus the gap.
    /// </summary>
    private float d = 1f;

    public float momentumAmount = 35f;
    public float momentumThreshold = 0.0001f;

    private float mThreshold = 0.01f;
    public float strength = 10f;

    private Vector3 mMomentum = Vector3.zero;

    /// <summary>
    /// -10 means no touch owns the drag.
    /// </summary>
    private int mDragID = -10;
    private Vector2 mDragStartOffset = new Vector2(0, 0f);

    private void Awake()
    {
        CheckInited();
    }

    private void CheckInited()
    {
        if (!isInited)
        {
            isInited = true;
            mTrans = transform;
            mPanel = GetComponent<UIPanel>();
        }
    }

    /// <summary>
    /// No clamping here; the value should be a 1-based card number.
    /// </summary>
    public void SetTarget(int target)
    {
        this.target = target;
        isManualTarget = true;
    }

    private bool RestrictWithinBounds()
    {
        // Snaps to the nearest card clamped to 1..cards.Count, e.g. 3.6 with 3 cards gives 3, then
        // takes one spring step. Returns false without moving while a manual target is pending.
        if (!isManualTarget)
        {
            target = (int) Math.Round(currentPosition);

            if (target < 1) target = 1;
            if (target > cards.Count) target = cards.Count;

            AdvanceTowardsPosition();

            return true;
        }
        else
            return false;
    }


    /// <summary>
    /// Метод обработки передвижения к позиции target, с заданной скоростью
    /// </summary>
    protected virtual void AdvanceTowardsPosition()
    {
        if (target == 0) return;

        float delta = RealTime.deltaTime;

        // SpringLerp covers a fraction of the remaining distance that depends on strength and
        // frame time, so the approach slows near the target.
        float newPosition = NGUIMath.SpringLerp(currentPosition, target, strength, delta);

        // Within 0.01 the position snaps exactly and the target clears, so later frames stop
        // springing.
        if (Math.Abs(newPosition - target) < mThreshold)
        {
            newPosition = target;
            target = 0;
            isManualTarget = false;
        }

        currentPosition = newPosition;
        ReScale();

	    // The change handler fires only once the position has settled, and only when the settled
	    // card differs from the last one reported.
	    if (target != 0 || ChangeContainerCard == null) return;
	    
	    var cc = cards[GetCurrentIndex()].GetComponent<CardContainer>();
	    
	    if (cc == null || currentCardContainer == cc) return;
	    
	    ChangeContainerCard(cc);
	    currentCardContainer = cc;
    }

    private void SetDragAmount(float x)
    {
        if (mPanel == null) mPanel = GetComponent<UIPanel>();

        float dim = cards.Count;
        float min = mBounds.x + dim;
        float max = mBounds.y - dim;
        float newValue = Mathf.Lerp(min, max, x);
        float temp = currentPosition;
        temp += -newValue;
        currentPosition = temp;
        ReScale();
    }

    private void MoveRelative(Vector3 relative)
    {
        scrollAmount += relative;

        // Dragging left raises the position, bringing later cards in. With scales 1 and 2, width
        // 280 and distance 20, d is 1/440, so a 440-unit drag moves one card.
        currentPosition -= relative.x * d;
        
        ReScale();
    }

    private void MoveAbsolute(Vector3 absolute)
    {
        // Subtracting the transformed origin removes translation, leaving the offset in local
        // direction and scale.
        Vector3 vector3 = mTrans.InverseTransformPoint(absolute);
        Vector3 vector31 = mTrans.InverseTransformPoint(Vector3.zero);
        MoveRelative(vector3 - vector31);
    }

    public void Press(bool pressed)
    {
        scrollAmount = Vector3.zero;

        if (pressed)
        {
            mDragStarted = false;
            mDragStartOffset = Vector2.zero;
            // Set on every press, even when the component is disabled.
            UICamera.isDragging = true;
        }

        if (enabled && NGUITools.GetActive(gameObject))
        {
            if (!pressed && mDragID == UICamera.currentTouchID) mDragID = -10;

            mPressed = pressed;

            if (pressed)
            {
                mMomentum = Vector3.zero;
                mLastPos = UICamera.lastHit.point;
                mPlane = new Plane(mTrans.rotation*Vector3.back, mLastPos);

                // Clip offset and position are rounded to whole units when a press starts.
                Vector2 co = mPanel.clipOffset;
                co.x = Mathf.Round(co.x);
                co.y = Mathf.Round(co.y);
                mPanel.clipOffset = co;
                Vector3 localPosition = mTrans.localPosition;
                localPosition.x = Mathf.Round(localPosition.x);
                localPosition.y = Mathf.Round(localPosition.y);
                mTrans.localPosition = localPosition;
            }
            else
            {
                // On release the carousel snaps to the nearest card unless a manual target is
                // pending.
                if (mPanel.clipping != UIDrawCall.Clipping.None)
                {
                    RestrictWithinBounds();
                }
            }
        }
    }

    public void Drag()
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            if (mDragID == -10) mDragID = UICamera.currentTouchID;

            if (UICamera.currentTouch == null)
                return;

            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.Always;

            if (!mDragStarted)
            {
                mDragStarted = true;
                // The distance already travelled when dragging begins is subtracted from later
                // rays, so crossing the drag threshold causes no jump.
                mDragStartOffset = UICamera.currentTouch.totalDelta;
            }

            // The ray hits the plane built at press time through the touched point, facing along
            // the panel's back direction.
            Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - mDragStartOffset);

            float dist;
            if (mPlane.Raycast(ray, out dist))
            {
                Vector3 currentPos = ray.GetPoint(dist);
                Vector3 offset = currentPos - mLastPos;
                mLastPos = currentPos;

                // Only the local x component is kept, so vertical finger motion does not scroll.
                if (offset.x != 0f)
                {
                    offset = mTrans.InverseTransformDirection(offset);
                    offset.y = 0f;
                    offset.z = 0f;
                    offset = mTrans.TransformDirection(offset);
                }

                // Momentum gains the offset scaled by momentumAmount/100, blended at 0.67 to
                // smooth spikes.
                mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset*(0.01f*momentumAmount), 0.67f);

                // Beyond the first or last card, movement and momentum are halved, giving
                // resistance past the ends.
                if (currentPosition < 1f || currentPosition > cards.Count)
                {
                    MoveAbsolute(offset*0.5f);
                    mMomentum *= 0.5f;
                }
                else
                {
                    MoveAbsolute(offset);
                }
            }
        }
    }

    /// <summary>
    /// Получить по текущему положению текущую карту.
    /// </summary>
    public CardData GetCurrentCard()
    {
        // The index comes from rounding currentPosition; returns null when that entry has no
        // CardContainer.
        int index = GetCurrentIndex();

        var cardComponent = cards[index].GetComponent<CardContainer>();

        CardData cardData = null;

        if (cardComponent != null) cardData = cardComponent.GetCard();

        return cardData;

    }

    public int GetCurrentIndex()
    {
        // Math.Round rounds halves to even: 2.4 gives index 1, 2.5 gives index 1, 3.5 gives index
        // 3.
        int index = (int)Math.Round(currentPosition) - 1;
        return index;
    }


    private void LateUpdate()
    {
        if (!Application.isPlaying) return;

        float delta = RealTime.deltaTime;

        // Wrap the position within bounds, and stop the scroll view if it happens
        if (!mPressed)
        {
            mMomentum -= mTrans.TransformDirection(new Vector3(0f, 0f, 0f));

            // While momentum is above the threshold it is dampened, applied and the target
            // re-aimed each frame; below it, the spring settles on the target.
            if (mMomentum.magnitude > momentumThreshold)
            {
                Vector3 amount = NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
                MoveAbsolute(amount);
                RestrictWithinBounds();
            }
            else
            {
                mMomentum = Vector3.zero;
                AdvanceTowardsPosition();
            }
        }
        else
            NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
    }

    /// <summary>
    /// Обработчик клика по карточке.
    /// Делаем обработку клика, если карта не перемещается.
    /// </summary>
    public void CardUnPress(CardContainer cardContainer)
    {
        // Press(true) resets mDragStarted, so a click counts only when no drag began during the
        // current press.
        if (ClickCard == null || mDragStarted) return;
                
        mPressed = false;
        ignorePress = true;
        ClickCard( cardContainer );

    }

    /// <summary>
    /// Rebuilds the list from active children that have a CardContainer and registers the click
    /// handler on each.
    /// </summary>
    public void ReInit()
    {
        cards = new List<CardContainer>();

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);

            if (NGUITools.GetActive(t.gameObject) == false) continue;

            var cardContainer = t.gameObject.GetComponent<CardContainer>();

            if (cardContainer != null)
            {
                cards.Add(cardContainer);
                cardContainer.SeUnPressListener(CardUnPress);
            }

        }

        if (cards.Count == 0) return;
        
        target = cards.Count;

        // The start target is the last card with a positive cardsNum, e.g. counts 2,0,1,0 give 3;
        // with none positive it stays the last card.
        for (var i = cards.Count - 1; i >= 0; i--)
        {
            if (cards[i].cardsNum <= 0) continue;
            
            target = i + 1;
            break;
        }

        mBounds = new Vector2(1, cards.Count);

        var tframe = transform;
        
        // Sizes come from the first child's collider, whether that child is active or not.
        var box = tframe.GetChild(0).gameObject.GetComponentInChildren(typeof (BoxCollider)) as BoxCollider;

        minScale = 1;
        maxScale = 2;

        if (box != null)
        {
            // E.g. heights 200 and 400 with a 200-high collider give scales 1 and 2.
            minScale = hightMinMax.x/box.size.y;
            maxScale = hightMinMax.y/box.size.y;
            currentWidth = (int) box.size.x;
        }
        else currentWidth = 280; 
        
        if (mPanel != null) mPanel.ConstrainTargetToBounds(tframe, true);

        d = 1f/((minScale + maxScale)*currentWidth/2 + distance);

        ReScale();

        currentCardContainer = null;
    }

    private void ReScale()
    {
        if (cards.Count < 1) return;

        int index = 0;
        int currentOffet = 0;

        foreach (var card in cards)
        {
            index++;

            // A card's scale rises from min to max as the position comes within one unit of it: at
            // 2.25 with scales 1 and 2, card 2 gets 1.75 and card 3 gets 1.25.
            float mScale = Mathf.Lerp(minScale, maxScale, Math.Max(1f - Math.Abs(currentPosition - index), 0f));

            card.transform.localScale = new Vector3(mScale, mScale, mScale);

            // Cards are laid left to right, each centred half its scaled width past the running
            // offset, which is truncated to whole units.
            card.transform.localPosition = new Vector3(currentOffet + mScale*currentWidth/2, 0, 0);

            currentOffet += (int) (mScale*currentWidth + ((index != cards.Count) ? distance : 0));

            // Lerp clamps its factor, so alpha is 1 within one unit of the position, 0.5 at 1.5
            // and 0 at 2 or more.
            float value = Mathf.Lerp(0f, 1f, Math.Max(2f - Math.Abs(index - currentPosition), 0f));

            SetAlpha(card.gameObject, value);
        }

        Reposition();
    }

    private void SetAlpha(GameObject gameObject, float alpha)
    {
        var uiWidget = gameObject.GetComponent<UIWidget>();

        if (uiWidget != null) uiWidget.alpha = alpha;
    }

    private void Reposition()
    {
        float sumValue = 0f;
        float xLV = 0;
        float xRV = 0;
        var frac = currentPosition % 1;

        try
        {
            // At 2.25 the pair is list entries 1 and 2, blended at 0.25. Outside the card pairs,
            // including exactly the last card, the list indexer throws and the catch handles it.
            int leftV = (int)(currentPosition - 1.0f - frac);
            int rightV = (int)(currentPosition - frac);

            xLV = cards[leftV].transform.localPosition.x;
            xRV = cards[rightV].transform.localPosition.x;

            sumValue = Mathf.Lerp(xLV, xRV, frac);

        }
        catch (ArgumentOutOfRangeException)
        {
            // Out-of-range positions are clamped to 0..cards.Count+1 and the panel is not moved
            // that frame.
            if (currentPosition < 0)
            {
                currentPosition = 0;
                return;
            }
            if (currentPosition > cards.Count+1)
            {
                currentPosition = cards.Count+1;
                return;
            }
            // Below 1 the position is extrapolated from the first card, otherwise from the last,
            // one scaled card width per unit; exactly on the last card this gives that card's own
            // x.
            bool next = currentPosition < 1;

            var index = next ? 0 : cards.Count - 1;
            
            float mScale = cards[index].transform.localScale.x;

            var sumIndV = next ? (int)(currentPosition - frac) : (int)(currentPosition - frac - cards.Count - frac);

            xLV = cards[index].transform.localPosition.x + (currentWidth * mScale * sumIndV);

            xRV = cards[index].transform.localPosition.x + (currentWidth * mScale * sumIndV + currentWidth * mScale * (sumIndV + (next ? (-1) : (+1))));

            sumValue = next ? Mathf.Lerp(xRV, xLV, frac) : Mathf.Lerp(xLV, xRV, frac);
            
        }

        // Moving the panel and its clip offset by opposite amounts scrolls the content while the
        // clipped area stays put on screen.
        mTrans.localPosition = new Vector3(-sumValue, 0, 0);
        var coff = mPanel.clipOffset;
        coff.x = sumValue;
        mPanel.clipOffset = coff;
    }

    public int GetIndexCardContainer(CardContainer cardContainer)
    {
        // Linear search; returns -1 when the container is not in the list.
        int index = -1;
        int i = 0;

        foreach (var card in cards)
        {
            var cardCont = cards[i].GetComponent<CardContainer>();

            if (cardCont == cardContainer)
            {
                index = i;
                break;
            }
            i++;
        }

        return index;
    }

}
