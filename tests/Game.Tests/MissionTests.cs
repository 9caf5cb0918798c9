using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelroVan;
using SelroVan.AI;
using SelroVan.GameData;
using Xunit;

// The in-mission jobs, driven as the player does: the HUD's buttons (commands), the handlers the
// HUD's hand cards and slots call, and frames. The game's decks and its AI draw at random, so a job
// that needs a card in hand or an enemy in range plays the player's turns until it has them.
public class MissionTests : MissionTest
{
    private const int MAX_TURNS = 8;

    // Plays the player's turns until the hero has a card the test wants: the hero drops two cards for
    // new ones, each unit ends its turn
    private int PlayUntilHeroHas(GameLogic game, Func<Unit, CardData, bool> wanted)
    {
        for (int turn = 0; turn < MAX_TURNS; turn++)
        {
            Unit unit = game.GetCurrentUnit();
            int index = unit.IsMainHero() ? unit.GetHand().FindIndex(card => wanted(unit, card)) : -1;
            if (index >= 0)
            {
                return index;
            }
            if (unit.IsMainHero() && unit.CanDropCards())
            {
                DropTwoCards(game);
            }
            EndTurn(game);
            Assert.True(WaitForOrders(game));
        }
        return -1;
    }

    // Tries the damage cards of the hand on the enemies, as the player does: a card shows the enemies
    // it can hit as targets; the first tap on a target chooses it (the player sees whom). The card is
    // kept (its target chosen) when the enemy outlives the hit, otherwise put back.
    private Unit ChooseTargetToHit(GameLogic game)
    {
        Unit unit = game.GetCurrentUnit();
        for (int index = 0; index < unit.GetHand().Count; index++)
        {
            CardData card = unit.GetHand()[index];
            if (card.selectionType != CardData.SelectionType.Unit || card.targetType != CardData.TargetType.Enemy || !card.HasDamage())
            {
                continue;
            }

            TapCard(game, index);
            Run("send GameUI OnUseClick");
            if (game.gameUi.targetsIcons[0].gameObject.activeSelf)
            {
                Run("click Target0");
                UseCardLogic use = (UseCardLogic)game.GetLogicProcessor().GetLogic();
                Unit target = game.FindUnit(use.GetSelectLogic().GetTarget());
                if (target != null && target.GetServerUnit().health > MaxDamage(unit, card))
                {
                    return target;
                }
            }
            Run("send GameUI OnCancelLogicClick");
        }
        return null;
    }

    // The card's damage; a rage attack (the unit's rage full) doubles it at most
    private int MaxDamage(Unit unit, CardData card)
    {
        int damage = card.actionParameters.Length > 0 ? card.actionParameters[0] : 0;
        return unit.IsRageFull() ? damage * 2 : damage;
    }

    [Fact]
    public void TutorialLevelStartsAtThePlayersUnitWithItsHandAndTheIntro()
    {
        GameLogic game = StartMission("0_01_jungle");

        Assert.Equal("0_01_jungle\n", Run("scene"));
        Unit current = game.GetCurrentUnit();
        Assert.True(game.IsOurTeam(current.team));
        Assert.Equal(ServerUnit.HAND_SIZE, current.GetHand().Count);
        Assert.Equal(ServerUnit.HAND_SIZE, game.gameUi.GetCardsUI().Count(card => card.gameObject.activeSelf));

        // the hero came from the player's spawner, the enemies stand on the board
        Assert.Contains(game.GetUnits(), unit => unit.IsMainHero() && game.IsOurTeam(unit.team));
        Assert.Equal(2, game.GetUnits().Count(unit => !game.IsOurTeam(unit.team)));
        Assert.All(game.GetUnits(), unit => Assert.Same(unit, game.FindUnit(unit.cell)));

        string screen = Run("labels");
        Assert.Contains("actionsLeftLabel: 2 / 2", screen);
        Assert.Contains("header: Welcome, Captain", screen);
        // the intro message came on the first turn, which the client counted as the server did
        Assert.Equal(1, game.GetLevel().currentTurn);
        Assert.Equal("Brothers, the heretics hold this clearing. Purge them!", game.gameUi.gameMessage.heroDialog.textLabel.text);
    }

