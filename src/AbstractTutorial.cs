/*
 * Base for one tutorial step that a TutorialManager drives by calling Init once and then Process
 * repeatedly. Process waits until NeedStartTutorial passes, then calls OnPrepare once and
 * OnProcess on every later call, until NeedEndTutorial holds or a subclass calls End. End hides
 * the hint and the highlight and runs OnEnd only once. Messages go through the owner's single
 * HintUI, and _currentMessage records which message index is on screen, so hide and collider calls
 * for any other index do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;

public abstract class AbstractTutorial : MonoBehaviour
{
    [Serializable]
    public class Message
    {
        /// <summary>
        /// Keys given to HintUI.SetHeaderAndText; window, when set, supplies the hint's position
        /// and size, and offset is added after that.
        /// </summary>
        public string headerKey;
        public string textKey;
        public UIWidget window;
        public HintUI.Arrow arrow = HintUI.Arrow.None;
        public Vector2 offset;
    }

    public List<Message> messages = new List<Message>();

    // the step runs only while this mission is the player's last one; -1 means any
    public int lastMissionId = -1;

    /// <summary>
    /// Added to the hint by SetMessagePositionWithOffsetFromHighlight after the window is moved
    /// onto the highlight's position.
    /// </summary>
    public Vector2 messageOffsetFromHighlight = new Vector2(0f, 200f);

    [HideInInspector]
    public bool isPrepared;

    protected TutorialManager _owner;
    protected GameUI _gameUI;

    /// <summary>
    /// Subclasses can clear this so the step may start even while the game's logic processor is
    /// busy.
    /// </summary>
    protected bool checkNoGameActions = true;

    private bool _isComplete;
    /// <summary>
    /// -1 while no message of this step is on screen.
    /// </summary>
    private int _currentMessage = -1;

    public void Init(TutorialManager owner)
    {
        _owner = owner;
        // Init resets only the message index; _isComplete and isPrepared keep their values.
        _currentMessage = -1;
        UpdateGameUI();
    }

    public bool IsComplete()
    {
        return _isComplete;
    }

    public void Process()
    {
        if (_isComplete)
        {
            return;
        }

        if (_gameUI == null)
        {
            UpdateGameUI();
        }

        if (!isPrepared)
        {
            // _isComplete is checked again because an override of NeedStartTutorial may already
            // have called End.
            if (!NeedStartTutorial() || _isComplete)
            {
                return;
            }

            isPrepared = true;
            OnPrepare();
            // OnPrepare may finish the step by calling End, and then OnProcess is skipped.
            if (_isComplete)
            {
                return;
            }
        }

        OnProcess();

        // If OnProcess called End itself, this second End is not reached.
        if (!_isComplete && NeedEndTutorial())
        {
            End();
        }
    }

    protected virtual bool NeedStartTutorial()
    {
        // With lastMissionId 3 and an account whose last mission is 4, the step waits; with no
        // account loaded, this filter lets it pass.
        if (lastMissionId != -1 && ServerRequest.account != null && Utils.FindLastMission(ServerRequest.account) != lastMissionId)
        {
            return false;
        }

        // Outside a battle (no GameLogic in the scene) the step may start at once.
        if (!SingletonOneScene<GameLogic>.IsExists())
        {
            return true;
        }

        GameLogic gameLogic = SingletonOneScene<GameLogic>.Instance();
        if (checkNoGameActions && gameLogic.LogicProcessorIsWorking())
        {
            return false;
        }

        Unit unit = gameLogic.GetCurrentUnit();
        // In a battle it starts only on the turn of a current unit of our team that the AI does
        // not control.
        return unit != null && gameLogic.IsOurTeam(unit.team) && !unit.IsControllerByAi();
    }

    protected abstract bool NeedEndTutorial();
    protected abstract void OnPrepare();
    protected abstract void OnProcess();
    protected abstract void OnEnd();

    /// <summary>
    /// Calling it more than once has no effect; the message and highlight are hidden before OnEnd
    /// runs.
    /// </summary>
    protected void End()
    {
        if (_isComplete)
        {
            return;
        }

        _isComplete = true;
        HideCurrentMessage();
        HideHighlight();
        OnEnd();
    }

    #region messages

    /// <summary>
    /// Out-of-range indexes and a missing hint window are ignored. The close collider stays hidden
    /// until EnableMessageCollider is called for the same index.
    /// </summary>
    protected void ShowMessage(int index)
    {
        HintUI hint = GetHintWindow();
        if (hint == null || messages == null || index < 0 || index >= messages.Count)
        {
            return;
        }

        Message message = messages[index];

        hint.SetEnabled(true);
        if (hint.closeCollider != null)
        {
            hint.closeCollider.gameObject.SetActive(false);
        }
        hint.SetHeaderAndText(message.headerKey, message.textKey);
        if (message.window != null)
        {
            hint.SetPositionAndSize(message.window);
        }
        hint.SetArrowVisible(message.arrow, message.arrow != HintUI.Arrow.None);
        hint.AddOffset(message.offset);
        hint.StartAnimateAlpha();

        _currentMessage = index;
    }

    /// <summary>
    /// Only the message currently shown can be hidden; any other index is ignored.
    /// </summary>
    protected void HideMessage(int index)
    {
        if (index != _currentMessage)
        {
            return;
        }

        HintUI hint = GetHintWindow();
        if (hint != null && hint.IsEnabled())
        {
            hint.SetEnabled(false);
        }
        _currentMessage = -1;
    }

    protected void HideCurrentMessage()
    {
        if (_currentMessage >= 0)
        {
            HideMessage(_currentMessage);
        }
    }

    protected void EnableMessageCollider(int index)
    {
        HintUI hint = GetHintWindow();
        if (index != _currentMessage || hint == null || hint.closeCollider == null)
        {
            return;
        }
        hint.closeCollider.gameObject.SetActive(true);
    }

    protected bool IsMessageVisible(int index)
    {
        HintUI hint = GetHintWindow();
        return index == _currentMessage && hint != null && hint.IsEnabled();
    }

    /// <summary>
    /// Moves the owner's highlight widget and makes it active; End hides it again.
    /// </summary>
    protected void SetHighlightPosition(Vector3 position)
    {
        UIWidget highlight = _owner != null ? _owner.GetHighlight() : null;
        if (highlight == null)
        {
            return;
        }
        highlight.transform.position = position;
        UIUtils.SetActive(highlight.gameObject, true);
    }

    protected void SetMessagePositionWithOffsetFromHighlight(Vector3 position)
    {
        HintUI hint = GetHintWindow();
        if (hint == null || hint.window == null)
        {
            return;
        }
        hint.window.transform.position = position;
        hint.AddOffset(messageOffsetFromHighlight);
    }

    private void HideHighlight()
    {
        UIWidget highlight = _owner != null ? _owner.GetHighlight() : null;
        if (highlight != null)
        {
            UIUtils.SetActive(highlight.gameObject, false);
        }
    }

    private HintUI GetHintWindow()
    {
        return _owner != null ? _owner.GetHintWindow() : null;
    }

    #endregion

    #region game helpers

    /// <summary>
    /// Resolves the object that a tap should hit. A ButtonReference is followed to its instance,
    /// and if that object has no collider, GameButtonUI's colliderToResize object is used instead;
    /// otherwise the given object is returned unchanged.
    /// </summary>
    protected GameObject GetButtonGameObject(GameObject button)
    {
        if (button == null)
        {
            return null;
        }

        ButtonReference buttonReference = button.GetComponent<ButtonReference>();
        if (buttonReference != null && buttonReference.instance != null)
        {
            button = buttonReference.instance.gameObject;
        }

        if (button.collider == null)
        {
            GameButtonUI uiComponent = button.GetComponent<GameButtonUI>();
            if (uiComponent != null && uiComponent.colliderToResize != null)
            {
                button = uiComponent.colliderToResize.gameObject;
            }
        }

        return button;
    }

    protected UseCardLogic GetUseLogic()
    {
        LogicProcessor processor = GetLogicProcessor();
        // Null when there is no processor or when its current logic is of another type.
        return processor != null ? processor.GetLogic() as UseCardLogic : null;
    }

    protected MoveLogic GetMoveLogic()
    {
        LogicProcessor processor = GetLogicProcessor();
        return processor != null ? processor.GetLogic() as MoveLogic : null;
    }

    protected Unit GetCurrentUnit()
    {
        return SingletonOneScene<GameLogic>.IsExists() ? SingletonOneScene<GameLogic>.Instance().GetCurrentUnit() : null;
    }

    /// <summary>
    /// Checks cards in list order and, for each card, level units in their stored order, and
    /// reports the first pair that GameUtils.CanAttack accepts. Units of the same team, dead units,
    /// untargetable units and, when onlyAggredUnits is set, units not aggroed are skipped.
    /// </summary>
    protected bool CanAttackSomeone(List<CardData> cards, bool onlyAggredUnits, out CardData card, out ServerUnit target)
    {
        card = null;
        target = null;

        Unit unit = GetCurrentUnit();
        if (unit == null || cards == null)
        {
            return false;
        }

        ServerUnit serverUnit = unit.GetServerUnit();
        LevelData levelData = serverUnit != null ? serverUnit.GetLevelData() : null;
        if (levelData == null)
        {
            return false;
        }

        foreach (CardData candidate in cards)
        {
            foreach (ServerUnit enemy in levelData.units)
            {
                if (enemy.team == serverUnit.team || enemy.IsDead() || !enemy.IsTargetable())
                {
                    continue;
                }
                if (onlyAggredUnits && !levelData.IsUnitAggred(enemy))
                {
                    continue;
                }

                CellData targetCell = enemy.GetCell();
                if (GameUtils.CanAttack(serverUnit, serverUnit.GetCell(), enemy, candidate, serverUnit.direction, ref targetCell))
                {
                    card = candidate;
                    target = enemy;
                    return true;
                }
            }
        }

        return false;
    }

    private void UpdateGameUI()
    {
        // Caches the battle's GameUI; Process tries again while the cache is null.
        _gameUI = SingletonOneScene<GameLogic>.IsExists() ? SingletonOneScene<GameLogic>.Instance().gameUi : null;
    }

    private LogicProcessor GetLogicProcessor()
    {
        return SingletonOneScene<GameLogic>.IsExists() ? SingletonOneScene<GameLogic>.Instance().GetLogicProcessor() : null;
    }

    #endregion
}
