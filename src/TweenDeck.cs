/*
 * Runs a two-stage slide between a decks grid and a cards grid using two TweenPosition components.
 * Going forward, the decks tween plays first and its finish callback starts the cards tween. Going
 * back, the cards tween plays first and its finish callback starts the reverse decks tween.
 * isActive is set when a transition starts and cleared when its last stage finishes, and three of
 * the four callbacks return early while it is false.
 */
using UnityEngine;

public class TweenDeck : MonoBehaviour 
{
	public GameObject decksGrid = null;
	public GameObject cardsGrid = null;
	public DeckCardsEditor2UI cardsEditor = null;
	public GameObject decksHint = null;
	public GameObject cardsHint = null;
	
	private System.Action _onCardsHideAction = null;
	
	public float maxCardsDropTime = 0.5f;
	public float dropTimePerCard = 0.05f;
		
	private TweenPosition tweenPosition = null;
	private TweenPosition tweenRight = null;
	private bool isActive = false;
	
	private void Awake()
	{
		// tweenPosition moves the cards grid and tweenRight moves the decks grid, so both objects
		// must carry a TweenPosition before any Play call.
		tweenPosition = cardsGrid.GetComponent<TweenPosition>();
		tweenRight = decksGrid.GetComponent<TweenPosition>();
		
		UIUtils.SetActive( decksHint, true, false );
		UIUtils.SetActive( cardsHint, false, false );        
	}
	
	public bool IsBusy()
	{
		return isActive;
	}
	
	public void PlayForward( int count )
	{
		isActive = true;
		
		// The start offset grows by 135 per card, e.g. 4 cards start at 1040. The duration is 0.05
		// per card capped at 0.5 with the defaults: 4 cards take 0.2, 20 cards take 0.5.
		tweenPosition.from = new Vector3( 0f, 135 * count + 500 );
        tweenPosition.duration = Mathf.Min( maxCardsDropTime, dropTimePerCard * count );
        
		// Clear inside the setters drops callbacks left by the previous run, so each stage fires
		// exactly one handler.
		SetForwardDelegates();
		// Only the decks stage starts here; finishedDecksForward starts the cards stage.
		UIUtils.PlayTweener( tweenRight, true, false );
		
		UIUtils.SetActive( decksHint, false, false );
		UIUtils.SetActive( cardsHint, true, false );   
	}
	
	public void PlayReverse( int count, System.Action onCardsHideAction = null )
	{
		// Kept until finishedCardsReverse runs after the cards have slid out; null means no
		// callback.
		_onCardsHideAction = onCardsHideAction;
		
	    isActive = true;
	    
        cardsEditor.ResetCardsScroll();
        
		tweenPosition.from = new Vector3( 0f, 135 * count + 500 );
        tweenPosition.duration = Mathf.Min( maxCardsDropTime, dropTimePerCard * count );
        
		SetReverseDelegates();		
		UIUtils.PlayTweener( tweenPosition, false, false );
		
		UIUtils.SetActive( decksHint, true, false );
		UIUtils.SetActive( cardsHint, false, false );
	}
	
	#region Delegates	
	public void finishedDecksForward()
	{
        if ( !isActive ) return;
        
		// Second forward stage; its finish calls finishedCardsForward, which ends the transition.
		UIUtils.PlayTweener( tweenPosition, true, false );
		UIUtils.SetActive( cardsGrid, true, true );
		UIUtils.SetActive( decksGrid, false, true );		
	}
	
	public void finishedDecksReverse()
	{ 
        if ( !isActive ) return;
        
		// End of the reverse chain; the cards grid is hidden before the editor refreshes its
		// cards.
		isActive = false;
		UIUtils.SetActive( cardsGrid, false, true );
        cardsEditor.UpdateCards();
	}
	
	public void finishedCardsForward()
	{		        
		// Unlike the other callbacks, this one clears the flag without checking it.
		isActive = false;
	}
	
	public void finishedCardsReverse()
	{
        if ( !isActive ) return;
        
		UIUtils.SetActive( cardsGrid, false, true );
		UIUtils.SetActive( decksGrid, true, true );
        
		// Second reverse stage; finishedDecksReverse ends the transition when it completes.
		UIUtils.PlayTweener( tweenRight, false, false );
		
		if ( _onCardsHideAction != null ) _onCardsHideAction();
	}
	#endregion
	
	private void SetForwardDelegates()
	{
		tweenPosition.onFinishedForward.Clear();
		tweenPosition.onFinishedForward.Add(new EventDelegate( finishedCardsForward ) ); 
	
		tweenRight.onFinishedForward.Clear();
		tweenRight.onFinishedForward.Add(new EventDelegate( finishedDecksForward ) );				
	}	
	
	private void SetReverseDelegates()
	{
		tweenPosition.onFinishedReverse.Clear();
		tweenPosition.onFinishedReverse.Add(new EventDelegate( finishedCardsReverse ) );
		
		tweenRight.onFinishedReverse.Clear();
		tweenRight.onFinishedReverse.Add(new EventDelegate( finishedDecksReverse ) );
	}
}
