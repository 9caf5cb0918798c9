/*
 * Shows one mission's name, description and challenges, plus its completed and key-mission marks,
 * read from MissionsDB, ChallengesDB and the current account. Setup stores the id and refreshes
 * only while the screen is active; otherwise OnActivated does the refresh. The right button's
 * OnSelectClick passes the choice on to the missions map screen.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SelroVan.GameData;

public class MissionInfoUI : SwitchableScreen
{
    private const string MISSION_NAME_KEY = "mission_name_";
    private const string MISSION_DESCRIPTION_KEY = "mission_description_";

    public MissionsMapScreenUI missionsMap;

    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public UILabel challengesLabel;
    public GameObject completedMark;
    public GameObject keyMissionMark;

    /// <summary>
    /// Set through Setup rather than in the Inspector.
    /// </summary>
    [HideInInspector]
    public int missionId;

    public void Setup(int missionId)
    {
        this.missionId = missionId;
        if (IsActive())
        {
            UpdateInfo();
        }
    }

    protected override void Prepare()
    {
        base.Prepare();
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
        windowFrame.SetRightButtonListener(gameObject, "OnSelectClick");
    }

    protected override void OnActivated()
    {
        UpdateInfo();
    }

    public void OnSelectClick()
    {
        missionsMap.OnMissionSelectClick();
    }

    private void UpdateInfo()
    {
        MissionData mission = MissionsDB.Get(missionId);
        // An unknown id logs an error and leaves every label and mark as the last shown mission
        // left them.
        if (mission == null)
        {
            Debug.LogError("MissionInfoUI: no mission " + missionId);
            return;
        }

        AccountData account = ServerRequest.account;

        if (nameLabel != null)
        {
            nameLabel.text = LocalizationUtils.LocalizeText(MISSION_NAME_KEY + missionId);
        }
        if (descriptionLabel != null)
        {
            descriptionLabel.text = LocalizationUtils.LocalizeText(MISSION_DESCRIPTION_KEY + missionId);
        }

        if (challengesLabel != null)
        {
            StringBuilder text = new StringBuilder();
            List<int> challenges = ChallengesDB.GetChallenges(missionId);
            // Challenge ids with no ChallengeData are skipped. With no account, every challenge
            // shows as not done.
            foreach (int challengeId in challenges)
            {
                ChallengeData challenge = ChallengesDB.Get(challengeId);
                if (challenge == null)
                {
                    continue;
                }
                bool isDone = account != null && account.IsChallengeCompleted(challengeId);
                // Each name is wrapped in a color tag that [-] closes; completed challenges get a
                // different color from the rest.
                text.Append(isDone ? "[A98F30]" : "[FFFFFF]");
                text.Append(LocalizationUtils.LocalizeText(challenge.name));
                text.Append("[-]\n");
            }
            // Drops the newline after the last entry; a mission with no challenges gives an empty
            // label.
            challengesLabel.text = text.ToString().TrimEnd('\n');
        }

        // Without an account, the completed mark is hidden.
        UIUtils.SetActive(completedMark, account != null && account.IsMissionCompleted(missionId));
        UIUtils.SetActive(keyMissionMark, mission.isKeyMission);
    }
}
