/*
 * Drives stage 3 through scripted drags and clicks and checks what follows each move: zombies
 * stepping along their loops, a death opening a menu that spends a life, undo restoring the
 * player, zombies and items, and the exit writing a report and a saved inventory. Every test
 * begins with Game.Start(3), so all coordinates are that stage's tiles. Each drag is one turn
 * after which zombies act, and assertions read tiles and facing right after it, so the order of
 * drags fixes zombie state. The helpers above pick zombies, the player, a facing sign and
 * visibility by object name.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>A stage's turns: the zombies' turn, death, undo and the exit, and the rules under them.</summary>
public class TurnTests
{
    /// <summary>Along row 2 and up column 5 to the door's proxy (5,4) and the exit (5,5), out of every zombie's sight.</summary>
    static readonly (int, int)[] Route = { (0, 0), (0, 1), (0, 2), (1, 2), (2, 2), (3, 2), (4, 2), (5, 2), (5, 3), (5, 4), (5, 5) };

    static Zombie Z(string name) => Game.Find<Zombie>(name);
    static Player Player => Game.Find<Player>();
    /// <summary>
    /// Rounds the x of the forward vector, so facing +x reads 1, facing -x reads -1, and facing
    /// along z reads 0.
    /// </summary>
    static int FacingX(string name) => Mathf.RoundToInt(Device.Find(name).transform.forward.x);
    /// <summary>
    /// False both when no object is found, because the null-conditional gives null, and when the
    /// object or a parent is inactive.
    /// </summary>
    static bool Shown(string name) => Device.Find(name)?.activeInHierarchy == true;

    /// <summary>Up column 0 into (0,4), the tile on Z1's left.</summary>
    static void Die() => Game.Drag((0, 0), (0, 1), (0, 2), (0, 3), (0, 4));

    static void Exit()
    {
        // The full Route ends on the exit; the wait comes before any caller reads the report.
        Game.Drag(Route);
        Engine.Wait(2);
    }

    [Fact]
    public void ZombiesRunTheirBrainLoops()
    {
        Game.Start(3);
        Game.Drag((0, 0), (0, 1));
        Assert.Equal((7, 3), Game.Tile("Z4"));
        Assert.True(Z("Z6").isDead);
        // Stepping back is a second turn: Z4 holds (7,3) but now faces +x, and Z5 has reached
        // (9,4).
        Game.Drag((0, 1), (0, 0));
        Assert.Equal((7, 3), Game.Tile("Z4"));
        Assert.Equal(1, FacingX("Z4"));
        Assert.Equal((9, 4), Game.Tile("Z5"));

        // Right after the restart, with no move made, Z6 is already dead on (9,2).
        GameManager.instance.Restart();
        Engine.Wait(2);
        Assert.True(Z("Z6").isDead);
        Assert.Equal((9, 2), Game.Tile("Z6"));
        // Ten steps stop on the door's proxy (5,4), one short of the exit; by then Z5 stands on
        // (8,4).
        Game.Drag(Route.Take(10).ToArray());
        Assert.Equal((8, 4), Game.Tile("Z5"));
    }

    [Fact]
    public void DeathCostsALifeAndOffersWaysBack()
    {
        Game.Start(3);
        // Starting from 500 and ending at 270 shows that continuing with money costs 230.
        Game.Inventory.money = 500;
        Die();
        // A first death from the starting count leaves 4 lives; the reload below, after a third
        // death, leaves 2.
        Assert.Equal(4, Game.Inventory.life);
        Assert.True(Game.IsOpen<GameoverMenu>());
        Device.Click("continueWithMoneyButton");
        Engine.Wait(1);
        Assert.Equal(270, Game.Inventory.money);
        Assert.False(Game.IsOpen<GameoverMenu>());
        // Continue puts the player back where the fatal drag began, here (0,0), alive and with the
        // death animation flag cleared.
        Assert.Equal((0, 0), Game.Tile("Player"));
        Assert.False(Player.isDead);
        Assert.False(Player.anim.GetBool("is_dead"));

        Die();
        Device.Click("continueWithAdsButton");
        Engine.Wait(1);
        Assert.Equal((0, 0), Game.Tile("Player"));
        Assert.False(Player.isDead);

        Die();
        var stage = GameManager.instance;
        Device.Click("reloadButton");
        Engine.Wait(2);
        // Reload builds a new GameManager rather than resetting the old one.
        Assert.NotSame(stage, GameManager.instance);
        Assert.Equal(2, Game.Inventory.life);

        Die();
        Device.Click("homeButton");
        Engine.Wait(2);
        Assert.Equal(2, Game.Scene);

        Game.Start(3);
        Game.Inventory.life = 1;
        Die();
        Assert.Equal(0, Game.Inventory.life);
        // On the last life, dying opens YourLifeIsOverMenu instead of GameoverMenu, and its reload
        // button is disabled.
        Assert.False(Game.IsOpen<GameoverMenu>());
        Assert.True(Game.IsOpen<Menus.InGame.YourLifeIsOverMenu>());
        Assert.False(Game.Find<UnityEngine.UI.Button>("YourLifeIsOverMenu(Clone)/reloadButton").interactable);
    }

    [Fact]
    public void UndoRewindsEveryEntity()
    {
        Game.Start(3);
        // Three turns: onto Money at (1,0), along row 0 taking the brick, then up to the door's
        // proxy.
        Game.Drag((0, 0), (1, 0));
        Game.Drag((1, 0), (2, 0), (3, 0), (4, 0), (5, 0));
        Game.Drag((5, 0), (5, 1), (5, 2), (5, 3), (5, 4));
        Assert.True(Game.Find<Door>("Door").alreadyInteracted);
        Assert.Equal((9, 3), Game.Tile("Z4"));

        // Each UndoLastTurn rewinds exactly one drag: the door, the player and Z4 together.
        GameManager.instance.UndoLastTurn();
        Assert.False(Game.Find<Door>("Door").alreadyInteracted);
        Assert.Equal((5, 0), Game.Tile("Player"));
        Assert.Equal((7, 3), Game.Tile("Z4"));
        Assert.Equal(1, Player.brickCount);

        GameManager.instance.UndoLastTurn();
        Assert.Equal(0, Player.brickCount);
        Assert.False(Game.Find<Brick>("Brick").alreadyInteracted);
        Assert.True(Shown("brickTransform"));
        Assert.Equal((1, 0), Game.Tile("Player"));

        // The third undo reaches the stage's first state, with Money untaken, Z4 facing -x and Z6
        // alive with its Animator flag cleared.
        GameManager.instance.UndoLastTurn();
        Assert.False(Game.Find<Collectable>("Money").alreadyInteracted);
        Assert.Equal((0, 0), Game.Tile("Player"));
        Assert.Equal((9, 3), Game.Tile("Z4"));
        Assert.Equal(-1, FacingX("Z4"));
        Assert.False(Z("Z6").isDead);
        Assert.Equal((9, 2), Game.Tile("Z6"));
        Assert.False(Game.Find<Animator>("Z6").GetBool("isDead"));
    }

    [Fact]
    public void ExitEndsTheStageAndSavesItsGains()
    {
        Game.Start(3);
        Game.Drag((0, 0), (1, 0));
        Game.Drag((1, 0), (2, 0));
        // The second step opens ClueFoundMenu, which must be closed before the next drag.
        Device.Click("ClueFoundMenu(Clone)/closeButton");
        Game.Drag((2, 0), (3, 0), (4, 0), (5, 0), (6, 0));
        // Reaching (6,0) shows two screens, each passed with nextButton.
        Device.Click("nextButton");
        Engine.Wait(1);
        Device.Click("nextButton");
        Engine.Wait(2);
        // Captured before the exit so the saved money can be compared to it.
        var coins = Player.temporaryInventory.money;
        Assert.True(coins >= 52);
        // The player ends on (5,6), one tile past the exit (5,5).
        Game.Drag((6, 0), (6, 1), (5, 1), (5, 2), (5, 3), (5, 4), (5, 5));
        Engine.Wait(2);

        Assert.Equal((5, 6), Game.Tile("Player"));
        Assert.True(Game.IsOpen<StageScoreReportMenuInGame>());
        // "Good" with two skulls matches a saved score of 2.
        Assert.Equal("Good", Game.Text("scoreText"));
        Assert.True(Shown("skull2"));
        Assert.False(Shown("skull3"));
        var saved = Inventory.Load();
        Assert.Equal(coins, saved.money);
        Assert.Equal(3, saved.bullets);
        Assert.True(saved.gotPistol);
        Assert.Equal(new[] { 3 }, saved.clues);
        Assert.Equal(2, saved.stageData.Single(s => s.levelIndex == 3).score);

        Device.Click("continueButton");
        Engine.Wait(2);
        Assert.Equal(4, Game.Scene);
    }

    [Fact]
    public void BlockedMoveIsCarriedOver()
    {
        Game.Start(3);
        Game.Drag(Route.Take(6).ToArray());
        Game.Drag((3, 2), (2, 2));
        Game.Drag((2, 2), (3, 2));
        Game.Drag((3, 2), (3, 3));
        Assert.Equal((9, 3), Game.Tile("Z4"));
        // The cut-short loop also turns after its move.
        var loop = ((ZombieLoop[])typeof(Zombie).GetField("brainLoop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Z("Z4")))[0];
        loop.actions = new[] { loop.actions[0], new ZombieAction { actionType = ZombieAction.ActionType.Turn, angleToTurn = 180 } };

        // Pushing the Box onto (7,3) stops Z4 short on (8,3) and flags the move as blocked.
        Game.Drag((4, 3), (7, 3));
        Assert.Equal((7, 3), Game.Tile("Box"));
        Assert.Equal((8, 3), Game.Tile("Z4"));
        Assert.True(Z("Z4").isBlockedByFromFreeMove);

        // Once the Box moves back to (6,3), Z4 finishes the carried-over move to (7,3) and clears
        // the flag; the added turn then shows on the next drag.
        Game.Drag((7, 3), (5, 3));
        Assert.Equal((6, 3), Game.Tile("Box"));
        Assert.Equal((7, 3), Game.Tile("Z4"));
        Assert.False(Z("Z4").isBlockedByFromFreeMove);
        Assert.Equal(1, FacingX("Z4"));

        Game.Drag((5, 3), (5, 2));
        Assert.Equal((7, 3), Game.Tile("Z4"));
        Assert.Equal(-1, FacingX("Z4"));
    }

    [Fact]
    public void ZombiesSeeAheadAndAsideButNotBehind()
    {
        Game.Start(3);
        Game.Drag((0, 0), (0, 1), (0, 2), (0, 3), (1, 3));
        Assert.False(Player.isDead);

        // Each path ends beside, ahead of or in line with a zombie; the continue returns the
        // player to (1,3), where the fatal drag began.
        foreach (var path in new[]
        {
            new[] { (1, 3), (0, 3), (0, 4) },
            new[] { (1, 3), (2, 3), (2, 4) },
            new[] { (1, 3), (1, 2), (2, 2), (3, 2), (4, 2), (5, 2), (5, 3), (6, 3) }
        })
        {
            Game.Drag(path);
            Assert.True(Player.isDead);
            Device.Click("continueWithAdsButton");
            Engine.Wait(1);
            Assert.Equal((1, 3), Game.Tile("Player"));
        }
    }

    [Fact]
    public void BrickStunsForThreeTurns()
    {
        Game.Start(3);
        Game.Drag((0, 0), (1, 0), (2, 0), (3, 0), (4, 0), (5, 0));
        Device.Click("useBrickButton");
        // The tap point (7,0,3) is Z4's tile (7,3).
        Device.Tap(new Vector3(7, 0, 3));
        Engine.Wait(4);
        Assert.True(Z("Z4").isStunned);
        Game.Drag((5, 0), (5, 1));
        // Still stunned after one turn, cleared after the second, and turning again on the third.
        Assert.True(Z("Z4").isStunned);
        Game.Drag((5, 1), (5, 0));
        Assert.False(Z("Z4").isStunned);
        Assert.Equal(-1, FacingX("Z4"));
        Game.Drag((5, 0), (5, 1));
        Assert.Equal(1, FacingX("Z4"));
        Assert.Equal((7, 3), Game.Tile("Z4"));
    }

    [Fact]
    public void ReportCountsGoalsAndKeepsTheBest()
    {
        Game.Start(3);
        // Die(null) kills every zombie and the clue is set directly, so all three goals are met:
        // "Excellent", three skulls and every goal struck through.
        foreach (var zombie in Object.FindObjectsOfType<Zombie>()) zombie.Die(null);
        Player.temporaryInventory.clue = 3;
        Exit();
        Assert.Equal("Excellent", Game.Text("scoreText"));
        Assert.True(Shown("skull3"));
        foreach (var goal in new[] { "clueFoundTextMesh", "allEnemiesDeadTextMesh", "levelFinishTextMesh" })
            Assert.Equal(FontStyles.Strikethrough, Game.Find<TextMeshProUGUI>(goal).fontStyle);

        Device.Click("restartButton");
        Engine.Wait(2);
        Assert.Equal((0, 0), Game.Tile("Player"));
        Exit();
        // A bare run scores "OK" with one skull, yet the stage keeps its earlier score of 3.
        Assert.Equal("OK", Game.Text("scoreText"));
        Assert.True(Shown("skull1"));
        Assert.False(Shown("skull2"));
        Assert.NotEqual(FontStyles.Strikethrough, Game.Find<TextMeshProUGUI>("clueFoundTextMesh").fontStyle);
        Assert.Equal(3, Game.Inventory.stageData.Single().score);

        Device.Click("homeButton");
        Engine.Wait(2);
        Assert.Equal(2, Game.Scene);
    }
}
