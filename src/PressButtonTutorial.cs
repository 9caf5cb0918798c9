/// <summary>
/// Shows one message and limits input to a single button until the player clicks it. OnPrepare
/// replaces a ButtonReference with its referenced instance, or with the GameButtonUI's resize
/// collider when that instance has no collider. It then routes events here, and OnClick records the
/// click when it hit that button.
/// </summary>
public class PressButtonTutorial : AbstractTutorial
{
	public UnityEngine.GameObject button;
	public bool isEndTurnConfirmation;
	protected bool _buttonClicked;

	#region AbstractTutorial implementation
	protected override bool NeedStartTutorial()
	{
		// The operators group as (base check and button visible) or (end-turn confirmation turned
		// off in settings), so the second case starts even when the base check fails.
		return base.NeedStartTutorial() && button.activeInHierarchy || (isEndTurnConfirmation && !SettingsUI.IsShowEndTurnConfirmation());
	}
	protected override void OnPrepare()
	{
		ButtonReference buttonReference = button.GetComponent<ButtonReference>();
		if (buttonReference != null)
		{
			button = buttonReference.instance.gameObject;
			if (button.collider == null)
			{
				GameButtonUI uiComponent = button.GetComponent<GameButtonUI>();
				if (uiComponent != null && uiComponent.colliderToResize != null)
					button = uiComponent.colliderToResize.gameObject;
			}
		}

		// Обработка всех сообщений переходит к туториалу
		UICamera.genericEventHandler = this.gameObject;
		UICamera.fixedInputHandler = button;

		ShowMessage(0);
	}
	protected override void OnProcess()
	{}

	protected override bool NeedEndTutorial()
	{
		// If the confirmation this tutorial waits for is turned off, it counts as clicked and the
		// tutorial ends at once.
		if (isEndTurnConfirmation && !SettingsUI.IsShowEndTurnConfirmation())
			_buttonClicked = true;
		return _buttonClicked;
	}
	protected override void OnEnd()
	{
		UICamera.genericEventHandler = null;
		UICamera.fixedInputHandler = null;
	}
	#endregion
	
	private void OnClick()
	{
		if (UICamera.lastObjectThatReceivedMessage == button)
			_buttonClicked = true;
	}
}
