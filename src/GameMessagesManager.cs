/*
 * Routes game events to the on-screen message widgets. Hero dialog events go to the dialog and
 * popup or wave events go to the popup. Reward events look up their quest in the QuestEventManager
 * and open a challenge-complete popup through GameLogic. Awake replaces the popup prefabs with
 * instances under popupsRoot, and Init must supply the quest manager before reward or wave text is
 * needed. The other methods query or close all the widgets together.
 */
using UnityEngine;
using SelroVan.GameEvents;
using SelroVan.GameData;
using SelroVan.QuestEvents;

public class GameMessagesManager : MonoBehaviour {

    public Transform            popupsRoot;
    public GameMessageUI        heroDialog;
    public PopupFxUI            popupMessage;
    public PopupRewardMessageUI popupRewardMessage;

    QuestEventManager           _questManager;

    public void Awake()
    {
        // After these lines the fields hold the instances, not the prefabs.
        popupMessage            = Utils.InstatiateAndParent(popupMessage, popupsRoot);
        popupRewardMessage      = Utils.InstatiateAndParent(popupRewardMessage, popupsRoot);
    }

    public void Init(QuestEventManager questManager)
    {
        _questManager = questManager;
    }

    public void Show(GameEvent e, bool isFirstMessage)
    {
        // Type checks run in order and the first match wins. An event with no matching branch, or
        // whose widget is missing, is ignored.
        if(e is GameMessageEvent && heroDialog != null)
        {
            GameMessageEvent message = (GameMessageEvent)e;
            heroDialog.SetEnabled(true, isFirstMessage);
            var character = SelroVan.GameData.AbstractDB<CharactersDB, CharacterData>.Get(message.characterId);
            // An unknown character id leaves the dialog open with its previous portrait and text.
            if(character != null)
            {
                heroDialog.SetPortrait(character.portrait);
                heroDialog.SetNameAndText(character.name, message.text);
            }            
        }
        else if(e is GamePopupMessageEvent && popupMessage != null)
        {
            GamePopupMessageEvent message = (GamePopupMessageEvent)e;
            popupMessage.Show(null, message.text);
        }
        else if(e is GameCurrentWaveMessageEvent && popupMessage != null)
        {
            GameCurrentWaveMessageEvent message = (GameCurrentWaveMessageEvent)e;
            // Delta 0 shows the current ArenaWave value, unless this is the final wave.
            var text = GetPvEArenaWaveText(0, false, message.finalWave);
            popupMessage.Show(null, text, false);
        }
        else if(e is GameRewardMessageEvent)
        {
            if (_questManager == null)
            {
                Log.Error("GameMessagesManager:QuestManager==null!");
                return;
            }

            GameRewardMessageEvent message = (GameRewardMessageEvent)e;
            var quest = _questManager.GetEvents().Find(o => o.challengeId == message.challengeId);
            if (quest == null)
            {
                Log.Error(string.Format("GameMessagesManager:NotFoundQuestWithChallegeId:{0}", message.challengeId));
                return;
            }

            
            PopupRewardMessageUI popup = null;
            string descriptionText = null;
            bool showDescription = true;
            bool isArena = _questManager.IsArena();
            bool isVictoryQuest = quest.IsVictoryQuest();
            // In an arena the reward popup always shows the wave text and no description. Outside
            // an arena, a victory quest shows nothing, and any other quest shows the default popup
            // (null) with its description.
            bool showString = isArena || (!isArena && !isVictoryQuest);
            if (isArena)
            {
                showDescription = false;
                popup = popupRewardMessage;
                // Delta -1 names the wave before ArenaWave; with ArenaWave 4 the text refers to
                // wave 3.
                descriptionText = GetPvEArenaWaveText(-1, true, isVictoryQuest);
            }
            if (showString)
            {
                SingletonOneScene<GameLogic>.Instance().gameUi.ShowChallengeCompletePopupMessage(quest, popup, descriptionText, showDescription, true);
            }            
        }
    }

    public bool IsEnabled()
    {
        return (heroDialog  != null && heroDialog .IsEnabled()  ||
                popupMessage        != null && popupMessage       .isActiveAndEnabled ||
                popupRewardMessage  != null && popupRewardMessage .isActiveAndEnabled);
    }

    public void SetEnabled(bool value)
    {
        if(heroDialog != null)
        {
            heroDialog.SetEnabled(value);
        }
        // Popups are only closed here; passing true opens neither.
        if (popupMessage != null && !value)
        {
            popupMessage.OnEndAnimation();
        }
        if(popupRewardMessage != null && !value)
        {
            popupRewardMessage.gameObject.SetActive(value);
        }
    }

    public bool IsAnimate()
    {
        // An active popup counts as animating for the whole time it is shown.
        return (heroDialog  != null && heroDialog.IsAnimate() ||
                popupMessage        != null && popupMessage.isActiveAndEnabled ||
                popupRewardMessage  != null && popupRewardMessage.isActiveAndEnabled);
    }

    public void EndAnimation()
    {
        // Only the hero dialog can be skipped to its end.
        if(heroDialog)
        {
            heroDialog.EndAnimation();
        }
    }

    private string GetPvEArenaWaveText(int delta, bool isComplete, bool isFinalWave)
    {
        if (isFinalWave)
        {
            return LocalizationUtils.LocalizeText(isComplete ? "label_arena_challenge_complete" : "label_arena_final_wave");
        }
        else
        {
            // Needs Init to have run, since it reads from _questManager.
            var number = _questManager.GetGlobalParameterValueByName("ArenaWave") + delta;
            var numberString = Utils.NumeralToRoman(number);

            // If the conversion returns an empty string, the plain decimal number is used instead.
            return LocalizationUtils.LocalizeText(isComplete ? "label_arena_wave_complete" : "label_arena_wave_number", new object[] { numberString.Length > 0 ? numberString : number.ToString() });
        }
    }
}
