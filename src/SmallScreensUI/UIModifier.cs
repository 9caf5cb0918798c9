/*
 * Adjusts its GameObject once in Awake for small and narrow screens. Each Modify or Disable flag
 * set in the inspector applies its paired value to this transform or to a sibling component:
 * tweens, sprite, camera, panel, card grid or anchor. Flags are checked independently in a fixed
 * order, so several can apply, and a later one overwrites an earlier one on the same property.
 * Missing components are skipped, and nothing is reapplied after Awake.
 */
using UnityEngine;

namespace SmallScreensUI
{
    public class UIModifier : MonoBehaviour
    {
        public bool ModifyScale;
        public bool ModifyBoxCollider;
        public bool ModifyPosition;
        public Vector3 Position;
        public bool ModifyTweenPosition;
        public Vector3 TweenPositionFrom;
        public Vector3 TweenPositionTo;
        public bool ModifyTweenScale;
        public Vector3 TweenScaleFrom;
        public Vector3 TweenScaleTo;
        public bool ModifyUISpriteDimensions;
        public Vector2 UISpriteDimensions;
        public bool ModifyFieldOfView;
        public float FieldOfView;
        public bool ModifyUIPanelSize;
        public Vector2 UIPanelSize;
        public bool ModifyCardsCollectionUI;
        public Vector2 CardsCollectionDim;
        public bool ModifyCellScale;
        public bool DisableUIAnchor;
        public bool DisableOnSmallScreen;
        public bool DisableOnBigScreen;

        /// <summary>
        /// Taken from ApplicationWrapper.SmallScreenScale when the component is created, unless the
        /// inspector overrides it.
        /// </summary>
        public Vector3 Scale = ApplicationWrapper.SmallScreenScale;
        /// <summary>
        /// Factors applied to grid cell sizes; the default of one leaves them unchanged.
        /// </summary>
        public Vector2 GridCellScale = Vector2.one;

        public bool NarrowModifyCardsCollectionUI;
        public Vector2 NarrowCardsCollectionDim;

        public bool NarrowModifyScale;
        public Vector3 NarrowScale;
        public void Awake()
        {
            // On a big screen the object is disabled and nothing else runs; on a small screen
            // DisableOnSmallScreen deactivates the object but the remaining changes are still
            // applied.
            if (!ApplicationWrapper.IsSmallScreen && DisableOnBigScreen)
            {
                gameObject.SetActive(false);
                return;
            }
            if (ApplicationWrapper.IsSmallScreen && DisableOnSmallScreen)
            {
                gameObject.SetActive(false);
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyScale)
            {
                transform.localScale = Scale;
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyPosition)
            {
                transform.localPosition = Position;
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyTweenPosition)
            {
                TweenPosition t = GetComponent<TweenPosition>();
                if (t != null)
                {
                    t.from = TweenPositionFrom;
                    t.to = TweenPositionTo;
                }
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyTweenScale)
            {
                TweenScale t = GetComponent<TweenScale>();
                if (t != null)
                {
                    t.from = TweenScaleFrom;
                    t.to = TweenScaleTo;
                }
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyUISpriteDimensions)
            {
                UISprite sprite = GetComponent<UISprite>();
                if (sprite != null)
                {
                    // Dimensions are truncated to int, e.g. 120.7 becomes 120.
                    sprite.width = (int)UISpriteDimensions.x;
                    sprite.height = (int)UISpriteDimensions.y;
                }
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyFieldOfView)
            {
                Camera c = GetComponent<Camera>();
                if (c != null)
                {
                    c.fieldOfView = FieldOfView;
                }
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyUIPanelSize)
            {
                UIPanel panel = GetComponent<UIPanel>();
                if (panel != null)
                {
                    // Keeps the clip region's center and replaces only its width and height.
                    panel.baseClipRegion = new Vector4(panel.baseClipRegion.x, panel.baseClipRegion.y, UIPanelSize.x, UIPanelSize.y);
                }
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyCardsCollectionUI)
            {
                CardsCollection2UI cardsCollection = GetComponent<CardsCollection2UI>();
                if (cardsCollection != null)
                {
                    // Columns come from x and rows from y; Reposition then lays the grid out again
                    // with the new counts.
                    cardsCollection.numCol = (int)CardsCollectionDim.x;
                    cardsCollection.numRow = (int)CardsCollectionDim.y;
                    cardsCollection.Reposition();
                }
                CardsCollection2UI cardsCollection2 = GetComponent<CardsCollection2UI>();
                if (cardsCollection2 != null)
                {
                    cardsCollection2.numCol = (int)CardsCollectionDim.x;
                    cardsCollection2.numRow = (int)CardsCollectionDim.y;
                    cardsCollection2.Reposition();
                }
            }

            // On a screen that is both small and narrow, these dimensions replace the small-screen
            // ones set above.
            if (ApplicationWrapper.IsNarrowScreen && NarrowModifyCardsCollectionUI)
            {
                CardsCollection2UI cardsCollection2 = GetComponent<CardsCollection2UI>();
                if (cardsCollection2 != null)
                {
                    cardsCollection2.numCol = (int)NarrowCardsCollectionDim.x;
                    cardsCollection2.numRow = (int)NarrowCardsCollectionDim.y;
                    cardsCollection2.Reposition();
                }
            }

            if (ApplicationWrapper.IsSmallScreen && DisableUIAnchor)
            {
                UIAnchor uiAnchor = GetComponent<UIAnchor>();
                if (uiAnchor != null)
                {
                    uiAnchor.enabled = false;    
                }
            }
            if (ApplicationWrapper.IsSmallScreen && ModifyCellScale)
            {
                CardsCollection2UI cardsCollection2 = GetComponent<CardsCollection2UI>();
                if (cardsCollection2 != null)
                {
                    // Cell sizes are multiplied rather than set, and the level container scale
                    // takes the smaller factor, e.g. (0.8, 0.9) gives 0.8.
                    cardsCollection2.cellWidth *= GridCellScale.x;
                    cardsCollection2.cellHeight *= GridCellScale.y;
                    cardsCollection2.cardLevelContainerScale = System.Math.Min(GridCellScale.x, GridCellScale.y);
                    cardsCollection2.Reposition();
                }
            }

            // Checked last, so NarrowScale overrides Scale when both apply.
            if (ApplicationWrapper.IsNarrowScreen && NarrowModifyScale)
            {
                transform.localScale = NarrowScale;
            }
        }
    }
}
