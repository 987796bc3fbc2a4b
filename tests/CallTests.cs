/*
 * Calls the static Show entry points of in-game menus directly and checks that the inventory saves
 * itself to PlayerPrefs. Each test starts a scene by build index with Game.Start and drives it
 * through Device clicks and Game.Drag paths. Engine.Wait lets menus animate open or closed before
 * the asserts check open menus, texts and inventory values. Build 3 is a stage and build 2 the
 * main menu.
 */
using System;
using System.Linq;
using Menus.MainMenu;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Public calls that no screen reaches and the inventory's saving.</summary>
public class CallTests
{
    static bool Interactable(string name) => Game.Find<Button>(name).interactable;

    [Fact]
    public void InGameStoreSellsLivesRestartsAndQuits()
    {
        Game.Start(3);
        Game.Inventory.money = 100;
        // Walking onto (1,0) picks up a coin, which lands in the player's stage-only temporary
        // inventory, not in the saved one.
        Game.Drag((0, 0), (1, 0));
        var stageCoins = Game.Find<Player>().temporaryInventory.money;
        InGameStoreMenu.Show();
        Engine.Wait(0.5f);
        Assert.True(Game.IsOpen<InGameStoreMenu>());
        Device.Click("buy1LifeWithCoinButton");
        Assert.Equal(6, Game.Inventory.life);
        // One life costs 150 coins, taken first from the stage coins and the rest from saved
        // money. With 100 saved and, say, 55 stage coins, stage money becomes 0 and saved money
        // 100 + 55 - 150 = 5, while life rises from 5 to 6.
        Assert.Equal((0, 100 + stageCoins - 150), (Game.Find<Player>().temporaryInventory.money, Game.Inventory.money));
        // The coins left are below the three-life price, so that button is disabled.
        Assert.False(Interactable("buy3LifeWithCoinButton"));
        // With billing not paid, the real-money pack fails: an ErrorMenu opens and money is
        // unchanged.
        Device.Click("buy1000CoinsWithRealMoneyButton");
        Engine.Wait(0.5f);
        Assert.Equal(100 + stageCoins - 150, Game.Inventory.money);
        Assert.True(Game.IsOpen<ErrorMenu>());

        var stage = GameManager.instance;
        Device.Click("InGameStoreMenu(Clone)/restartButton");
        Engine.Wait(2);
        // Restarting reloads the stage, so a new GameManager instance replaces the old one while
        // the scene stays 3.
        Assert.NotSame(stage, GameManager.instance);
        Assert.Equal(3, Game.Scene);
        InGameStoreMenu.Show();
        Engine.Wait(0.5f);
        Device.Click("quitToMainMenuButton");
        Engine.Wait(2);
        Assert.Equal(2, Game.Scene);
    }

    [Fact]
    public void DialogsAnswerAndNoticesClose()
    {
        Game.Start(3);
        bool? answer = null;
        YesNoDialogMenu.Show("Sure?", yes => answer = yes);
        Engine.Wait(0.5f);
        Assert.Equal("Sure?", Game.Text("YesNoDialogMenu(Clone)/messageText"));
        Device.Click("yesButton");
        Engine.Wait(0.5f);
        Assert.True(answer);
        Assert.False(Game.IsOpen<YesNoDialogMenu>());

        // The answer arrives before the using block disposes the subscription, so it reads false
        // afterwards.
        using (YesNoDialogMenu.ShowAsObservable("Again?").Subscribe(yes => answer = yes))
        {
            Engine.Wait(0.5f);
            Assert.Equal("Again?", Game.Text("YesNoDialogMenu(Clone)/messageText"));
            Device.Click("noButton");
            Engine.Wait(0.5f);
        }
        Assert.False(answer);
        Assert.False(Game.IsOpen<YesNoDialogMenu>());

        ErrorMenu.Show("Broken");
        Engine.Wait(0.5f);
        Assert.Equal("Broken", Game.Text("errorMessageText"));
        Device.Click("ErrorMenu(Clone)/closeButton");
        Engine.Wait(0.5f);
        Assert.False(Game.IsOpen<ErrorMenu>());

        SimpleNotificationMenu.Show("Saved");
        // The notification is still open at 2.5 s and has closed by 3.5 s.
        Engine.Wait(2.5f);
        Assert.True(Game.IsOpen<SimpleNotificationMenu>());
        Assert.Equal("Saved", Game.Text("SimpleNotificationMenu(Clone)/messageText"));
        Engine.Wait(1);
        Assert.False(Game.IsOpen<SimpleNotificationMenu>());
    }

