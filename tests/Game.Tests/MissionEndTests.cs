using System;
using System.Linq;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using Xunit;

// The ends of the fights and of the mission, driven as the player does: the HUD's buttons (commands),
// the hand cards the player taps, and frames. The decks and the AI draw at random, so a test plays the
// player's turns until the state it needs is reached, within a bound.
public class MissionEndTests : MissionTest
{
    private const int MAX_TURNS = 40;
    private int qteTaps;

    // Frames until a unit of the player's waits for orders, or the mission has ended
    protected override bool WaitForOrders(GameLogic game, int maxFrames = 3000)
    {
        for (int frame = 0; frame < maxFrames; frame += 5)
        {
            if (Ended(game) || WaitsForOrders(game))
            {
                return true;
            }
            // a hero's message waits for the player's tap; a rage attack's window counts the taps
            if (game.gameUi.IsShowsGameMessage())
            {
                Run("send GameUI OnNextGameMessageClick");
            }
            if (SingletonOneScene<QuickTimeEventManager>.Instance().quickTimeEventUI.gameObject.activeSelf)
            {
                Run("click QuickTimeEventUI");
                qteTaps++;
            }
            Run("frames 5");
        }
        return false;
    }

    private bool Ended(GameLogic game)
    {
        return game.gameUi.victoryDialog.activeSelf || game.gameUi.defeatDialog.activeSelf;
    }

    private int Damage(CardData card)
    {
        return card.actionParameters.Length > 0 ? card.actionParameters[0] : 0;
    }

    // The current unit uses a damage card of its hand on an enemy the card can reach; with kill set only
    // on an enemy the hit surely kills. The target the card shows first is tapped to choose it, the
    // chosen one tapped again to use the card. Returns the enemy hit, or null.
    private Unit HitAnEnemy(GameLogic game, bool kill)
    {
        Unit unit = game.GetCurrentUnit();
        for (int index = 0; index < unit.GetHand().Count && unit.GetActionsLeft() > 0; index++)
        {
            CardData card = unit.GetHand()[index];
            if (card.selectionType != CardData.SelectionType.Unit || card.targetType != CardData.TargetType.Enemy || !card.HasDamage())
            {
                continue;
            }

            TapCard(game, index);
            Run("send GameUI OnUseClick");
            for (int k = 0; k < game.gameUi.targetsIcons.Length && game.gameUi.targetsIcons[k].gameObject.activeSelf; k++)
            {
                Run("click Target" + k);
                UseCardLogic use = (UseCardLogic)game.GetLogicProcessor().GetLogic();
                Unit target = game.FindUnit(use.GetSelectLogic().GetTarget());
                if (target != null && (!kill || target.GetServerUnit().health <= Damage(card)))
                {
                    Run("click Target" + k);
                    Assert.True(WaitForOrders(game));
                    return target;
                }
            }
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
                HitAnEnemy(game, false);
                EndTurn(game);
                Assert.True(WaitForOrders(game));
                Assert.False(Ended(game));
            }
        }
        Assert.False(ReferenceEquals(killed, null), "no enemy came within a killing hit");
        Run("frames 60");

        Assert.True(killed.GetServerUnit().IsDead());
        Assert.Null(killed.GetServerUnit().GetCell());
        Assert.True(killed == null);
        Assert.DoesNotContain(game.GetUnits(), unit => ReferenceEquals(unit, killed));
        Assert.Null(game.FindUnit(killed.cell));
    }

    [Fact]
    public void HeroKilledOffersTheReviveAndTheRevivedHeroPlaysOn()
    {
        GameLogic game = StartMission("0_01_jungle");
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
        Assert.Equal(0, Utils.LoadAccount().cash[2]);
        // the turns go on
        EndTurn(game);
        Assert.True(WaitForOrders(game));
    }

    // The hero's rage fills as he is hurt; his next hit runs the quick-time window, which takes the
    // player's taps, and spends the rage
    [Fact]
    public void EnragedHerosHitRunsTheQuickTimeEventAndSpendsTheRage()
    {
        GameLogic game = StartMission("0_01_jungle");
        Unit hero = game.GetUnits().Single(unit => unit.IsMainHero());
        Unit target = null;
        for (int turn = 0; turn < MAX_TURNS && target == null; turn++)
        {
            if (game.GetCurrentUnit() == hero && hero.GetServerUnit().CanUseRage())
            {
                target = HitAnEnemy(game, false);
                if (target == null && hero.CanDropCards())
                {
                    DropTwoCards(game);
                }
            }
            if (target == null)
            {
                EndTurn(game);
                Assert.True(WaitForOrders(game));
                // a fallen hero is revived, his rage full
                if (game.gameUi.defeatDialog.activeSelf)
                {
                    Run("click reviveButton");
                    Run("click reviveConfirmButton");
                    Assert.True(WaitForOrders(game));
                }
            }
        }
        Assert.NotNull(target);

        Assert.True(qteTaps > 0);
        Assert.False(hero.GetServerUnit().IsRageFull());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void EveryEnemyKilledWinsTheMissionWithItsRewardAndOpensTheNext()
    {
        GameLogic game = StartFirstMissionFromTheLobby();
        AccountData before = Utils.LoadAccount();
        Assert.False(before.IsMissionAvailable(MissionsDB.Get(2)));

        for (int turn = 0; turn < MAX_TURNS && !Ended(game); turn++)
        {
            while (!Ended(game) && HitAnEnemy(game, false) != null)
            {
            }
            if (!Ended(game))
            {
                EndTurn(game);
                Assert.True(WaitForOrders(game));
            }
        }
        Assert.True(game.gameUi.victoryDialog.activeSelf, "the enemies outlived the hero's turns");
        Assert.DoesNotContain(game.GetUnits(), unit => unit != null && !game.IsOurTeam(unit.team));

        // the victory screen follows the victory popup, with the mission's challenges: the victory's completes and earns
        // its skull of experience
        Run("frames 200");
        VictoryChallengesScreenUI screen = game.gameUi.victoryChallengeScreen;
        Assert.True(screen.gameObject.activeSelf);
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
        for (int frame = 0; frame < 300 && ApplicationWrapper.loadedLevelName != "Lobby"; frame += 5)
        {
            Run("frames 5");
        }
        Assert.Equal("Lobby", ApplicationWrapper.loadedLevelName);
        Assert.False(ServerRequest.isTutorial);
        Assert.Empty(EngineHost.Errors);

        // the reward (credits and a Power Sword) is in the saved account, and the next mission is open
        AccountData saved = Utils.LoadAccount();
        Assert.Equal(before.cash[0] + 100, saved.cash[0]);
        Assert.Equal(before.GetCardsCount(5040) + 1, saved.GetCardsCount(5040));
        Assert.True(saved.IsMissionAvailable(MissionsDB.Get(2)));
    }
}
