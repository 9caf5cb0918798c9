/*
 * Fills the objective and challenge labels from the quest manager and shows or hides the window.
 * Show refreshes the text before it activates the object and plays its tweens. UpdateObjectives
 * can also be called on its own while the window is open.
 */
using System.Text;
using UnityEngine;
using SelroVan.QuestEvents;

// The objectives window of a mission (this object and what is under it): what is left to do and,
// in a main mission, its challenges (those done already are marked).
public class MissionObjectivesUI : MonoBehaviour
{
	private const string DONE_MARK = "[x] ";
	private const string OPEN_MARK = "[ ] ";

	public UILabel objectivesLabel;
	public UILabel challengesLabel;

	private void Awake()
	{
		// The window starts hidden; Show is what turns it on.
		UIUtils.SetActive(gameObject, false, false);
	}

	public void Show(QuestEventManager questManager, bool isMainMission)
	{
		UpdateObjectives(questManager, isMainMission);
		UIUtils.SetActive(gameObject, true, false);
		UIUtils.PlayTweens(gameObject, true, true, false);
	}

	public void UpdateObjectives(QuestEventManager questManager, bool isMainMission)
	{
		if (objectivesLabel != null)
		{
			objectivesLabel.text = Utils.CreateObjectivesText(questManager, false, true);
		}
		if (challengesLabel != null)
		{
			// Outside a main mission, the challenge label is emptied and hidden.
			challengesLabel.text = isMainMission ? CreateChallengesText(questManager) : string.Empty;
			UIUtils.SetActive(challengesLabel.gameObject, isMainMission, false);
		}
	}

	public void Hide()
	{
		UIUtils.SetActive(gameObject, false, false);
	}

	private static string CreateChallengesText(QuestEventManager questManager)
	{
		StringBuilder text = new StringBuilder();
		foreach (QuestEvent challenge in Utils.GrabQuestEventsWithChallenges(questManager, ServerRequest.account))
		{
			string name = Localization.Get(challenge.GetTextId());
			// Events whose localized name is empty are left out of the list.
			if (string.IsNullOrEmpty(name))
			{
				continue;
			}

			// A challenge counts as done if its event is complete in this run, or if the account
			// already records it as completed.
			bool done = challenge.IsComplete() || (ServerRequest.account != null && ServerRequest.account.IsChallengeCompleted(challenge.challengeId));
			// A newline goes only between entries, so the text has no trailing line break; with no
			// entries it is empty.
			if (text.Length > 0)
			{
				text.Append('\n');
			}
			text.Append(done ? DONE_MARK : OPEN_MARK).Append(name);
		}
		return text.ToString();
	}
}