    [Fact]
    public void ShowOffMenusOpenAndClose()
    {
        Game.Start(3);
        var clue = new GameObject("clue model").transform;
        // Show reparents the clue under an object named pivot and places the menu under the main
        // camera.
        ManipulableClueMenu.Show(clue);
        Engine.Wait(0.5f);
        Assert.True(Game.IsOpen<ManipulableClueMenu>());
        Assert.Same(Camera.main.transform, Game.Find<ManipulableClueMenu>().transform.parent);
        Assert.Equal("pivot", clue.parent.name);
        Device.Click("ManipulableClueMenu(Clone)/closeButton");
        Engine.Wait(0.5f);
        Assert.False(Game.IsOpen<ManipulableClueMenu>());

        GenericFoundMenu.Show();
        Engine.Wait(0.5f);
        Assert.True(Game.IsOpen<GenericFoundMenu>());
        Device.Click("GenericFoundMenu(Clone)/closeButton");
        Engine.Wait(0.5f);
        Assert.False(Game.IsOpen<GenericFoundMenu>());

        ThanksForPlayMenu.Show();
        Engine.Wait(0.5f);
        Assert.True(Game.IsOpen<ThanksForPlayMenu>());
        ThanksForPlayMenu.Hide();
        Engine.Wait(0.5f);
        Assert.False(Game.IsOpen<ThanksForPlayMenu>());
    }

    [Fact]
    public void InventoryIsSavedAsJsonOnEveryChange()
    {
        Game.Start(3);
        // The path ends on the life pick-up at (3,0), raising life from 5 to 6; no explicit save
        // call is made.
        Game.Drag((0, 0), (1, 0), (2, 0), (3, 0));
        Assert.Equal(6, Game.Inventory.life);
        Assert.Contains("\"m_life\":6", PlayerPrefs.GetString(Inventory.DefaultPlayerPrefsKey));
        Game.Inventory.AddClue(3);
        // AddClue also saves at once, so a fresh Load sees the clue.
        Assert.Equal(new[] { 3 }, Inventory.Load(Inventory.DefaultPlayerPrefsKey).clues);
        // Load with no argument reads the same slot as DefaultPlayerPrefsKey.
        Assert.Equal(6, Inventory.Load().life);
    }

    [Fact]
    public void BestScorePerStageIsKeptAndLoadedBack()
    {
        Game.Start(2);
        var inventory = new Inventory("slot");
        // A score counts finished, clueFound and killedAllZombies, one point each: this record
        // scores 2, the next only 1, and level 3 keeps the best, 2.
        inventory.AddScoreData(new StageScoreData { levelIndex = 3, finished = true, clueFound = true });
        inventory.AddScoreData(new StageScoreData { levelIndex = 3, finished = true });
        inventory.AddScoreData(new StageScoreData { levelIndex = 4, finished = true });
        inventory.money = 40;
        inventory.gotPistol = true;

        var loaded = Inventory.Load("slot");
        Assert.Equal(2, loaded.stageData.Single(s => s.levelIndex == 3).score);
        Assert.Equal(1, loaded.stageData.Single(s => s.levelIndex == 4).score);
        Assert.Equal(40, loaded.money);
        Assert.True(loaded.gotPistol);
        // Setting money on a loaded instance saves too, so another Load of the same key reads 70.
        loaded.money = 70;
        Assert.Equal(70, Inventory.Load("slot").money);

        // Three flags give 3, which replaces level 4's earlier score of 1.
        inventory.AddScoreData(new StageScoreData { levelIndex = 4, finished = true, clueFound = true, killedAllZombies = true });
        Assert.Equal(3, Inventory.Load("slot").stageData.Single(s => s.levelIndex == 4).score);
    }
}
