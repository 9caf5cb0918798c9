/*
 * Quest object that turns the scene SoundManager's boss theme on or off to match its activation
 * flag.
 */
using UnityEngine;

namespace QuestObjects.Visual
{
[AddComponentMenu("Quest Objects/Activate Boss Theme")]
public class ActivateBossTheme : QuestObject
{
    public override void ActivateQuestObject(bool activate)
    {
        SingletonOneScene<SoundManager>.Instance().SetBossThemeActive(activate);
    }
}
}
