using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using SelroVan.QuestEvents;
using Xunit;

// The ends of the fights and of the mission, driven as the player does: the HUD's buttons (commands),
// the hand cards the player taps, and frames. The decks and the AI draw at random, so a test plays the
// player's turns until the state it needs is reached, within a bound.
public class MissionEndTests : MissionTest
{
    private const int MAX_TURNS = 40;
    /// <summary>
    /// Counts every wait in which the quick-time window was open and was tapped.
    /// </summary>
    private int qteTaps;
    /// <summary>
    /// Gathers the labels of every popup seen across all waits, so a wave's popup can be checked
    /// after it has closed.
    /// </summary>
    private string popups = "";

    // the popups an arena's waves show (the one of a beaten wave stays until tapped); a rage attack's window counts the taps
    protected override void AnswerWhileWaiting(GameLogic game)
    {
        GameMessagesManager messages = game.gameUi.gameMessage;
        if (messages.popupMessage.gameObject.activeSelf || messages.popupRewardMessage.gameObject.activeSelf)
        {
            // The labels are read before the reward popup is tapped, because the tap closes it.
            popups += Run("labels");
        }
        if (messages.popupRewardMessage.gameObject.activeSelf)
        {
            Run("click PopupRewardMessageUI");
        }
        if (SingletonOneScene<QuickTimeEventManager>.Instance().quickTimeEventUI.gameObject.activeSelf)
        {
            Run("click QuickTimeEventUI");
            qteTaps++;
        }
    }

    protected override bool Ended(GameLogic game)
    {
        return game.gameUi.victoryDialog.activeSelf || game.gameUi.defeatDialog.activeSelf;
    }

    private int Damage(CardData card)
    {
        // The card's first action parameter is read as its damage. A card without parameters
        // counts as 0, so with kill set it is used only on an enemy at 0 health.
        return card.actionParameters.Length > 0 ? card.actionParameters[0] : 0;
    }

    // The current unit uses a damage card of its hand on an enemy the card can reach; with kill set only
    // on an enemy the hit surely kills. The target the card shows first is tapped to choose it, the
    // chosen one tapped again to use the card. Returns the enemy hit, or null.
    private Unit HitAnEnemy(GameLogic game, bool kill)
    {
        Unit unit = game.GetCurrentUnit();
        // Stops when the unit has no actions left. A used card returns at once, so a hand that
        // shrinks never shifts the index.
        for (int index = 0; index < unit.GetHand().Count && unit.GetActionsLeft() > 0; index++)
        {
            CardData card = unit.GetHand()[index];
            if (card.selectionType != CardData.SelectionType.Unit || card.targetType != CardData.TargetType.Enemy || !card.HasDamage())
            {
                continue;
            }

            TapCard(game, index);
            Run("send GameUI OnUseClick");
            // The targets' icons are shown in order from the first, and the first hidden one ends
            // the list.
            for (int k = 0; k < game.gameUi.targetsIcons.Length && game.gameUi.targetsIcons[k].gameObject.activeSelf; k++)
            {
                Run("click Target" + k);
                UseCardLogic use = (UseCardLogic)game.GetLogicProcessor().GetLogic();
                Unit target = game.FindUnit(use.GetSelectLogic().GetTarget());
                // A tap can select no unit; that target is passed over.
                if (target != null && (!kill || target.GetServerUnit().health <= Damage(card)))
                {
                    Run("click Target" + k);
                    Assert.True(WaitForOrders(game));
                    return target;
                }
            }
            // Cancels the unused card so the next one in the hand can be tapped.
            Run("send GameUI OnCancelLogicClick");
        }
        return null;
    }

    [Fact]
    public void EnemyKilledByACardIsGoneFromTheBoardAndTheServer()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit killed = null;
        // (a destroyed unit compares equal to null, as Unity's objects do: the reference is kept apart)
        for (int turn = 0; turn < MAX_TURNS && ReferenceEquals(killed, null); turn++)
        {
            killed = HitAnEnemy(game, true);
            if (ReferenceEquals(killed, null))
            {
                // Without a killing hit, any hit wears an enemy down toward one.
                HitAnEnemy(game, false);
                EndTurn(game);
                Assert.True(WaitForOrders(game));
                // The mission must not end before an enemy has been killed by a card.
                Assert.False(Ended(game));
            }
        }
        Assert.False(ReferenceEquals(killed, null), "no enemy came within a killing hit");
        // Lets the death play out before the board is checked.
        Run("frames 60");

