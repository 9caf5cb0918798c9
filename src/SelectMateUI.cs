/*
 * Drives a horizontally scrolling, wrap-around picker of squad mates, where button 0 means no mate
 * and button i stands for mate i - 1. Prepare fills the buttons from account data and wires the
 * drag callbacks. Update then re-centres the carousel while a drag runs, and DragFinished turns
 * the centred button into a selection. SetSelectedMate is the one place that swaps highlight, 3D
 * model, rest cooldown, armor lock and light, and it notifies whichever screen listener is set.
 * SetForsedMate can pin the picker to a single preset unit or hide it, and while pinned
 * SetMateSelectable does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelroVan.GameData;

public class SelectMateUI : MonoBehaviour
{
	[Serializable]
	public class ValuesPair
	{
		public UnitsTypes.DataType key;
		public string name;
		public UIAtlas atlasRef;
		public string iconName;
	}

	/// <summary>
	/// Left at the default 0, which means no mate is forced; MATE_FORBIDDEN hides the picker
	/// entirely.
	/// </summary>
	public static int NO_FORCED_MATE;
	public static int MATE_FORBIDDEN = -1;

	public ButtonReference[] matesButtons;
	public SelectMateUI.ValuesPair[] matesTextures;

	public UIGrid buttonsTable;
	public Transform fakeObjectsContainer;
	public UIScrollView scrollView;

	public CooldownUI cooldownUI;

	public GameObject unlockContainer;
	public ObjectReference[] armorLocks;

	public GameObject modelInterface;

	public GameObject[] scrollHints;

	public GameObject characterCamera;

	public Light modelLight;
	public Color normalLightColor;
	public Color tiredLightColor;
	public Color lockedLightColor;

	public GameMessageUI gameMessagePrefab;
	
	private int[] matesDataIds;
	/// <summary>
	/// Index into matesButtons, not a mate index: -1 is nothing selected, 0 is the no-mate button,
	/// and k &gt;= 1 is mate k - 1.
	/// </summary>
	private int _currentMateIndex = -1;
	private GameObject _forcedMateModel;
	private int _forcedMate;
	private MissionConfigScreenUI _listener;
	private SquadUpgradeScreenUI _listener2;
	private int _slotIndex;
	private bool _isUpdatingDrag;
	/// <summary>
	/// Sibling index, among buttonsTable's children, of the button that should sit at the carousel
	/// centre.
	/// </summary>
	private int _centeredMateIndex;

	/// <summary>
	/// Routes selection to a squad upgrade screen instead, with the mission listener cleared so
	/// only this one is notified.
	/// </summary>
	public void Prepare2( SquadUpgradeScreenUI listener, int slotIndex )
	{
		_listener2 = listener;
		_listener = null;
		Prepare( _listener, slotIndex );
	}

	public void Prepare( MissionConfigScreenUI listener, int slotIndex )
	{
		_listener = listener;
		_slotIndex = slotIndex;

		// Data ids are cached per mate; button i reads entry i - 1, so matesButtons may hold at
		// most MATES_COUNT + 1 buttons.
		matesDataIds = new int[AccountData.MATES_COUNT];
		for ( int i = 0; i < matesDataIds.Length; i++ )
		{
			matesDataIds[i] = ServerRequest.account.GetPlayerUnitDataId( AccountData.PlayerUnits.MATE_1 + i );
		}

		for ( int i = 0; i < matesButtons.Length; i++ )
		{
			SelectMatePortraitUI portraitUI = matesButtons[i].instance.GetComponent<SelectMatePortraitUI>();

			// Button 0 is the no-mate choice, so it gets no level, portrait, icon or armor lock.
			if ( i == 0 )
			{
				UIUtils.SetActive( portraitUI.levelPanel, false );
				portraitUI.SetNoPortrait( true );
				continue;
			}

			portraitUI.portrait.mainTexture = GetPortrait( matesDataIds[i - 1] );
            UIUtils.SetActive( portraitUI.icon.gameObject, true );
            portraitUI.icon.atlas = this.GetAtlasRef( this.matesDataIds[i - 1] );
            portraitUI.icon.spriteName = this.GetIconName( this.matesDataIds[i - 1] );

			// A mate without a lock entry skips armor setup; CurrentArmorUnlocked is passed as the
			// callback that clears the lock display.
			if ( armorLocks[i - 1] == null )
			{
				continue;
			}

			var mateIndex = ( AccountData.Mate ) (i - 1);

			armorLocks[i - 1].instance.GetComponent<ArmorLockUI>().Setup(
				AccountData.GetMateArmorType( mateIndex ),
				mateIndex,
				CurrentArmorUnlocked
			);
		}

		RefreshLevels();

		scrollView.CheckInited();
		// The flag makes Update re-centre the carousel every frame until a drag finish callback
		// clears it.
		scrollView.onDragStarted = delegate {
			_isUpdatingDrag = true;
		};
		// Finish callbacks come from each UICenterOnChild when any exist, otherwise from the
		// scroll view itself.
		List<UICenterOnChild> draggable = Utils.GetComponentsInChildren<UICenterOnChild>( scrollView.transform );
		if ( draggable.Count > 0 ) {
			foreach ( var child in draggable ) {
				child.onFinished = DragFinished;
			}
		} else {
			scrollView.onScrollFinished = DragFinished;
		}
	}

	public void SetNeedShowRestTimer( bool needShow )
	{
		cooldownUI.SetNeedShowRestTimer( needShow );
	}

	private void DragFinished() {
		_isUpdatingDrag = false;
		Transform centerObject = UIUtils.GetScrollViewCenterObject( scrollView, buttonsTable.transform );
		// A centre object that is not one of the buttons gives index -1, which SelectMate treats
		// as clearing the selection.
		var buttonIndex = Array.IndexOf( matesButtons,centerObject.GetComponent<ButtonReference>() );
		SelectMate( buttonIndex );
	}

	public void Update()
	{
		cooldownUI.UpdateTime( false );
		if ( _isUpdatingDrag ) {
			var cellCount = buttonsTable.transform.childCount;
			var step = buttonsTable.cellWidth;
			float clipOffsetX = scrollView.panel.clipOffset.x;
			// Nothing changes until the view has moved at least one cell width either way.
			if ( clipOffsetX < step && clipOffsetX > -step ) {
				return;
			}

			// Each full cell width scrolled moves the centre index one button, wrapping modulo the
			// cell count; with step 200 and offset 450 the index rises by two and 50 remains.
			for ( ; clipOffsetX > step; clipOffsetX -= step ) {
				_centeredMateIndex++;
				if ( _centeredMateIndex == cellCount ) {
					_centeredMateIndex = 0;
				}
			}

			for ( ; clipOffsetX < - step; clipOffsetX += step ) {
				_centeredMateIndex--;
				if ( _centeredMateIndex < 0 ) {
					_centeredMateIndex+= cellCount;
				}
			} 

			// Only the remainder below one cell is scrolled back. RepositionButtons then lays the
			// cells out again around the new centre, so the list appears endless.
			scrollView.MoveRelative( new Vector3( -clipOffsetX, 0.0f ) );
			RepositionButtons( false );
		}
	}

	public void RefreshLevels()
	{
		if ( ServerRequest.account == null || ServerRequest.account.matesData == null )
		{
			return;
		}

		AccountData.MateConfig[] mates = ServerRequest.account.matesData;
		int count = mates.Length;

		// Starts at 1 because the no-mate button has no level; buttons past the end of matesData
		// are left unchanged.
		for ( int i = 1; i < matesButtons.Length; i++ )
		{
			SelectMatePortraitUI portraitUI = matesButtons[i].instance.GetComponent<SelectMatePortraitUI>();
			int mateIndex = i - 1;
			if ( mateIndex >= count )
			{
				continue;
			}

			LocalizationUtils.LocalizeLabelText( portraitUI.levelLabel, mates[mateIndex].level );
		}
	}

	/// <summary>
	/// Only valid when a real mate is selected (_currentMateIndex &gt;= 1), since it reads the data
	/// id and level of mate _currentMateIndex - 1.
	/// </summary>
	private GameObject GetCurrentModel()
	{
		return SingletonOneScene<CharactersModelsManager>.Instance().GetModel( matesDataIds[_currentMateIndex - 1], characterCamera.layer, ServerRequest.account.matesData[_currentMateIndex - 1].level );
	}

	private void RepositionButtons( bool toCurrentSelection ) {
		var cellCount = buttonsTable.transform.childCount;
		var step = buttonsTable.cellWidth;

		// Disabled buttons are reparented away from buttonsTable, so the centre is the selected
		// button's position among the enabled ones only.
		if ( toCurrentSelection ) {
			_centeredMateIndex = 0;
			foreach ( Transform child in buttonsTable.transform ) {
				if ( child ==  matesButtons[_currentMateIndex].transform ) {
					break;
				}
				_centeredMateIndex++;
			}
		}
		// Reached when the selected button is not a child of the table, as after it was disabled;
		// the layout is then left as is.
		if ( _centeredMateIndex >= cellCount ) {
			return;
		}
		// Child (centred - half + i) mod count goes to slot i at x = step * (i - half); with 5
		// cells and centred 0, children 3,4,0,1,2 land at -2,-1,0,1,2 steps.
		int centerIndex = cellCount / 2; 
		for ( int i = 0; i < cellCount; i++ ) {
			var child = buttonsTable.transform.GetChild( ( _centeredMateIndex - centerIndex + i + cellCount ) % cellCount );
			var position = child.localPosition;
			position.x = step * ( i - centerIndex ); 
			
			child.localPosition = position;
		}
		Utils.ScrollToChild( scrollView, buttonsTable.transform.GetChild( _centeredMateIndex ) );
	}

	public void SelectMate( int mateIndex )
	{
		if ( _currentMateIndex == mateIndex ) {
			return;
		}
		SetSelectedMate( mateIndex );
		
		// A negative index clears the selection without scrolling.
		if ( _currentMateIndex < 0 ) {
			return;
		}
		Utils.ScrollToChild( scrollView, matesButtons[_currentMateIndex].transform );
		RepositionButtons( true );
	}

	private void SetSelectedMate( int mateIndex )
	{
		if ( mateIndex == _currentMateIndex )
		{
			return;
		}
		
		// The previous button loses its highlight, and its model is hidden when it was a real
		// mate.
		if ( _currentMateIndex != -1 )
		{
			matesButtons[_currentMateIndex].instance.SetHighlight( false );
			if ( _currentMateIndex > 0 )
			{
				UIUtils.SetActive( GetCurrentModel(), false );
			}
		}

		_currentMateIndex = mateIndex;
		cooldownUI.SetIsUpdating( false );

		if ( _currentMateIndex != -1 )
		{
			matesButtons[_currentMateIndex].instance.SetHighlight( true );
			if ( _currentMateIndex > 0 )
			{
				GameObject model = GetCurrentModel();
				UIUtils.SetActive( model, true );
				// The cooldown counts down to when the mate is rested; UpdateTime(true) below
				// refreshes it right away.
				long timeWhenIsRested = ServerRequest.account.matesData[_currentMateIndex - 1].timeWhenRested;
				cooldownUI.SetTimeWhenIsOver( timeWhenIsRested );
			}
		}

		UIUtils.SetActive( modelInterface, _currentMateIndex > 0 ); 
		cooldownUI.UpdateTime( true );

		// A mate counts as locked when its lock object exists and is active.
		bool isLocked = _currentMateIndex > 0 && armorLocks[_currentMateIndex - 1] != null && armorLocks[_currentMateIndex - 1].instance.activeSelf;

		for ( int i = 0; i < armorLocks.Length; i++ )
		{
			if ( armorLocks[i] == null )
			{
				continue;
			}
			// Only the lock of the selected mate stays visible; choosing the no-mate button hides
			// every lock.
			UIUtils.SetActive( armorLocks[i].gameObject, i == _currentMateIndex - 1 );
		}

		UIUtils.SetActive( unlockContainer, isLocked );

		// The light is only switched to the locked colour here; CurrentArmorUnlocked tweens it
		// back to normal.
		if ( isLocked )
		{
			modelLight.color = lockedLightColor;
		}

		if ( _listener != null )
		{
			_listener.MateSelected( _slotIndex, _currentMateIndex );
		}
		if ( _listener2 != null )
		{
			_listener2.SetCurrentModelVisible(false);
			// The model is hidden, rebuilt for the new mate and shown again; button 0 passes the
			// mate value -1.
			_listener2.Setup( (AccountData.Mate)(_currentMateIndex - 1) );
			_listener2.SetCurrentModelVisible(true);
		}
	}

	/// <summary>
	/// Needs a TweenColor on the light and plays it from the light's current colour to the target.
	/// </summary>
	private void AnimateColor( Light light, Color targetColor )
	{
		TweenColor tween = light.GetComponent<TweenColor>();
		tween.from = light.color;
		tween.to = targetColor;
		UIUtils.PlayTweens( light.gameObject, true, true, false );
	}

	/// <summary>
	/// Reads the selected mate's level and rest time to price an instant rest, then asks for
	/// confirmation.
	/// </summary>
	public void OnFinishClick()
	{
		int mateLevel = ServerRequest.account.matesData[_currentMateIndex - 1].level;
		int[] price = OperationsCalculator.GetInstantRestPrice( mateLevel, ServerRequest.account.matesData[_currentMateIndex - 1].timeWhenRested );
		string priceLabel = Utils.CashToString( price );
		string text = LocalizationUtils.LocalizeText( "dialog_text_finish_mate_rest", priceLabel );
		// On confirm the cash check runs first, and OnFinishConfirmed is called only through it.
		MessageBox.ShowMessage( false, text, null, null, priceLabel, delegate()
		{
			CreditsUtil.CheckEnoughCash( price, delegate { OnFinishConfirmed( price ); } );
		}, "button_cancel", null );
	}

	private void OnFinishConfirmed( int[] price )
	{
		ServerRequest.FinishMateRest( (AccountData.PlayerUnits)_currentMateIndex, price );
		MessageBox.HideMessage();
		// The local cooldown is zeroed at once rather than waiting for the server's reply.
		cooldownUI.SetTimeWhenIsOver( 0L );
		SingletonCrossScene<AnalyticsHelper>.Instance().OnPurchaseInstantMateRest( (AccountData.PlayerUnits)_currentMateIndex, price );
	}

	public void OnUnlockClick()
	{
		AccountData.ArmorType armor = AccountData.GetMateArmorType( (AccountData.PlayerUnits)_currentMateIndex );
		// When the unlock dialog cannot be opened, the mate shop screen is opened instead.
		bool opened = UnlockArmorUtil.Open( null, armor, armorLocks[_currentMateIndex - 1].instance );
		if ( !opened )
		{
			SingletonOneScene<LobbyUI>.Instance().OnMateShopScreenClick();
		}
	}

	private void CurrentArmorUnlocked()
	{
		UIUtils.SetActive( unlockContainer, false );
		AnimateColor( modelLight, normalLightColor );
	}

	public void SetMateSelectable( int mateIndex, bool isSelectable )
	{
		// While any forced value is set, including MATE_FORBIDDEN, the set of available buttons
		// stays fixed.
		if ( _forcedMate != NO_FORCED_MATE )
		{
			return;
		}

		SetMateButtonEnabled( mateIndex, isSelectable );

				
		// Re-centres on the selection, because enabling or disabling a button changes the table's
		// children.
		if ( _currentMateIndex != -1 ) {
			Utils.ScrollToChild( scrollView, matesButtons[_currentMateIndex].transform );
			RepositionButtons( true );
		}
	}

	private void SetMateButtonEnabled( int mateIndex, bool isEnabled )
	{
		// Enabled buttons live under buttonsTable and are laid out and counted by the carousel;
		// disabled ones are moved under this object and deactivated.
		Transform parent = isEnabled ? buttonsTable.transform : transform;

		if ( matesButtons[mateIndex].transform.parent == parent )
		{
			return;
		}

		matesButtons[mateIndex].transform.parent = parent;
		UIUtils.SetActive( matesButtons[mateIndex].gameObject, isEnabled );
	}

	public void SetVisible( bool isVisible )
	{
		UIUtils.SetActive( gameObject, isVisible );
		UIUtils.SetActive( characterCamera, isVisible );
		UIUtils.SetActive( _forcedMateModel, isVisible );
		// Index 0 and -1 have no mate model to toggle.
		if ( _currentMateIndex < 1 )
		{
			return;
		}
		UIUtils.SetActive( GetCurrentModel(), isVisible );
	}

	public void SetForsedMate( int forcedMateId )
	{
		// Stored before the forbidden check, so even a hidden picker blocks SetMateSelectable.
		_forcedMate = forcedMateId;

		if ( forcedMateId == MATE_FORBIDDEN ) {
			SetVisible(false);
			return;
		}

		// The previous forced model is hidden before SetVisible(true), so it is not shown again.
		if ( _forcedMateModel != null )
		{
			UIUtils.SetActive( _forcedMateModel, false );
			_forcedMateModel = null;
		}
		SetVisible(true);
		

		SelectMatePortraitUI noMate = matesButtons[0].instance.GetComponent<SelectMatePortraitUI>();
		noMate.SetNoPortrait(true);

		// No forced unit: all buttons and scroll hints come back, and the method returns before
		// any forced model is loaded.
		if ( forcedMateId == NO_FORCED_MATE ) {
			foreach ( GameObject obj in scrollHints ) {
				UIUtils.SetActive( obj, true );
			}
			scrollView.enabled = true;
			for ( int i = 0; i < matesButtons.Length; i++ ) {
				SetMateButtonEnabled( i, true );
			}
			if ( _currentMateIndex != -1 ) {
				RepositionButtons( true );
			}
			return;
		} else {
			// A forced unit locks the picker on button 0 with scrolling off and every other button
			// removed.
			scrollView.enabled = false;

			foreach ( GameObject obj in scrollHints ) {
				UIUtils.SetActive( obj, false );
			}
			SetMateButtonEnabled( 0, true );
			for ( int i = 1; i < matesButtons.Length; i++ ) {
				SetMateButtonEnabled( i, false );
			}
			SelectMate( 0 );
		}

		// The forced unit is shown with level -1 on button 0, using its own portrait in place of
		// the placeholder.
		_forcedMateModel = SingletonOneScene<CharactersModelsManager>.Instance().GetModel( forcedMateId, characterCamera.layer, -1 );
		UIUtils.SetActive( _forcedMateModel, true );
		noMate.SetNoPortrait(false);
		noMate.portrait.mainTexture = GetPortrait( forcedMateId );
        UIUtils.SetActive(noMate.icon.gameObject, false);
	}

	private Texture GetPortrait( int unitDataId )
	{
		// The configured matesTextures entries take priority over the database lookup.
		ValuesPair found = Array.Find( matesTextures, ( ValuesPair pair ) => unitDataId == ( int )pair.key );
		
		if ( found != null )
		{
			return GameMessageUI.GetPortrait( found.name );
		}

		UnitData data = UnitsDB.Get( unitDataId );

		if ( data.defaultPrefabId == 0 )
		{
			Debug.LogError( "default prefab Id not specified for unit " + unitDataId );
			return null;
		}

		// The first character whose default unit prefab matches the unit's supplies the portrait;
		// null when none matches.
		foreach ( CharacterData char_data in CharactersDB.Iterator() )
		{
			if ( char_data.defaultUnitPrefabId == data.defaultPrefabId )
			{
				return GameMessageUI.GetPortrait( char_data.portrait );
			}
		}

		return null;
	}

    /// <summary>
    /// Same key lookup as GetPortrait, giving null when the unit has no configured entry.
    /// </summary>
    public UIAtlas GetAtlasRef(int unitDataId)
    {
        SelectMateUI.ValuesPair found = Array.Find<SelectMateUI.ValuesPair>(this.matesTextures, (SelectMateUI.ValuesPair pair) => unitDataId == (int)pair.key);
        return (found == null) ? null : found.atlasRef;
    }

    public string GetIconName(int unitDataId)
    {
        SelectMateUI.ValuesPair found = Array.Find<SelectMateUI.ValuesPair>(this.matesTextures, (SelectMateUI.ValuesPair pair) => unitDataId == (int)pair.key);
        // An unconfigured unit gets an empty icon name.
        return (found == null) ? string.Empty : found.iconName;
    }
}
