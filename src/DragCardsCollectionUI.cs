/*
 * Forwards NGUI press and drag events from this object to up to two CardsCollection2UI components.
 * References left unset are filled from the nearest CardsCollection2UI parent on enable and start,
 * and _autoFind records that they track the hierarchy. When both fields point to the same
 * collection, only cardsCollection2 receives events, so it is not driven twice. After a release
 * with _autoFind still set, both references are looked up again from the parents.
 */
using UnityEngine;

public class DragCardsCollectionUI : MonoBehaviour
{
	public CardsCollection2UI cardsCollection;
	public CardsCollection2UI cardsCollection2;

	private UnityEngine.Transform _trans;
	
	private CardsCollection2UI _collection;
	private CardsCollection2UI _collection2;
	private bool _autoFind;

	private void OnEnable()
	{
		this._trans = this.transform;
		// Searches again when the references were found automatically earlier or were never
		// resolved.
		if (this._autoFind || (this._collection == null))
		{
			this.FindScrollView();
		}
	}

	private void FindScrollView()
	{
		CardsCollection2UI inTransform = NGUITools.FindInParents<CardsCollection2UI>(_trans);
		// An empty field takes the found parent. An assigned field that equals the found parent
		// also counts as auto-found.
		if (this.cardsCollection == null)
		{
			this.cardsCollection = inTransform;
			this._autoFind = true;
		}
		else if (this.cardsCollection == inTransform)
		{
			this._autoFind = true;
		}
		this._collection = this.cardsCollection;

		var inTransform2 = NGUITools.FindInParents<CardsCollection2UI>(this._trans);
		if (this.cardsCollection2 == null)
		{
			this.cardsCollection2 = inTransform2;
			this._autoFind = true;
		}
		else if (this.cardsCollection2 == inTransform2)
		{
			this._autoFind = true;
		}
		this._collection2 = this.cardsCollection2;
	}

	private void Start()
	{
		this.FindScrollView();
	}

	private void OnPress(bool pressed)
	{
		// A field changed from outside no longer matches its cached copy, so the new value is
		// adopted and auto-find is switched off. With auto-find off, the second check is skipped
		// and later releases keep both fields.
		if (this._autoFind && (this._collection != this.cardsCollection))
		{
			this._collection = this.cardsCollection;
			this._autoFind = false;
		}
		if (this._autoFind && (this._collection2 != this.cardsCollection2))
		{
			this._collection2 = this.cardsCollection2;
			this._autoFind = false;
		}
		// Skipped when both fields share one collection, and also when this component is disabled
		// or its object inactive.
		if (this.cardsCollection && this.cardsCollection != this.cardsCollection2 && base.enabled && NGUITools.GetActive(base.gameObject))
		{
			this.cardsCollection.OnPress(pressed);
			if (!pressed && this._autoFind)
			{
				this.cardsCollection = NGUITools.FindInParents<CardsCollection2UI>(this._trans);
				this._collection = this.cardsCollection;
			}
        }
        if (this.cardsCollection2 && base.enabled && NGUITools.GetActive(base.gameObject))
		{
			this.cardsCollection2.OnPress(pressed);
			if (!pressed && this._autoFind)
			{
				this.cardsCollection2 = NGUITools.FindInParents<CardsCollection2UI>(this._trans);
				this._collection2 = this.cardsCollection2;
			}
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (this.cardsCollection && this.cardsCollection != this.cardsCollection2 && NGUITools.GetActive(this))
		{
			this.cardsCollection.OnDrag(delta);
		}
		if (this.cardsCollection2 && NGUITools.GetActive(this))
		{
			this.cardsCollection2.OnDrag(delta);
		}
	}
}