    [Fact]
    public void CampaignLevelStartsAndShowsItsObjectives()
    {
        GameLogic game = StartMission("1_01_jungle");

        Assert.True(game.IsOurTeam(game.GetCurrentUnit().team));
        Assert.Contains("mainQuestLabel: The captain must survive", Run("labels"));
        Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(TutorialManager)));

        Assert.False(game.gameUi.missinObjectives.gameObject.activeSelf);
        Run("click objectivesButton");
        Assert.True(game.gameUi.missinObjectives.gameObject.activeSelf);
        string screen = Run("labels");
        Assert.Contains("The captain must survive", screen);
        Assert.Contains("challengesLabel: [ ] Destroy all enemies\n[ ] Reach the clearing", screen);
    }

    // The header of the tutorial's hint on the screen; null when none shows
    private static string Hint()
    {
        string line = Run("labels").Split('\n').FirstOrDefault(label => label.StartsWith("header: "));
        return line != null ? line.Substring("header: ".Length) : null;
    }

    // The area card thrown at the cell the range takes nearest to an enemy: a first tap chooses it, a second throws
    private static void ThrowAtAnEnemy(GameLogic game)
    {
        Cell enemy = game.GetUnits().First(unit => !game.IsOurTeam(unit.team)).cell;
        UseCardLogic use = (UseCardLogic)game.GetLogicProcessor().GetLogic();
        foreach (Cell cell in UnityEngine.Object.FindObjectsOfType(typeof(Cell)).Cast<Cell>().OrderBy(cell => Math.Abs(cell.i - enemy.i) + Math.Abs(cell.j - enemy.j)))
        {
            Run("tap " + cell.i + " " + cell.j);
            if (use.GetSelectLogic().GetTarget() == cell)
            {
                Run("tap " + cell.i + " " + cell.j);
                return;
            }
        }
    }

    [Fact]
    public void TutorialRunsToItsEndAsTheNewPlayerDoesWhatEachHintAsks()
    {
        GameLogic game = StartFirstMissionFromTheLobby();
        TutorialManager tutorial = (TutorialManager)UnityEngine.Object.FindObjectOfType(typeof(TutorialManager));
        List<string> hints = new List<string>();
        for (int turn = 0, tap = 0; turn < MAX_TURNS && tap < 1000 && tutorial.tutorialSequences.Count > 0; tap++)
        {
            string hint = Hint();
            if (hint != null && hint != hints.LastOrDefault())
            {
                hints.Add(hint);
            }
            AbstractTutorial step = tutorial.GetComponents<AbstractTutorial>().First(t => !t.IsComplete());
            MoveTutorial move = step as MoveTutorial;
            if (hint == "Effort")
            {
                // the effort icon on the unit's stats panel pulses
                Assert.True(UIUtils.IsTweensPlay(game.GetCurrentUnit().GetHUD().GetStatsInstance().transform.FindChild("Effort").gameObject));
            }
            switch (hint)
            {
                case "Choose a card":
                case "Strike first": TapCard(game, ((ChooseCardTutorial)step).cardIndex); break;
                case "Move": Run("click useButton"); break;   // only the Move button takes a tap
                case "Choose a cell":
                case "Confirm the move": Run("tap " + move.fixedCell.i + " " + move.fixedCell.j); break;
                case "Choose a facing": Run("tap " + move.fixedDirectionCell.i + " " + move.fixedDirectionCell.j); break;
                case "Equip": Run("click equipButton"); break;
                case "Choose a slot": Run("click normalSlot 1"); break;   // beside the pointed slot: the tap goes to it
                case "End the turn": Run("click endTurnButton"); turn++; break;
                case "Use": Run("click useButton"); Run("click Target0"); Run("click Target0"); break;
                case "Area": ThrowAtAnEnemy(game); break;
                case null:
                    // no hint: the steps to come wait for their moment; an area card is the player's to throw
                    if (!WaitsForOrders(game)) break;
                    int areaCard = game.GetCurrentUnit().GetHand().FindIndex(card => card.targetsNum == CardData.TargetsNum.All);
                    if (step is CardUseAreaTutorial && areaCard >= 0 && game.GetCurrentUnit().GetServerUnit().GetActionsCount() > 0)
                    {
                        TapCard(game, areaCard);
                        Run("click useButton");
                        break;
                    }
                    EndTurn(game);
                    turn++;
                    break;
                default: Run("click closeCollider"); break;   // a hint to read, closed by a tap on it
            }
            Run("frames 5");
        }

        Assert.Equal(new[] { "Welcome, Captain", "Cards", "Choose a card", "Move", "Choose a cell", "Confirm the move", "Choose a facing",
            "Choose a card", "Equip", "Choose a slot", "End the turn", "Effort", "Strike first", "Use", "Trigger cards", "Area" }, hints);
        Assert.Empty(tutorial.tutorialSequences);
        Assert.False(SingletonCrossScene<HardwareButtonController>.Instance().isTutorial);
    }

    [Fact]
    public void EndedTurnGoesToTheEnemiesAndBackToThePlayer()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit first = game.GetCurrentUnit();
        Dictionary<int, CellData> cells = game.GetUnits().ToDictionary(unit => unit.id, unit => unit.GetServerUnit().GetCell());

        // the unit has actions left: the end is confirmed, and the confirmation asked for no more
        Run("click endTurnButton");
        Assert.True(game.gameUi.endTurnConfirmDialog.activeSelf);
        Run("click dontShowAgainButton");
        Run("click endTurnConfirmButton");
        Assert.False(SettingsUI.IsShowEndTurnConfirmation());
        Assert.False(game.gameUi.IsUnitControlsVisible());
        Assert.True(WaitForOrders(game));

        // the first enemy of the round acted: it came closer
        Unit next = game.GetCurrentUnit();
        Assert.NotSame(first, next);
        Assert.True(game.IsOurTeam(next.team));
        Assert.Contains(game.GetUnits(), unit => !game.IsOurTeam(unit.team) && unit.GetServerUnit().GetCell() != cells[unit.id]);
        // the unit that passed without a card took the effort of a skipped turn
        Assert.Equal(4, first.GetServerUnit().GetEffort());
    }

    [Fact]
    public void DroppedCardsAreReplacedAndEndTheUnitsActions()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit unit = game.GetCurrentUnit();
        List<int> kept = unit.GetHand().Skip(2).Select(card => card.id).ToList();

        Run("click dropCardsButton");
        Assert.True(game.gameUi.dropCardsHintDialog.activeSelf);
        Assert.False(game.gameUi.endTurn.activeSelf);
        TapCard(game, 0);
        TapCard(game, 1);
        Assert.True(game.gameUi.dropCardsConfirmDialog.activeSelf);
        Run("click dropCardsConfirmButton");
        Run("frames 10");

        Assert.Equal(ServerUnit.HAND_SIZE, unit.GetHand().Count);
        Assert.Equal(kept, unit.GetHand().Take(4).Select(card => card.id).ToList());
        Assert.Equal(0, unit.GetActionsLeft());
        Assert.Equal(6, unit.GetServerUnit().GetEffort());
        Assert.False(unit.CanDropCards());
        // the turn ends by its button
        Assert.True(game.gameUi.endTurn.activeSelf);
    }

    [Fact]
    public void CardUsedOnAnEnemyTakesItsHealth()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit target = null;
        for (int turn = 0; turn < MAX_TURNS && target == null; turn++)
        {
            target = ChooseTargetToHit(game);
            if (target == null)
            {
                EndTurn(game);
                Assert.True(WaitForOrders(game));
            }
        }
        Assert.NotNull(target);
        // the chosen enemy's cell shows the enemy card's hover
        Assert.Equal("cellTargetSelected", target.cell.GetComponent<Renderer>().sharedMaterial.name);

        Unit unit = game.GetCurrentUnit();
        int health = target.GetServerUnit().health;
        int handSize = unit.GetHand().Count;

        // the chosen target tapped again: the card is used on it
        Run("click Target0");
        Assert.True(WaitForOrders(game));

        Assert.True(target.GetServerUnit().health < health);
        Assert.Equal(target.GetServerUnit().health, target.GetHealth().health);
        Assert.Equal(handSize - 1, unit.GetHand().Count);
        Assert.Equal(1, unit.GetActionsLeft());
    }

    [Fact]
    public void WeaponCardIsEquippedToTheFreeSlot()
    {
        GameLogic game = StartMission("1_01_jungle");

        // the hero starts with a bolt pistol in his first slot; a one-handed weapon card goes to the other
        int index = PlayUntilHeroHas(game, (unit, card) => card.IsEquip() &&
            card.handType == CardData.HandType.OneHanded && !unit.GetEquipment()[1].HasCard());
        Assert.True(index >= 0, "no weapon card came to the hero");
        Unit hero = game.GetCurrentUnit();
        CardData weapon = hero.GetHand()[index];
        int copies = hero.GetHand().Count(card => card == weapon);

        TapCard(game, index);
        Run("click equipButton");
        Assert.True(game.gameUi.equipHintDialog.activeSelf);
        Run("click EquipSlot1");
        Assert.True(WaitForOrders(game));

        Assert.Same(weapon, hero.GetEquipment()[1].card);
        Assert.Equal(weapon.ammoCapacity, hero.GetEquipment()[1].ammoCapacity);
        Assert.Equal(copies - 1, hero.GetHand().Count(card => card == weapon));
        Assert.Equal(1, hero.GetActionsLeft());
        Assert.True(hero.GetWeaponHolder().HasWeapon());
    }

    // The unit's first slot is fired at an enemy in range, then reloaded with a hand card of its ammo:
    // the unit steps toward the enemies until one is in range, and the turns go on until it has the card
    [Fact]
    public void FiredWeaponIsReloadedWithACardOfItsAmmo()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit unit = null;
        for (int turn = 0; turn < MAX_TURNS && unit == null; turn++)
        {
            Unit current = game.GetCurrentUnit();
            if (current.GetEquipment()[0].HasCard())
            {
                Run("click EquipSlot0");
                Run("send GameUI OnUseClick");
                if (game.gameUi.targetsIcons[0].gameObject.activeSelf)
                {
                    Run("click Target0");
                    Run("click Target0");
                    Assert.True(WaitForOrders(game));
                    unit = current;
                    continue;
                }
                Run("send GameUI OnCancelLogicClick");
                StepTowardTheEnemies(game);
            }
            EndTurn(game);
            Assert.True(WaitForOrders(game));
        }
        Assert.NotNull(unit);
        CardData weapon = unit.GetEquipment()[0].card;
        Assert.True(unit.GetEquipment()[0].ammoCapacity < weapon.ammoCapacity);

        // the weapon is the hero's: the other unit of the squad has none
        Assert.True(unit.IsMainHero());
        int index = PlayUntilHeroHas(game, (hero, card) => hero.CanReload(card, 0));
        Assert.True(index >= 0, "no card of the weapon's ammo came");
        CardData ammo = unit.GetHand()[index];
        int copies = unit.GetHand().Count(card => card == ammo);

        TapCard(game, index);
        Run("click reloadButton");
        Assert.True(game.gameUi.reloadHintDialog.activeSelf);
        Run("click EquipSlot0");
        Assert.True(WaitForOrders(game));

        // the same weapon, its ammo full again
        Assert.Same(weapon, unit.GetEquipment()[0].card);
        Assert.Equal(weapon.ammoCapacity, unit.GetEquipment()[0].ammoCapacity);
        Assert.Equal(copies - 1, unit.GetHand().Count(card => card == ammo));
    }

    // The menu's Restart, confirmed: the level is loaded again
    private static GameLogic Restart(GameLogic game)
    {
        Run("click menuButton");
        Run("click ButtonRestart");
        Assert.True(MessageBox.IsShowing());
        game.gameUi.messageBox.OnButtonClick(game.gameUi.messageBox.leftButton.gameObject);
        Run("frames 10");
        return SingletonOneScene<GameLogic>.Instance();
    }

    [Fact]
    public void RestartPlaysTheLevelAgainFromItsStart()
    {
        GameLogic game = StartMission("0_01_jungle");
        EndTurn(game);
        Assert.True(WaitForOrders(game));

        GameLogic restarted = Restart(game);
        Assert.NotSame(game, restarted);
        Assert.Equal("0_01_jungle", ApplicationWrapper.loadedLevelName);
        Assert.True(WaitForOrders(restarted));
        Assert.All(restarted.GetUnits(), unit => Assert.Equal(0, unit.GetServerUnit().GetEffort()));
    }

    // Each unit on the board: its id, cell and health
    private static List<string> Board(GameLogic game)
    {
        return game.GetUnits().OrderBy(unit => unit.id).Select(unit => unit.id + " " + unit.GetServerUnit().GetCell().i + "," +
            unit.GetServerUnit().GetCell().j + " " + unit.GetServerUnit().health).ToList();
    }

    // The game quit midway (cards dropped in the player's second turn) and the mission started again
    // from the same save folder: the board, the turn and the hand are where they were
    [Fact]
    public void MissionQuitMidwayResumesWhereItWas()
    {
        GameLogic game = StartMission("0_01_jungle");
        EndTurn(game);
        Assert.True(WaitForOrders(game));
        DropTwoCards(game);
        Unit unit = game.GetCurrentUnit();
        List<int> hand = unit.GetHand().Select(card => card.id).ToList();
        int turn = game.GetLevel().currentTurn;
        List<string> board = Board(game);
        Run("quit");

        GameLogic resumed = StartMission("0_01_jungle");
        Assert.True(resumed.IsGameFromSave());
        Assert.Equal(turn, resumed.GetLevel().currentTurn);
        Assert.Equal(board, Board(resumed));
        Unit current = resumed.GetCurrentUnit();
        Assert.Equal(unit.id, current.id);
        Assert.Equal(hand, current.GetHand().Select(card => card.id).ToList());
        Assert.Equal(0, current.GetActionsLeft());
        // the turns go on
        EndTurn(resumed);
        Assert.True(WaitForOrders(resumed));
    }

    [Fact]
    public void AbortFromTheMenuGoesBackToTheLobby()
    {
        GameLogic game = StartFirstMissionFromTheLobby();

        Run("click menuButton");
        Assert.True(game.gameUi.menuDialog.activeSelf);
        // the menu's settings are the settings window
        Run("click ButtonSettings");
        Assert.True(Program.Find("SettingsUI").activeInHierarchy);
        Run("send SettingsUI OnGridClick");
        Assert.True(SettingsUI.IsVisibleGrid());
        Run("send SettingsUI OnCloseSettingsClick");
        Run("click ButtonLobby");
        Assert.True(MessageBox.IsShowing());
        game.gameUi.messageBox.OnButtonClick(game.gameUi.messageBox.leftButton.gameObject);
        Run("frames 10");

        Assert.Equal("Lobby", ApplicationWrapper.loadedLevelName);
        Assert.False(SingletonOneScene<GameLogic>.IsExists());
        Assert.False(Utils.LoadAccount().IsChallengeCompleted(1));

        // the tutorial left unfinished, the back button works again: it closes the day's reward
        Assert.Equal("screenDailyReward", SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName());
        Run("key Escape");
        Run("frames 2");
        Assert.Equal("_MainLobbyScreen", SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName());

        // the lost mission starts anew at its next start
        GameLogic again = StartFirstMissionFromTheLobby();
        Assert.False(again.IsGameFromSave());
        Assert.Equal(1, again.GetLevel().currentTurn);
    }
}
