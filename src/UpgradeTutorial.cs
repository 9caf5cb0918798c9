/// <summary>
/// Leads the player through the armor upgrade screen with messages and clicks: an intro message,
/// unlocking the first upgrade slot, a click on the lobby message box's left button, then two more
/// messages. It starts when the screen is active and begins at UpgradesMessage, so the OpenScreen
/// phase with message 0 is never reached from the start. Each phase sets the only object that takes
/// input (a button or the hint window's close collider), shows its message and clears the click
/// flag. OnClick sets the flag when that object is hit, and OnProcess then advances along
/// GetNextPhase.
/// </summary>
public class UpgradeTutorial : AbstractTutorial
{
	private enum TutorialPhase
	{
		OpenScreen,
		UpgradesMessage,
		UnlockUpgrades,
		ConfirmUnlock,
		SelectOneOfThemMessage,
		YouCanSwitchMessage,
		EndTutorial
	}
	
	public UnityEngine.GameObject enterScreenButton;
    public ArmorUpgradeScreenUI screen;
    
	private bool _buttonClicked;
	/// <summary>
	/// Starting here skips OpenScreen; the start condition already requires the screen to be
	/// active.
	/// </summary>
	private TutorialPhase _currentPhase = TutorialPhase.UpgradesMessage;

	#region AbstractTutorial implementation
	protected override bool NeedStartTutorial()
	{
		if (!base.NeedStartTutorial())
			return false;
		return screen.gameObject.activeInHierarchy;
	}
	protected override void OnPrepare()
	{
		// Обработка всех сообщений переходит к туториалу
		UICamera.genericEventHandler = this.gameObject;
		UICamera.fixedInputHandler = this.gameObject;

		PrepareCurrentPhase();
	}
	protected override void OnProcess()
	{
		switch (_currentPhase)
		{
			case TutorialPhase.OpenScreen:
                // For OpenScreen, the screen must be showing after the click before the phase
                // moves on.
                UpdateWaitButtonClick(screen.gameObject.activeSelf);
				break;
			case TutorialPhase.UpgradesMessage:
			case TutorialPhase.UnlockUpgrades:
			case TutorialPhase.ConfirmUnlock:
			case TutorialPhase.SelectOneOfThemMessage:
			case TutorialPhase.YouCanSwitchMessage:
				UpdateWaitButtonClick(true);
				break;
		}
	}
	protected void UpdateWaitButtonClick(bool additionalConditionResult)
	{
		if (_buttonClicked && additionalConditionResult)
		{
			_currentPhase = GetNextPhase();
			PrepareCurrentPhase();
		}
	}

	protected override bool NeedEndTutorial()
	{
		return _currentPhase == TutorialPhase.EndTutorial;
	}
	protected override void OnEnd()
	{
		UICamera.genericEventHandler = null;
		UICamera.fixedInputHandler = null;
	}
	#endregion

	private void OnClick()
	{
		// Clicks elsewhere that reach this object through the generic handler are ignored.
		if (UICamera.lastObjectThatReceivedMessage == UICamera.fixedInputHandler)
		{
			_buttonClicked = true;
			HideCurrentMessage();
		}
	}

	private void PrepareCurrentPhase()
	{
		switch (_currentPhase)
		{
			case TutorialPhase.OpenScreen:
				UICamera.fixedInputHandler = GetButtonGameObject(enterScreenButton);
				ShowMessage(0);
				break;
			case TutorialPhase.UpgradesMessage:
				ShowMessage(1);
				EnableMessageCollider(1);
				// Message-only phases enable the message's collider and take input only from the
				// hint window's close collider, so tapping the hint advances the phase.
				UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
				break;
            case TutorialPhase.UnlockUpgrades:
                // If the first slot's lock button is hidden, there is nothing to unlock. The phase
                // jumps to EndTutorial with no input target, and NeedEndTutorial then ends the
                // run.
                if (screen.upgradeSlots[0].lockButton.activeSelf)
                {
					UICamera.fixedInputHandler = GetButtonGameObject(screen.upgradeSlots[0].lockButton);
					ShowMessage(2);
                }
                else
                {
                    UICamera.fixedInputHandler = null;
                    _currentPhase = TutorialPhase.EndTutorial;
                }
				break;
			case TutorialPhase.ConfirmUnlock:
                // In this phase, the lobby message box's left button is the only object that takes
                // input.
                UICamera.fixedInputHandler = GetButtonGameObject(SingletonOneScene<LobbyUI>.Instance().messageBox.leftButton.gameObject);
				ShowMessage(3);
				break;
			case TutorialPhase.SelectOneOfThemMessage:
				ShowMessage(4);
				EnableMessageCollider(4);
				UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
				break;
			case TutorialPhase.YouCanSwitchMessage:
				ShowMessage(5);
				EnableMessageCollider(5);
				UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
				break;
			case TutorialPhase.EndTutorial:
				UICamera.fixedInputHandler = this.gameObject;
				break;
		}
		// Runs after every case, including the jump to EndTutorial, so a stale click never skips a
		// phase.
		_buttonClicked = false;
	}
	/// <summary>
	/// Each phase maps explicitly to the next one. EndTutorial maps to itself, so later clicks keep
	/// it there.
	/// </summary>
	private TutorialPhase GetNextPhase()
	{
		TutorialPhase result = _currentPhase;
		switch (_currentPhase)
		{
			case TutorialPhase.OpenScreen:
				result = TutorialPhase.UpgradesMessage;
				break;
			case TutorialPhase.UpgradesMessage:
				result = TutorialPhase.UnlockUpgrades;
				break;
            case TutorialPhase.UnlockUpgrades:
                result = TutorialPhase.ConfirmUnlock;
                break;
			case TutorialPhase.ConfirmUnlock:
				result = TutorialPhase.SelectOneOfThemMessage;
				break;
			case TutorialPhase.SelectOneOfThemMessage:
				result = TutorialPhase.YouCanSwitchMessage;
				break;
			case TutorialPhase.YouCanSwitchMessage:
				result = TutorialPhase.EndTutorial;
				break;
		}
		return result;
	}
}