        Assert.True(killed.GetServerUnit().IsDead());
        Assert.Null(killed.GetServerUnit().GetCell());
        // Unity's equality reports the object as destroyed.
        Assert.True(killed == null);
        Assert.DoesNotContain(game.GetUnits(), unit => ReferenceEquals(unit, killed));
        // The field is still read on the destroyed object: its old cell holds no unit.
        Assert.Null(game.FindUnit(killed.cell));
    }

    [Fact]
    public void UnitsStatsPanelShowsItsNumbersAndAHitChangesThem()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit hero = game.GetCurrentUnit();
        Run("frames 30");
        // A new hero's starting stats: 12 health, no effort, 6 cards, no defence.
        Assert.Contains("Health: 12\nEffort: 0\nCards: 6\nDefence: 0\n", Run("labels"));

        // The hero does nothing but end turns, so his health changes only by the enemies' hits.
        for (int turn = 0; turn < MAX_TURNS && hero.GetServerUnit().health == 12; turn++)
        {
            EndTurn(game);
            Assert.True(WaitForOrders(game));
        }
        Run("frames 30");
        Assert.NotEqual(12, hero.GetServerUnit().health);
        Assert.Equal(hero.GetServerUnit().health.ToString(), hero.GetHUD().GetStatsInstance().health.text);
    }

    [Fact]
    public void HeroKilledOffersTheReviveAndTheRevivedHeroPlaysOn()
    {
        GameLogic game = StartMission("0_01_jungle");
        // The hero never acts, so the enemies' turns are expected to kill him within the bound.
        for (int turn = 0; turn < MAX_TURNS && !Ended(game); turn++)
        {
            EndTurn(game);
            Assert.True(WaitForOrders(game));
        }
        Assert.True(game.gameUi.defeatDialog.activeSelf, "the hero outlived the enemies' turns");
        Assert.True(game.gameUi.reviveButton.activeSelf);

        // the revive costs a rune, which a new account has
        Run("click reviveButton");
        Assert.True(game.gameUi.useReviveRuneDialog.activeSelf);
        Assert.Contains("runesCountLabel: 1", Run("labels"));
        Run("click reviveConfirmButton");
        Assert.True(WaitForOrders(game));

        Assert.False(Ended(game));
        Unit hero = game.GetUnits().Single(unit => unit.IsMainHero());
        Assert.False(hero.GetServerUnit().IsDead());
        Assert.True(hero.GetServerUnit().health > 0);
        // The revive spent the account's only rune.
        Assert.Equal(0, Utils.LoadAccount().cash[2]);
        // the turns go on
        EndTurn(game);
        Assert.True(WaitForOrders(game));
    }

    // At a level's end the server's answer (offline: show, once in 300 s) shows the network's interstitial,
    // which closes at once; the hero revived and killed again, the period has not passed
    [Fact]
    public void LevelEndShowsTheInterstitialAndNotAgainWithinItsPeriod()
    {
        StringWriter log = CaptureLog();
        GameLogic game = StartMission("0_01_jungle");
        // The second death follows a revive and must not add a second interstitial to the log.
        for (int death = 0; death < 2; death++)
        {
            if (death > 0)
            {
                Run("click reviveButton");
                Run("click reviveConfirmButton");
                Assert.True(WaitForOrders(game));
            }
            for (int turn = 0; turn < MAX_TURNS && !Ended(game); turn++)
            {
                EndTurn(game);
                Assert.True(WaitForOrders(game));
            }
            Assert.True(game.gameUi.defeatDialog.activeSelf, "the hero outlived the enemies' turns");
            Run("frames 5");
            // Single, counted over the whole log, so a second showing fails on the second death.
            Assert.Single(Regex.Matches(log.ToString(), "Chartboost: interstitial"));
            Assert.False(SingletonCrossScene<AdsHelper>.Instance().IsInterstitialActive());
        }
    }

    /// <summary>
    /// A rune must be there for each revive: a new account has one, and the arena test gives more.
    /// </summary>
    private void EndTurnRevivingAFallenHero(GameLogic game)
    {
        // the hero may have fallen in the enemies' turn that followed his last action
        if (!game.gameUi.defeatDialog.activeSelf)
        {
            EndTurn(game);
            Assert.True(WaitForOrders(game));
        }
        if (game.gameUi.defeatDialog.activeSelf)
        {
            Run("click reviveButton");
            Run("click reviveConfirmButton");
            Assert.True(WaitForOrders(game));
        }
    }

    // Plays the turns until the enraged hero has hit an enemy by the given action (which answers the
    // enemy hit, or null; a killed one compares equal to null): the hero drops cards for others; a fallen
    // hero is revived, his rage full
    private Unit PlayUntilEnragedHeroHits(GameLogic game, Unit hero, Func<Unit> hit)
    {
        Unit target = null;
        for (int turn = 0; turn < MAX_TURNS && ReferenceEquals(target, null); turn++)
        {
            if (game.GetCurrentUnit() == hero && hero.GetServerUnit().CanUseRage())
            {
                target = hit();
                if (ReferenceEquals(target, null) && hero.CanDropCards())
                {
                    DropTwoCards(game);
                }
            }
            // Once a hit is made the turn is not ended, so the caller sees the state the hit left.
            if (ReferenceEquals(target, null))
            {
                // a fallen hero is revived, his rage full
                EndTurnRevivingAFallenHero(game);
            }
        }
        return target;
    }

    // The hero's rage fills as he is hurt; his next hit runs the quick-time window, which takes the
    // player's taps, and spends the rage
    [Fact]
    public void EnragedHerosHitRunsTheQuickTimeEventAndSpendsTheRage()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit hero = game.GetUnits().Single(unit => unit.IsMainHero());
        Assert.NotNull(PlayUntilEnragedHeroHits(game, hero, () => HitAnEnemy(game, false)));

        Assert.True(qteTaps > 0);
        Assert.False(hero.GetServerUnit().IsRageFull());
        // The quick-time window has left the game's time at normal speed.
        Assert.Equal(1f, Time.timeScale);
    }

    // The enraged hero throws a grenade (a card used on a cell) on an enemy's cell: the quick-time
    // window takes the taps while the throw goes on, then the grenade spends the rage and the card and hits
    [Fact]
    public void EnragedHerosGrenadeOnACellSpendsTheRageAndTheCardAndHits()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit hero = game.GetUnits().Single(unit => unit.IsMainHero());
        int handSize = 0, health = 0;
        Unit target = PlayUntilEnragedHeroHits(game, hero, () =>
        {
            // Only a damaging card that is used on a cell can serve as the grenade.
            int index = hero.GetHand().FindIndex(card => card.selectionType == CardData.SelectionType.Cell && card.HasDamage());
            if (index < 0)
            {
                return null;
            }
            // Taken before the card is used, so the spent card shows as one fewer.
            handSize = hero.GetHand().Count;
            TapCard(game, index);
            Run("send GameUI OnUseClick");
            // A copy, because the units may change while a tap plays the card.
            foreach (Unit enemy in game.GetUnits().Where(unit => !game.IsOurTeam(unit.team)).ToList())
            {
                // Each enemy's health is read before its taps, so the one returned is compared
                // with its own health.
                health = enemy.GetServerUnit().health;
                CellData cell = enemy.GetServerUnit().GetCell();
                Run("tap " + cell.i + " " + cell.j);
                // The first tap chooses the cell and the second uses the card on it.
                Run("tap " + cell.i + " " + cell.j);
                UseCardLogic use = game.GetLogicProcessor().GetLogic() as UseCardLogic;
                // Still selecting a target means the cell was out of the card's reach, so the next
                // enemy is tried.
                if (use == null || use.GetCurrentState() != UseCardLogic.State.SelectTarget)
                {
                    Assert.True(WaitForOrders(game));
                    return enemy;
                }
            }
            Run("send GameUI OnCancelLogicClick");
            return null;
        });
        Assert.False(ReferenceEquals(target, null), "the enraged hero had no grenade with an enemy in its range");

        Assert.True(qteTaps > 0);
        Assert.False(hero.GetServerUnit().IsRageFull());
        Assert.Equal(handSize - 1, hero.GetHand().Count);
        Assert.True(target.GetServerUnit().health < health);
        Assert.Equal(1f, Time.timeScale);
    }

    // The enemies hit while the hand can, then again after a step toward them
    private void HitInReach(GameLogic game, Func<bool> done)
    {
        // At most two rounds: the hits in reach, then one step, then the hits again.
        for (int step = 0; step < 2 && !done(); step++)
        {
            // Hits until no card in the hand finds a target.
            while (!done() && HitAnEnemy(game, false) != null)
            {
            }
            if (step == 0 && !done())
            {
                StepTowardTheEnemies(game);
            }
        }
    }

    [Fact]
    public void EveryEnemyKilledWinsTheMissionWithItsRewardAndOpensTheNext()
    {
        GameLogic game = StartFirstMissionFromTheLobby();
        AccountData before = Utils.LoadAccount();
        Assert.False(before.IsMissionAvailable(MissionsDB.Get(2)));

        for (int turn = 0; turn < MAX_TURNS && !game.gameUi.victoryDialog.activeSelf; turn++)
        {
            while (!Ended(game) && HitAnEnemy(game, false) != null)
            {
            }
            if (!game.gameUi.victoryDialog.activeSelf)
            {
                EndTurnRevivingAFallenHero(game);
            }
        }
        Assert.True(game.gameUi.victoryDialog.activeSelf, "the enemies outlived the hero's turns");
        // Destroyed units compare equal to null and are skipped.
        Assert.DoesNotContain(game.GetUnits(), unit => unit != null && !game.IsOurTeam(unit.team));

        // the victory screen follows the victory popup, with the mission's challenges: the victory's completes and earns
        // its skull of experience
        Run("frames 200");
        VictoryChallengesScreenUI screen = game.gameUi.victoryChallengeScreen;
        Assert.True(screen.gameObject.activeSelf);
        // Exactly one skull is lit: the victory's.
        Assert.Equal(1, screen.xpSkulls.Count(skull => skull.activeSelf && skull.transform.FindChild("Skull").gameObject.activeSelf));

        // the new player's first win is the tutorial's: its skulls' step shows first, Continue (the frame's right button)
        // closes it; the next shows the reward cards, the one after leaves them; each step is then done for good
        Assert.True(screen.skullsTutorial.activeSelf);
        Assert.Contains("skullsTutorialText: Every challenge you complete earns a skull", Run("labels"));
        Run("click rightButton 1");
        Assert.False(screen.skullsTutorial.activeSelf);
        Assert.True(Utils.IsTutorialComplete("Skulls"));
        Run("click rightButton 1");
        Assert.Contains("nameLabel: Power Sword", Run("labels"));
        Assert.True(Utils.IsTutorialComplete("Challenges"));
        Run("click rightButton 1");
        Assert.True(Utils.IsTutorialComplete("Cards"));
        // Waits up to 300 frames, 5 at a time, for the lobby to load.
        for (int frame = 0; frame < 300 && ApplicationWrapper.loadedLevelName != "Lobby"; frame += 5)
        {
            Run("frames 5");
        }
        Assert.Equal("Lobby", ApplicationWrapper.loadedLevelName);
        Assert.False(ServerRequest.isTutorial);
        Assert.Empty(EngineHost.Errors);

        // the reward (credits and a Power Sword) is in the saved account, and the next mission is open
        AccountData saved = Utils.LoadAccount();
        // cash[0] holds the credits; the mission pays 100.
        Assert.Equal(before.cash[0] + 100, saved.cash[0]);
        Assert.Equal(before.GetCardsCount(5040) + 1, saved.GetCardsCount(5040));
        Assert.True(saved.IsMissionAvailable(MissionsDB.Get(2)));
    }

    // The arena's waves come one after the other and are counted; its stop button ends it with the
    // rewards of the waves beaten
    [Fact]
    public void ArenaStoppedAfterAWaveKeepsThatWavesReward()
    {
        GameLogic game = StartMissionFromTheLobby(3, "p_arena_5");
        QuestEventManager quests = game.GetLevel().questEventManager;
        // revive runes for as many revives as the first wave takes
        ServerRequest.account.cash[2] = MAX_TURNS;
        // The credits are read from the saved account, which the arena's end writes to.
        int credits = Utils.LoadAccount().cash[0];
        Assert.True(game.gameUi.rewardButton.activeSelf);
        Assert.Equal(1, quests.GetGlobalParameterValueByName("ArenaWave"));

        for (int turn = 0; turn < MAX_TURNS && quests.GetGlobalParameterValueByName("ArenaWave") < 2; turn++)
        {
            // Hitting stops as soon as the second wave starts, so the test stops after the first
            // wave is beaten.
            HitInReach(game, () => Ended(game) || quests.GetGlobalParameterValueByName("ArenaWave") >= 2);
            if (quests.GetGlobalParameterValueByName("ArenaWave") < 2)
            {
                EndTurnRevivingAFallenHero(game);
            }
        }
        Assert.Equal(2, quests.GetGlobalParameterValueByName("ArenaWave"));
        Assert.Contains("textLabel: Wave I\n", popups);
        Assert.Contains("textLabel: Wave I complete\n", popups);
        Assert.Contains("textLabel: Wave II\n", popups);
        // the waves counter's popup tells the new wave's number
        Assert.Equal("2", ((WavesCounterUI)UnityEngine.Object.FindObjectOfType(typeof(WavesCounterUI))).popupFx.textLabel.text);

        Run("click rewardButton");
        Run("frames 30");
        Assert.True(game.gameUi.victoryDialog.activeSelf);
        AccountData saved = Utils.LoadAccount();
        Assert.Contains(4, saved.completedChallenges);
        Assert.DoesNotContain(5, saved.completedChallenges);
        // Only the beaten wave's reward is saved: 50 credits.
        Assert.Equal(credits + 50, saved.cash[0]);
    }
}
