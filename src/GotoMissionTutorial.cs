/// <summary>
/// Walks the player through five clicks in order: the play button, the map button, the
/// mission-config button, the mission info frame's right button, and then the config screen's right
/// button. At each step, only that step's button can take input. OnPrepare routes all UI events to
/// this object and calls PrepareCurrentPhase. PrepareCurrentPhase points UICamera.fixedInputHandler
/// at the phase's button, shows the message whose index equals the phase ordinal, and clears the
/// click flag. OnClick sets the flag, OnProcess advances once the screen that click opens is
/// active, and the run ends when the phase reaches EndTutorial.
/// </summary>
public class GotoMissionTutorial : AbstractTutorial
{
	private enum TutorialPhase
	{
		OpenPlayDialog,
		OpenMap,
		OpenMissionInfo,
		OpenMatesScreen,
		StartMission,

		EndTutorial
	}
	
	public UnityEngine.GameObject playButton;
	public UnityEngine.GameObject openMapButton;
	public UnityEngine.GameObject openMissionConfigButton;

	public UnityEngine.GameObject playDialog;
	public UnityEngine.GameObject chaptersAndMapScreen;
	public MissionInfoUI missionInfo;
	public MissionConfigScreenUI configScreen;

	private TutorialPhase _currentPhase;
	private bool _buttonClicked;

	#region AbstractTutorial implementation
	protected override bool NeedStartTutorial()
	{
		if (!base.NeedStartTutorial())
			return false;
		// On top of the base conditions, the tutorial starts only while the play button is visible
		// in the hierarchy.
		return playButton.activeInHierarchy;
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
		bool gotoNextPhase = false;
		switch (_currentPhase)
		{
			case TutorialPhase.OpenPlayDialog:
				// A click alone does not advance the phase: it stays until the dialog the click
				// should open is actually active.
				if (_buttonClicked && playDialog.gameObject.activeSelf)
					gotoNextPhase = true;
				break;
			case TutorialPhase.OpenMap:
				if (_buttonClicked && chaptersAndMapScreen.gameObject.activeSelf)
					gotoNextPhase = true;
				break;
			case TutorialPhase.OpenMissionInfo:
				if (_buttonClicked && missionInfo.gameObject.activeSelf)
					gotoNextPhase = true;
				break;
			case TutorialPhase.OpenMatesScreen:
				if (_buttonClicked && configScreen.gameObject.activeSelf)
					gotoNextPhase = true;
				break;
			case TutorialPhase.StartMission:
				// No screen is checked in the last phase, so a click on the config screen's right
				// button alone moves to EndTutorial.
				UpdateWaitButtonClick(true);
				break;
		}

		if (gotoNextPhase)
		{
			_currentPhase = GetNextPhase();
			PrepareCurrentPhase();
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
		// Only a click on the object currently set as fixed input counts; clicks from elsewhere
		// that reach this object through the generic handler are ignored.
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
			case TutorialPhase.OpenPlayDialog:
				UICamera.fixedInputHandler = GetButtonGameObject(playButton);
				break;
			case TutorialPhase.OpenMap:
				UICamera.fixedInputHandler = GetButtonGameObject(openMapButton);
				break;
			case TutorialPhase.OpenMissionInfo:
				UICamera.fixedInputHandler = GetButtonGameObject(openMissionConfigButton);
				break;
			case TutorialPhase.OpenMatesScreen:
				UICamera.fixedInputHandler = GetButtonGameObject(missionInfo.GetFrameInstance().rightButton.gameObject);
				break;
			case TutorialPhase.StartMission:
				UICamera.fixedInputHandler = GetButtonGameObject(configScreen.GetFrameInstance().rightButton.gameObject);
				break;
			case TutorialPhase.EndTutorial:
				// Input returns to this object and no message is shown. NeedEndTutorial is now
				// true, and OnEnd clears both handlers.
				UICamera.fixedInputHandler = this.gameObject;
				break;
		}
		
		if (_currentPhase != TutorialPhase.EndTutorial)
			ShowMessage((int)_currentPhase);
		// Clearing the flag here keeps a click from the previous phase from advancing the new one.
		_buttonClicked = false;
	}
	private TutorialPhase GetNextPhase()
	{
		// Relies on the enum order: StartMission (4) + 1 gives EndTutorial (5), and message
		// indices 0 to 4 follow the same order.
		TutorialPhase result = (TutorialPhase)((int)_currentPhase + 1);
		return result;
	}
}
