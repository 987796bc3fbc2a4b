/*
 * Plays stage build 3 through pointer input and checks its rules one at a time. Game.Drag walks a
 * path of tiles, and Device.Drag takes world points built by W. Hold presses and moves without
 * releasing, so Lit can read which tiles the current path covers from each tile's visible animator
 * flag. Within polls a condition while game time advances, for outcomes that wait on animations.
 * Paths along row z = 0 ending at (1,0), (2,0), (3,0), (4,0), (5,0) and (6,0) pick up a coin, the
 * clue, a life, a bullet, the brick and the pistol.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A stage (build 3): its HUD, paths, pick-ups, box, attacks, camera, sounds and gas trap.</summary>
public class StageTests
{
    static Player P => Game.Find<Player>();
    static Zombie Z(string name) => Game.Find<Zombie>(name);
    static Camera Main => Game.Find<CameraController>().GetComponent<Camera>();
    static Transform Cam => Main.transform;
    /// <summary>
    /// Tiles are named "Tile x,z"; a tile on the path has its animator's visible flag set.
    /// </summary>
    static bool Lit(int x, int z) => Device.Find($"Tile {x},{z}").GetComponent<Animator>().GetBool("visible");
    /// <summary>
    /// Keeps the screen point of the last tile passed through S, so a test can release the pointer
    /// where Hold left it.
    /// </summary>
    static Vector2 last;
    static Vector2 S((int x, int z) t) => last = Device.WorldToScreen(new Vector3(t.x, 0, t.z));

    /// <summary>Presses on the first tile and moves over the others, still holding.</summary>
    static void Hold(params (int, int)[] tiles)
    {
        // The pointer stays down, so the caller must finish with Device.PointerUp(last).
        Device.PointerDown(S(tiles[0]));
        foreach (var t in tiles.Skip(1)) Device.PointerMove(S(t));
    }

    /// <summary>Waits up to that many seconds of game time for the condition.</summary>
    static bool Within(float seconds, System.Func<bool> condition)
    {
        // Checks the condition, then lets 0.05 s of game time pass, until the seconds run out; one
        // last check follows the final wait. For 4 s that is up to 80 waits and 81 checks, and it
        // returns true at the first success.
        for (var t = 0f; t < seconds; t += 0.05f, Engine.Wait(0.05f))
            if (condition()) return true;
        return condition();
    }

    /// <summary>
    /// Matches a sound in Device.Show's listing, where the clip name follows two spaces and comes
    /// before its volume.
    /// </summary>
    static bool Heard(string clip, float seconds = 5) => Within(seconds, () => Device.Show().Contains($"  {clip} (volume"));

    /// <summary>
    /// A path from the start that steps up to row 1 at x 1 and ends at (3,1); Along appends more
    /// tiles to it.
    /// </summary>
    static readonly (int, int)[] Row1 = { (0, 0), (1, 0), (1, 1), (2, 1), (3, 1) };
    static (int, int)[] Along(params (int, int)[] more) => Row1.Concat(more).ToArray();
    static Vector3[] W((int x, int z)[] tiles) => tiles.Select(t => new Vector3(t.x, 0, t.z)).ToArray();
    /// <summary>
    /// Row0(3) gives (0,0), (1,0), (2,0), (3,0).
    /// </summary>
    static (int, int)[] Row0(int to) => Enumerable.Range(0, to + 1).Select(x => (x, 0)).ToArray();

    [Fact]
    public void HudFollowsInventoriesAndFadesInFromBlack()
    {
        Game.Start(3);
        Game.Inventory.life = 3;
        Game.Inventory.money = 100;
        Game.Inventory.bullets = 2;
        Game.Drag((0, 0), (1, 0));
        Engine.Wait(1);
        Assert.True(P.temporaryInventory.money > 0);
        Assert.Equal("3", Game.Text("lifeText"));
        // The money text adds saved and stage coins.
        Assert.Equal((100 + P.temporaryInventory.money).ToString(), Game.Text("moneyText"));
        Assert.Equal("2", Game.Text("bulletText"));

        GameManager.instance.Restart();
        Engine.Step(2);
        // Two frames after a restart the fade image is nearly opaque, and it is removed once the
        // scene has faded in.
        Assert.True(Game.Find<Image>("fadeImage").color.a > 0.9f);
        Engine.Wait(1.2f);
        Assert.Null(Device.Find("fadeImage"));
    }

    [Fact]
    public void PathWalksAfterSavingTheTurn()
    {
        Game.Start(3);
        Game.Drag((0, 0), (0, 1), (0, 2), (1, 2));
        Assert.Equal((1, 2), Game.Tile("Player"));
        // The turn is saved before the walk, so undoing it puts the player back at the start.
        GameManager.instance.UndoLastTurn();
        Engine.Wait(1);
        Assert.Equal((0, 0), Game.Tile("Player"));
    }

    [Fact]
    public void CoinGoesToStageMoneyAndATenthOnReplay()
    {
        Game.Start(3);
        Game.Drag((0, 0), (1, 0));
        var coins = P.temporaryInventory.money;
        // A first coin gives 52 to 63, and completing the stage moves it into saved money.
        Assert.InRange(coins, 52, 63);
        GameManager.instance.StageCompleted();
        Engine.Wait(1);
        Assert.Equal(coins, Game.Inventory.money);
        Device.Click("restartButton");
        Engine.Wait(2);
        Game.Drag((0, 0), (1, 0));
        // On replay the same coin gives a tenth: 52 to 63 becomes 5 or 6.
        Assert.InRange(P.temporaryInventory.money, 5, 6);
    }

    [Fact]
    public void ClueOpensItsMenuAndIsRecordedForTheReport()
    {
        Game.Start(3);
        Game.Drag(Row0(2));
        Assert.True(Game.IsOpen<ClueFoundMenu>());
        // The clue's id, 3, goes to the stage inventory. Completing the stage saves it and strikes
        // through the report's clue line.
        Assert.Equal(3, P.temporaryInventory.clue);
        Device.Click("ClueFoundMenu(Clone)/closeButton");
        Engine.Wait(1);
        GameManager.instance.StageCompleted();
        Engine.Wait(1);
        Assert.Equal(FontStyles.Strikethrough, Game.Find<TextMeshProUGUI>("clueFoundTextMesh").fontStyle);
        Assert.Contains(3, Game.Inventory.clues);
    }

    [Fact]
    public void LifeAndBulletPickUpsWithTheirMenus()
    {
        Game.Start(3);
        Device.Drag(W(Row0(3)));
        Assert.True(Within(4, () => Game.IsOpen<LifeFoundMenu>()));
        // The life goes to the saved inventory at once (5 to 6), while the bullet goes to the
        // stage inventory and the HUD shows it.
        Assert.Equal(6, Game.Inventory.life);
        Assert.True(Within(5, () => !Game.IsOpen<LifeFoundMenu>()));
        Engine.Wait(2);
        Device.Drag(new Vector3(3, 0, 0), new Vector3(4, 0, 0));
        Assert.True(Within(4, () => Game.IsOpen<BulletFoundMenu>()));
        Assert.Equal(1, P.temporaryInventory.bullets);
        Engine.Wait(1);
        Assert.Equal("1", Game.Text("bulletText"));
    }

    [Fact]
    public void BrickIsCountedWithItsShowOff()
    {
        Game.Start(3);
        Device.Drag(W(Row0(5)));
        Assert.True(Within(4, () => Game.IsOpen<ItemShowOffMenu>()));
        // The brick is counted and brings its use button.
        Assert.Equal(1, P.brickCount);
        Assert.NotNull(Device.Find("useBrickButton"));

        // A scene object is shown under the camera its end point is given for, and kept.
        Assert.True(Within(4, () => !Game.IsOpen<ItemShowOffMenu>()));
        var item = new GameObject("scene item");
        var other = new GameObject("other camera").AddComponent<Camera>();
        // With SetItem(item, false) and an end point on another camera, the item ends up under
        // that camera and outlives the menu; Unity's null check would be true for a destroyed
        // object.
        ItemShowOffMenu.Show().SetItem(item, false).SetFinalUIPos(Vector3.zero, other).Run();
        Assert.Same(other.transform, item.transform.parent);
        Assert.True(Within(4, () => !Game.IsOpen<ItemShowOffMenu>()));
        Assert.True(item != null);
    }

    [Fact]
    public void PistolShowsOffTalksAndGivesItsButton()
    {
        Game.Start(3);
        Assert.False(Game.Find<Button>("usePistolButton").interactable);
        Device.Drag(W(Row0(6)));
        Assert.True(Within(4, () => Game.IsOpen<ItemShowOffMenu>()));
        Assert.True(Within(4, () => Game.IsOpen<DialogMenu>()));
        Assert.Equal("A pistol! It has three bullets.", Game.Text("DialogMenu(Clone)/text"));
        Device.Click("nextButton");
        Assert.Equal("Press the pistol button, then a zombie, to shoot.", Game.Text("DialogMenu(Clone)/text"));
        Device.Click("nextButton");
        Assert.True(Within(2, () => !Game.IsOpen<DialogMenu>()));
        Engine.Wait(4);
        // The pistol goes to the stage inventory, and its button turns on after the dialog and
        // show-off end.
        Assert.True(P.temporaryInventory.gotPistol);
        Assert.True(Game.Find<Button>("usePistolButton").interactable);
    }

    [Fact]
    public void DoorOpens()
    {
        Game.Start(3);
        var door = Game.Find<Door>();
        Game.Drag(Along((4, 1), (5, 1), (6, 1), (6, 2), (6, 3), (6, 4)));
        Assert.True(door.alreadyInteracted);
        // Walking through marks the door interacted and turns doorTransform to 90 degrees.
        Assert.Equal(90, Mathf.RoundToInt(Device.Find("doorTransform").transform.eulerAngles.y));
    }

    [Fact]
    public void ControlPanelPullsLeverShowsCutsceneAndSwitchesTheTrapOff()
    {
        Game.Start(3);
        Device.Drag(W(Row0(8)));
        Assert.True(Within(5, () => Device.Find("CutsceneCamera") != null));
        // While the cutscene camera exists, the main camera is off, the lever animates and the gas
        // trap's collider is disabled. The main camera comes back once the cutscene camera is
        // gone.
        Assert.False(Main.enabled);
        Assert.True(Device.Find("lever").GetComponent<Animation>().isPlaying);
        Assert.False(Device.Find("GasTrap").GetComponent<BoxCollider>().enabled);
        Assert.True(Within(3, () => Device.Find("CutsceneCamera") == null));
        Assert.True(Main.enabled);
    }

    [Fact]
    public void BoxAndPlayerMoveAlongTheChosenLine()
    {
        Game.Start(3);
        Game.Drag(Along((4, 1), (4, 2)));
        Assert.Equal((4, 2), Game.Tile("Player"));
        Game.Drag((4, 3), (4, 4));
        // The box moves one tile on to (4,4), and the player takes its old tile.
        Assert.Equal((4, 4), Game.Tile("Box"));
        Assert.Equal((4, 3), Game.Tile("Player"));
    }

    [Fact]
    public void StabFromBehind()
    {
        Game.Start(3);
        Game.Drag((0, 0), (1, 0), (1, 1), (1, 2), (1, 3), (1, 4));
        // A path ending on Z1's tile, (1,4), approached from behind, kills it.
        Assert.True(Z("Z1").isDead);
    }

    [Fact]
    public void TwoTargetsInOnePathComboUnderTheCinematicCamera()
    {
        Game.Start(3);
        var cinematic = Game.Find<CameraController>().GetModule<CinematicModule>();
        Device.Drag(W(Along((3, 2), (3, 3), (3, 4), (3, 5))));
        // A path through two zombies switches the camera to cinematic mode while Z2 dies, then
        // back out with Z3 dead.
        Assert.True(Within(8, () => cinematic.inCinematicMode));
        Assert.True(Z("Z2").isDead);
        Assert.True(Within(8, () => !cinematic.inCinematicMode));
        Assert.True(Z("Z3").isDead);
    }

    [Fact]
    public void PistolShotUsesABulletAndWithoutOneSaysNoAmmo()
    {
        Game.Start(3);
        Game.Inventory.gotPistol = true;
        Game.Inventory.bullets = 1;
        // Pistol and bullet are set in the saved inventory, and the restart lets the stage pick
        // them up.
        GameManager.instance.Restart();
        Engine.Wait(1.5f);
        Device.Click("usePistolButton");
        // The tap targets Z1 at (1,4), and the shot spends the saved bullet, 1 to 0.
        Device.Tap(new Vector3(1, 0, 4));
        Engine.Wait(4);
        Assert.True(Z("Z1").isDead);
        Assert.Equal(0, Game.Inventory.bullets);
        Device.Click("usePistolButton");
        // Pressing the pistol button with no bullet shows No Ammo.
        Assert.True(Game.IsOpen<SimpleNotificationMenu>());
        Assert.Equal("No Ammo", Game.Text("messageText"));
    }

    [Fact]
    public void CameraFollowsThePlayer()
    {
        Game.Start(3);
        var start = Cam.position;
        Game.Drag(Along((4, 1), (5, 1), (6, 1), (7, 1), (8, 1), (9, 1)));
        // After the walk to (9,1) the camera has moved right by over 2 units.
        Assert.True(Cam.position.x > start.x + 2);
    }

    [Fact]
    public void CameraPansWithinItsBoxAndShowsThePanorama()
    {
        Game.Start(3);
        var start = Cam.position;
        Device.Drag(new Vector3(6, 0, 2), new Vector3(2, 0, 2));
        // Dragging the view leftward moves the camera right, against the pointer.
        Assert.True(Cam.position.x > start.x + 2);
        // A drag released over the UI still ends.
        Hold((6, 2), (4, 2));
        Device.Press("lifeText");
        Device.PointerUp(last);
        Device.Release("lifeText");
        // The pointer was released over a UI element, yet the drag module no longer reports
        // dragging.
        Assert.False(Game.Find<CameraController>().GetModule<DragModule>().isPlayerDragging);
        for (var i = 0; i < 3; i++) Game.Drag((6, 2), (2, 2));
        // The box's right side (x 24.5) less half the view's width (12.3).
        Assert.InRange(Cam.position.x, 12.1f, 12.3f);

        Device.Press("togglePanoramaModeButton");
        Engine.Wait(3);
        // Holding the panorama button lifts the camera above 19.9, lights every tile and outlines
        // zombies; releasing it undoes all three.
        Assert.True(Cam.position.y > 19.9f);
        Assert.True(Lit(9, 5) && Lit(0, 0));
        Assert.NotNull(Device.Find("Z1/outline"));
        Device.Release("togglePanoramaModeButton");
        Engine.Wait(3);
        Assert.True(Cam.position.y < 12.2f);
        Assert.False(Lit(9, 5));
        Assert.Null(Device.Find("Z1/outline"));
    }

    [Fact]
    public void MenuAndPickUpSounds()
    {
        Game.Start(3);
        Device.Drag(W(Row0(3)));
        // Picking up the coin or life plays this clip, and the life menu's open and close sounds
        // follow.
        Assert.True(Heard("coleta moeda/vida"));
        Assert.True(Heard("menu-open", 0.5f));
        Assert.True(Heard("menu-close"));
    }

    [Fact]
    public void FootstepsFollowTheGround()
    {
        Game.Start(3);
        Device.Drag(W(Row0(4)));
        Assert.True(Heard("step on grass", 1));
        Assert.True(Heard("step on metal", 1));
        Engine.Wait(6);
        Device.Drag(new Vector3(4, 0, 0), new Vector3(4, 0, 1), new Vector3(5, 0, 1));
        // Any clip whose name contains step counts here, whatever the ground.
        Assert.True(Heard("step", 1));
    }

    [Fact]
    public void EnvironmentSoundsOnTimerAndInTheWindVolume()
    {
        Game.Start(3);
        // No source holds the wind clip at the start; it plays only once the player walks up to
        // (0,2).
        Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), source => source.clip?.name == "wind");
        // The groan comes within 8 s without any input.
        Assert.True(Heard("zombie groan", 8));
        Device.Drag(new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, 2));
        Assert.True(Heard("wind", 2));
    }

    [Fact]
    public void GasKillsThePlayerAndAZombieThatStaysDead()
    {
        Game.Start(3);
        Game.Drag((0, 0), (0, 1));
        // Walking to (0,1) is enough for Z6 to die, and the restart leaves it dead.
        Assert.True(Z("Z6").isDead);
        GameManager.instance.Restart();
        Engine.Wait(1.5f);
        Assert.True(Z("Z6").isDead);
        Game.Drag(Along((4, 1), (5, 1), (6, 1), (7, 1), (8, 1), (9, 1), (9, 0)));
        Engine.Wait(1);
        Assert.True(P.isDead);
        Assert.True(P.anim.GetBool("on_die_by_gas"));
        // Walking onto (9,0) kills the player by gas and costs a saved life, 5 to 4.
        Assert.Equal(4, Game.Inventory.life);
    }

    // Path rules, read from the tiles lit while the pointer is held.

    [Fact]
    public void PathStartsOnThePlayersTileAndTakesOnlyNeighbours()
    {
        Game.Start(3);
        Hold((1, 0), (2, 0));
        // A path that starts off the player's tile lights nothing.
        Assert.False(Lit(2, 0));
        Device.PointerUp(last);
        Engine.Wait(1);
        Hold((0, 0), (0, 2));
        // (0,2) is not a neighbour of (0,0), so it stays unlit and the player does not move.
        Assert.False(Lit(0, 2));
        Device.PointerUp(last);
        Engine.Wait(2);
        Assert.Equal((0, 0), Game.Tile("Player"));
    }

    [Fact]
    public void PathDoesNotCrossTheWall()
    {
        Game.Start(3);
        Game.Drag((0, 0), (0, 1), (1, 1), (2, 1));
        // The path cannot enter (1,1) from (0,1), so the player walks only to (0,1).
        Assert.Equal((0, 1), Game.Tile("Player"));
    }

    [Fact]
    public void DraggingBackShortensThePath()
    {
        Game.Start(3);
        Hold((0, 0), (0, 1), (0, 2), (0, 3), (0, 2));
        // Moving back onto (0,2) drops (0,3) from the path.
        Assert.False(Lit(0, 3));
        Assert.True(Lit(0, 2));
        Device.PointerUp(last);
        Engine.Wait(3);
        Assert.Equal((0, 2), Game.Tile("Player"));
    }

    [Fact]
    public void AtMostTwoTargetsAndTheSecondAtMostTwoTilesPastAZombie()
    {
        Game.Start(3);
        // By (3,5) this path has reached two targets, so it cannot go on to (4,5).
        Hold(Along((3, 2), (3, 3), (3, 4), (3, 5), (4, 5)));
        Assert.True(Lit(3, 5));
        Assert.False(Lit(4, 5));
        Device.PointerUp(last);

        // Start(3) again begins a fresh stage for the second case.
        Game.Start(3);
        Hold((0, 0), (1, 0), (1, 1), (1, 2), (1, 3), (1, 4), (1, 5), (2, 5), (3, 5));
        Assert.True(Lit(2, 5));
        // Past Z1 at (1,4) the path may run two tiles, (1,5) and (2,5), but not a third.
        Assert.False(Lit(3, 5));
        foreach (var t in new[] { (2, 5), (1, 5), (1, 4), (2, 4), (3, 4) }) Device.PointerMove(S(t));
        // Backing up to (1,4) drops (2,5) and (1,5), so the two tiles after Z1 can instead be
        // (2,4) and (3,4).
        Assert.False(Lit(2, 5));
        Assert.True(Lit(3, 4));
        Device.PointerUp(last);
    }
}
