/// <summary>
/// Shows the configured messages one at a time, enabling each message's collider so a tap can close
/// it, and moves on when the current message is no longer visible. It ends once the index reaches
/// messages.Count or there is no message list.
/// </summary>
public class TapToContinueTutorial : AbstractTutorial
{
	public UnityEngine.GameObject startWhenObjectVisible;
	protected int _currentMessage;

	#region AbstractTutorial implementation
	protected override bool NeedStartTutorial()
	{
		if (!base.NeedStartTutorial())
			return false;
		// A null start object means no visibility condition applies.
		return startWhenObjectVisible == null || startWhenObjectVisible.activeInHierarchy;
	}
	protected override void OnPrepare()
	{
		// Resetting to 0 makes every prepare begin with the first message.
		_currentMessage = 0;
		ShowCurrentMessage();
	}
	protected override void OnProcess()
	{
		if (!IsMessageVisible(_currentMessage))
		{
			_currentMessage++;
			ShowCurrentMessage();
		}
	}
	protected override bool NeedEndTutorial()
	{
		return messages == null || _currentMessage >= messages.Count;
	}
	protected override void OnEnd()
	{}
	#endregion

	protected void ShowCurrentMessage()
	{
		ShowMessage(_currentMessage);
		EnableMessageCollider(_currentMessage);
	}
}
