/*
 * Shows or hides a mission marker and picks its icons from the account's progress. The public
 * Configure hides the object first and stays hidden for mission 0, for unavailable missions and
 * for completed key missions. Otherwise it shows the object and passes a type and completion flags
 * to the private overload, which toggles each image.
 */
using UnityEngine;
using SelroVan.GameData;

public class MissionButtonUI : MonoBehaviour 
{
	public enum MissionType
	{
		Optional = 0,
		Primary = 1,
		Key = 2,
	}
	
	public GameObject imageKey;
	public GameObject imagePrimary;
	public GameObject imageOptional;
	public GameObject imageFinished;
	public GameObject imageFinishedAll;

	public GameObject currentMissionGlow;

	public void Configure(AccountData account, int missionId, bool isOnMap)
	{
		UIUtils.SetActive(gameObject, false, false);
		
		if (missionId == 0)
		{
			return;
		}
		
		var missionData = MissionsDB.Get(missionId);
		
		if (!account.IsMissionAvailable(missionData))
		{
			return;
		}
		
		var isCompleted = false;
		var isAllChallengesCompleted = true;
		
		// isCompleted turns true if any challenge is done, while isAllChallengesCompleted stays
		// true only if none is undone. So a mission with no challenges is not completed, yet still
		// counts as all done.
		foreach (var challenge in ChallengesDB.GetChallenges(missionId))
		{
			if (account.IsChallengeCompleted(challenge))
			{
				isCompleted = true;
			}
			else
			{
				isAllChallengesCompleted = false;
			}
		}
		
		if (isCompleted && missionData.isKeyMission)
		{
			// show only incomplete key missions
			return;
		}
		
		UIUtils.SetActive(gameObject, true, false);

		var type = MissionType.Optional;
		// Key takes priority over main when both flags are set.
		if (missionData.isKeyMission)
		{
			type = MissionType.Key;
		}
		else if (missionData.isMainMission)
		{
			type = MissionType.Primary;
		}
		
		Configure(type, isCompleted, isAllChallengesCompleted, isOnMap);
	}
	
	
	private void Configure(MissionType type, bool completed, bool allCompleted, bool isOnMap)
	{
		UIUtils.SetActive(imageOptional, type == MissionType.Optional, false);
		UIUtils.SetActive(imagePrimary, type == MissionType.Primary && completed, false);
		UIUtils.SetActive(currentMissionGlow, type == MissionType.Primary && !completed, false);
		UIUtils.SetActive(imageKey, type == MissionType.Key, false);

		UIUtils.SetActive(imageFinished, completed && !allCompleted, false);
		UIUtils.SetActive(imageFinishedAll, completed && allCompleted, false);
	}
}
