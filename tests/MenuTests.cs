/*
 * Drives the opening (build 0), the primary stage picker (build 1) and the main menu (build 2)
 * with its daily reward, store, life production, account, stage list and stage report menus, plus
 * the return to the main menu from a stage. The static helpers read state back: audio volume by
 * clip name, image alpha, whether a named direct child is active, and stage-list slots by chapter
 * and level. Done and AddScoreData record results in Game.Inventory, and Reload then reloads a
 * scene so its menus rebuild from that state. The assertions show builds 3 to 10 as chapter 1
 * (Home) and 11 to 18 as chapter 2 (Industry).
 */
using System;
using System.Linq;
using Menus.MainMenu;
using Menus.MainMenu.Clues;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests
{
    /// <summary>
    /// First throws when no AudioSource has that clip; the null-conditional skips sources that have
    /// no clip.
    /// </summary>
    static float Volume(string track) => Object.FindObjectsOfType<AudioSource>().First(a => a.clip?.name == track).volume;
    static bool Playing(string sound) => Object.FindObjectsOfType<AudioSource>().Any(a => a.clip?.name == sound && a.isPlaying);
    static float Alpha(string name) => Game.Find<Image>(name).color.a;
    /// <summary>
    /// Only direct children are searched, and activeSelf ignores whether a parent is inactive.
    /// </summary>
    static bool On(Component c, string child) => c.transform.Cast<Transform>().First(t => t.name == child).gameObject.activeSelf;
    /// <summary>
    /// Counts the active children skull1 to skull3, so the result is 0 to 3.
    /// </summary>
    static int Skulls(Component c) => Enumerable.Range(1, 3).Count(i => On(c, $"skull{i}"));
    /// <summary>
    /// Chapter and level are zero-based: Slot(1, 0) is chapter 2's first stage, build 11.
    /// </summary>
    static SingleStageDisplay Slot(int chapter, int level) => StagesMenu.instance.instantiatedChapters[chapter].stageDisplayList[level];
    static bool Locked(int chapter, int level) => On(Slot(chapter, level), "lockImage");
    /// <summary>
    /// Only finished is set, so each stage gets a score of 1.
    /// </summary>
    static void Done(params int[] buildIndices)
    {
        foreach (var b in buildIndices) Game.Inventory.AddScoreData(new StageScoreData { levelIndex = b, finished = true });
    }

    static void Reload(int buildIndex)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(buildIndex);
        Engine.Wait(1);
    }

    static void OpenStageList()
    {
        Device.Click("storyModeButton");
        Engine.Wait(1);
    }

    static void CloseStageList()
    {
        Device.Click("StagesMenu(Clone)/closeButton");
        Engine.Wait(1.5f);
    }

    /// <summary>
    /// The tests rely on this path killing the player in build 11, which opens GameoverMenu.
    /// </summary>
    static void Die()
    {
        Game.Drag((0, 0), (0, 1), (0, 2), (0, 3), (0, 4));
        Engine.Wait(1);
    }

    [Fact]
    public void OpeningShowsLogoFadesAndLoadsMainMenuWithBar()
    {
        Game.Start(0);
        // The logo starts fully visible and has faded out by 1.2 s; the loading bar appears only
        // later.
        Assert.Equal(1, Game.Find<CanvasGroup>("logoSollavel").alpha);
        Engine.Wait(1.2f);
        Assert.Equal(0, Game.Find<CanvasGroup>("logoSollavel").alpha);
        Assert.Null(Device.Find("loadingBarSlider"));
        Engine.Wait(1.9f);
        var bar = Game.Find<Slider>("loadingBarSlider");
        var progress = bar.value;
        Engine.Wait(0.1f);
        // The bar must be above 0.01 yet below its own value a tenth of a second later, so loading
        // is seen in progress rather than jumping to the end.
        Assert.InRange(progress, 0.01f, bar.value - 0.01f);
        Engine.Wait(3);
        Assert.Equal(2, Game.Scene);
        Assert.True(Game.IsOpen<MainMenu>());
    }

    [Fact]
    public void MainMenuNamesFirstUnfinishedStageCrossFadesAndPlaysSceneMusic()
    {
        Game.Start(2);
        Assert.Equal("CHAPT 1 / LEVEL 1", Game.Text("currentStageText"));
        Engine.Wait(5);
        Assert.Equal(0, Alpha("background1"), 2);
        // After 5 s the first background has faded out and exactly one of the other two shows
        // fully.
        Assert.Equal(1, Alpha("background2") + Alpha("background3"), 2);
        Assert.Equal(1, Volume("trilha/main menu"), 2);

        // Finishing builds 3 to 10 completes chapter 1, so chapter 2's first level is named next.
        Done(3, 4, 5, 6, 7, 8, 9, 10);
        Reload(2);
        Assert.Equal("CHAPT 2 / LEVEL 1", Game.Text("currentStageText"));

        Reload(3);
        Engine.Wait(1.5f);
        // Loading a stage cross-fades the music: the main-menu track goes silent and the chapter's
        // track plays at full volume, home for build 3 and industry for build 11.
        Assert.Equal((0f, 1f, 0f), (Volume("trilha/main menu"), Volume("trilha/home"), Volume("trilha/industry")));
        Reload(11);
        Engine.Wait(1.5f);
        Assert.Equal((0f, 0f, 1f), (Volume("trilha/main menu"), Volume("trilha/home"), Volume("trilha/industry")));
    }

    [Fact]
    public void DailyRewardGivesHundredCoinsClosesThenIsNotAvailable()
    {
        Game.Start(2);
        Device.Click("openDailyRewardButton");
        Assert.True(Game.IsOpen<DailyRewardMenu>());
        Device.Click("getRewardButton");
        Assert.Equal(100, Game.Inventory.money);
        // The reward is 100 coins with the coin particles playing; the menu then closes itself
        // within 2 s.
        Assert.True(Game.Find<ParticleSystem>("coinParticleSystem").isPlaying);
        Engine.Wait(2);
        Assert.False(Game.IsOpen<DailyRewardMenu>());

        Device.Click("openDailyRewardButton");
        Engine.Wait(0.5f);
        // The same day, the button opens nothing, plays the refusal sound and gives no coins.
        Assert.False(Game.IsOpen<DailyRewardMenu>());
        Assert.True(Playing("reward not available"));
        Assert.Equal(100, Game.Inventory.money);
    }

    [Fact]
    public void DailyRewardWaitsAWholeDay()
    {
        Game.Start(2);
        Game.Inventory.dailyRewardCount = 1;
        Game.Inventory.lastDailyReward = DateTime.Now.AddHours(-23);
        Device.Click("openDailyRewardButton");
        // 23 hours since the last reward is not enough; 25 hours is.
        Assert.False(Game.IsOpen<DailyRewardMenu>());

        Game.Inventory.lastDailyReward = DateTime.Now.AddHours(-25);
        Device.Click("openDailyRewardButton");
        Assert.True(Game.IsOpen<DailyRewardMenu>());
        Device.Click("getRewardButton");
        Device.Click("getRewardButton");
        // The second click gives nothing: money is 100 from one reward, and the count rose only
        // once, from 1 to 2.
        Assert.Equal((100, 2), (Game.Inventory.money, Game.Inventory.dailyRewardCount));
        // Claiming stamps lastDailyReward with the current time.
        Assert.InRange((DateTime.Now - Game.Inventory.lastDailyReward).TotalMinutes, -1, 1);
    }

    [Fact]
    public void StoreSellsLifeForCoinsAndPacksOnlyWhenPaid()
    {
        Game.Start(2);
        Device.Click("openStoreButton");
        Assert.False(Game.Find<Button>("item1LifeButton").interactable);
        Game.Inventory.money = 200;
        // The one-life button is enabled only when money covers its price, checked here at 0 and
        // at 200 coins.
        Assert.True(Game.Find<Button>("item1LifeButton").interactable);
        Device.Click("item1LifeButton");
        // One life costs 150: 200 - 150 = 50 and life goes from 5 to 6. The 50 left is then too
        // little for another.
        Assert.Equal((50, 6), (Game.Inventory.money, Game.Inventory.life));
        Assert.False(Game.Find<Button>("item1LifeButton").interactable);

        foreach (var pack in new[] { "moneyPack1000Button", "bulletPack5Button" })
        {
            Device.Click(pack);
            // Real-money packs fail while BillingService.paid is false, showing this error and
            // changing nothing.
            Assert.True(Game.IsOpen<ErrorMenu>());
            Assert.Equal("Purchase failed", Game.Text("errorMessageText"));
            Device.Click("ErrorMenu(Clone)/closeButton");
            Engine.Wait(0.5f);
        }
        Assert.Equal((50, 0), (Game.Inventory.money, Game.Inventory.bullets));

        Billing.BillingService.paid = true;
        Device.Click("moneyPack3000Button");
        Device.Click("bulletPack10Button");
        // Once paid, each pack adds its amount: 50 + 3000 coins and 0 + 10 bullets.
        Assert.Equal((3050, 10), (Game.Inventory.money, Game.Inventory.bullets));
    }

    [Fact]
    public void LifeProductionCountsDownAdvancesByAdAndIsCollected()
    {
        Game.Start(2);
        var production = Game.Find<LifeProductionSystem>();
        Device.Click("openLifeProductionButton");
        // The first click starts production instead of opening the menu, with the timer starting
        // at one hour.
        Assert.True(production.isProducingLife);
        Engine.Wait(1.2f);
        // qqqqq is the timer text: one hour less about a second reads 00:59:5x.
        Assert.Matches("^00:59:5\\d$", Game.Text("qqqqq"));

        Device.Click("openLifeProductionButton");
        Assert.True(Game.IsOpen<LifeProductionMenu>());
        Device.Click("showAdButton");
        Engine.Wait(1.2f);
        // Each ad takes 30 minutes off, so one ad leaves 00:29:5x and a second one finishes
        // production.
        Assert.Matches("^00:29:5\\d$", Game.Text("qqqqq"));
        Device.Click("showAdButton");
        Engine.Wait(1.2f);
        Assert.True(production.lifeProductionFinalized);
        Assert.Equal("Collect", Game.Text("qqqqq"));
        Device.Click("buyLifeButton");
        Assert.True(Game.IsOpen<StoreMenu>());
        // Escape closes the store that was opened over the production menu.
        Device.Key(KeyCode.Escape);
        Engine.Wait(0.5f);
        Assert.False(Game.IsOpen<StoreMenu>());
        Device.Click("LifeProductionMenu(Clone)/closeButton");
        Engine.Wait(0.5f);
        Assert.False(Game.IsOpen<LifeProductionMenu>());

        Device.Click("openLifeProductionButton");
        // A click after production has finished collects three lives (5 to 8), resets the text to
        // Produce, shows three life images and plays the sound.
        Assert.Equal(8, Game.Inventory.life);
        Assert.False(production.isProducingLife);
        Assert.Equal("Produce", Game.Text("qqqqq"));
        Assert.Equal(3, Object.FindObjectsOfType<Image>().Count(i => i.name == "lifeImage(Clone)"));
        Assert.True(Playing("life production"));
    }

    [Fact]
    public void LifeProductionFinishesWhenAdvancedPastItsEndAndLastsAcrossLoads()
    {
        Game.Start(2);
        Device.Click("openLifeProductionButton");
        var production = Game.Find<LifeProductionSystem>();
        // The next production time is an hour ahead, so advancing by 59 minutes leaves under a
        // minute.
        Assert.InRange((production.GetNextProductionTime() - DateTime.Now).TotalMinutes, 59, 60);
        production.AdvanceProductionTime(59);
        Assert.False(production.lifeProductionFinalized);

        Reload(2);
        production = Game.Find<LifeProductionSystem>();
        Assert.True(production.isProducingLife);
        Engine.Wait(1);
        // Production survives the reload and keeps counting the last minute down.
        Assert.Matches("^00:00:\\d\\d$", Game.Text("qqqqq"));
        Device.Click("openLifeProductionButton");
        Assert.True(Game.IsOpen<LifeProductionMenu>());
        // Before production finishes, the button only opens the menu and collects nothing.
        Assert.Equal(5, Game.Inventory.life);

        // Advancing by more than the time left finishes production.
        production.AdvanceProductionTime(120);
        Assert.True(production.lifeProductionFinalized);
        Device.Click("LifeProductionMenu(Clone)/closeButton");
        Engine.Wait(0.5f);
        Device.Click("openLifeProductionButton");
        Assert.Equal(8, Game.Inventory.life);
    }

    [Fact]
    public void FacebookConnectShowsCancelledSignIn()
    {
        Game.Start(2);
        Device.Click("facebookLoginButton");
        Assert.True(Game.IsOpen<FacebookConnectMenu>());
        Device.Click("connectButton");
        Assert.True(Game.IsOpen<ErrorMenu>());
        // The sign-in is cancelled, and the cancellation is shown as an error.
        Assert.Equal("Facebook login cancelled", Game.Text("errorMessageText"));
    }

    [Fact]
    public void AccountMenuOpensAndCreationModeFlashesComingSoon()
    {
        Game.Start(2);
        Device.Click("openAccountButton");
        Assert.True(Game.IsOpen<AccountMenu>());
        Device.Click("AccountMenu(Clone)/closeButton");
        Engine.Wait(0.5f);
        Assert.False(Game.IsOpen<AccountMenu>());

        var notice = Game.Find<CanvasGroup>("creationModeSomingSoonImageCanvasGroup");
        Assert.Equal(0, notice.alpha);
        Device.Click("creationModeButton");
        Engine.Wait(0.5f);
        // The notice fades in within 0.5 s of the click and out again 2 s later.
        Assert.Equal(1, notice.alpha);
        Engine.Wait(2);
        Assert.Equal(0, notice.alpha);
    }

    [Fact]
    public void StageListPagesShowsProgressAndOpensChapterClues()
    {
        Game.Start(2);
        // Level 3 gets all three flags, level 5 a clue without a finish, and level 4, through
        // Done, a plain finish.
        Game.Inventory.AddScoreData(new StageScoreData { levelIndex = 3, finished = true, clueFound = true, killedAllZombies = true });
        Game.Inventory.AddScoreData(new StageScoreData { levelIndex = 5, clueFound = true });
        Done(4);
        Reload(2);
        OpenStageList();

        Assert.Equal(new[] { 8, 8 }, StagesMenu.instance.instantiatedChapters.Select(c => c.stageDisplayList.Count));
        // Builds 3 and 4 are finished, so slot 2 (build 5) opens as well. Slot 3 stays locked
        // because build 5 is unfinished, and chapter 2 is locked too.
        Assert.Equal(new[] { false, false, false, true, true }, Enumerable.Range(0, 5).Select(i => Locked(0, i)));
        Assert.True(Locked(1, 0));
        // Skulls show the score: 3 for build 3, 1 for build 4, and 1 for build 5, where a clue
        // counts even without a finish.
        Assert.Equal(new[] { 3, 1, 1, 0 }, Enumerable.Range(0, 4).Select(i => Skulls(Slot(0, i))));
        // Only the first unlocked, unfinished stage gets the red ring, and the listing shows that
        // ring once.
        Assert.Equal(new[] { 2 }, Enumerable.Range(0, 8).Where(i => Slot(0, i).redRingTransform.gameObject.activeSelf));
        Assert.Single(Device.Show().Split('\n'), line => line.Contains("redRingTransform [image red ring"));
        // Clues found per chapter are shown with two digits: builds 3 and 5 give Home 02.
        Assert.Equal("02", Game.Text("Home/cluesFoundText"));
        Assert.Equal("00", Game.Text("Industry/cluesFoundText"));

        // With two pages, each swipe flips the page in either direction.
        Device.Swipe(left: false);
        Assert.Equal(1, StagesMenu.instance.currentPage);
        Device.Swipe(left: false);
        Assert.Equal(0, StagesMenu.instance.currentPage);
        Device.Swipe(left: true);
        Assert.Equal(1, StagesMenu.instance.currentPage);

        Device.Click("Industry/showCluesButton");
        // A chapter with no clues does not open the clue menu.
        Assert.False(Game.IsOpen<ChapterCluesFoundMenu>());
        Device.Click("Home/showCluesButton");
        Assert.True(Game.IsOpen<ChapterCluesFoundMenu>());
        Assert.Equal("Chapt 1 / Level 1", Game.Text("chapterIndexText"));
        Device.Swipe(left: true);
        // The clue menu steps through found clues only, skipping level 2, which has none. Its
        // swipes leave the stage-list page unchanged.
        Assert.Equal("Chapt 1 / Level 3", Game.Text("chapterIndexText"));
        Device.Swipe(left: false);
        Assert.Equal("Chapt 1 / Level 1", Game.Text("chapterIndexText"));
        Assert.Equal(1, StagesMenu.instance.currentPage);
    }

    [Fact]
    public void StagesUnlockOneByOneAndSkullsFollowBestScore()
    {
        Game.Start(2);
        OpenStageList();
        // At the start only the first stage is open, and all of chapter 2 is locked.
        Assert.Equal(new[] { false, true }, new[] { Locked(0, 0), Locked(0, 1) });
        Assert.True(Enumerable.Range(0, 8).All(i => Locked(1, i)));
        CloseStageList();

        Done(3);
        Game.Inventory.AddScoreData(new StageScoreData { levelIndex = 12, finished = true, killedAllZombies = true });
        OpenStageList();
        Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(i => Locked(0, i)));
        // Finishing build 12 does not unlock its slot: a stage opens only when the one before it
        // is finished.
        Assert.True(Locked(1, 1));
        Assert.Equal(1, Skulls(Slot(0, 0)));
        CloseStageList();

        Game.Inventory.AddScoreData(new StageScoreData { levelIndex = 3, finished = true, clueFound = true, killedAllZombies = true });
        // The later, lower score does not replace the best one.
        Game.Inventory.AddScoreData(new StageScoreData { levelIndex = 3, finished = true });
        Done(4, 5, 6, 7, 8, 9, 10);
        OpenStageList();
        Assert.Equal(3, Skulls(Slot(0, 0)));
        // With chapter 1 done, chapter 2's first stage opens. Build 12 stays locked because build
        // 11 is unfinished, yet it still shows its 2 skulls.
        Assert.Equal(new[] { false, true, true }, Enumerable.Range(0, 3).Select(i => Locked(1, i)));
        Assert.Equal(2, Skulls(Slot(1, 1)));
        CloseStageList();

        Done(11, 13, 14, 15, 16, 17, 18);
        OpenStageList();
        // i runs over both chapters: i / 8 is the chapter and i % 8 the level.
        Assert.True(Enumerable.Range(0, 16).All(i => !Locked(i / 8, i % 8)));
    }

    [Fact]
    public void StageReportPlaysStageWithALifeElseOffersLives()
    {
        Game.Start(2);
        Game.Inventory.AddScoreData(new StageScoreData { levelIndex = 3, finished = true, killedAllZombies = true });
        OpenStageList();
        Device.Click("Home/levelNumberText#3");
        // Level 3 is not yet unlocked, so clicking it opens no report.
        Assert.False(Game.IsOpen<StageReportMenu>());
        Device.Click("Home/levelNumberText#1");
        Assert.True(Game.IsOpen<StageReportMenu>());
        Assert.Equal("Level 1", Game.Text("levelTitleText"));
        // Struck-through lines mark goals achieved: finished and all zombies dead, but no clue.
        Assert.Equal(FontStyles.Strikethrough, Game.Find<TextMeshProUGUI>("levelFinishText").fontStyle);
        Assert.Equal(FontStyles.Strikethrough, Game.Find<TextMeshProUGUI>("allEnemiesDeadText").fontStyle);
        Assert.NotEqual(FontStyles.Strikethrough, Game.Find<TextMeshProUGUI>("clueFoundText").fontStyle);
        Assert.Equal(2, Skulls(StageReportMenu.instance));

        Game.Inventory.life = 0;
        Device.Click("playButton");
        Assert.Equal(2, Game.Scene);
        // With no lives, Play stays in the main menu and offers lives instead.
        Assert.True(Game.IsOpen<YourLifeIsOverMainMenu>());
        Assert.False(Game.Find<Button>("life1Button").interactable);
        Game.Inventory.money = 450;
        Device.Click("life3Button");
        // Three lives cost 400 coins: 450 - 400 = 50, and life goes from 0 to 3.
        Assert.Equal((50, 3), (Game.Inventory.money, Game.Inventory.life));
        Device.Click("coins1000Button");
        Assert.True(Game.IsOpen<ErrorMenu>());
        Assert.Equal(50, Game.Inventory.money);

        Device.Click("ErrorMenu(Clone)/closeButton");
        Engine.Wait(0.5f);
        Device.Click("playButton");
        Engine.Wait(1);
        Assert.Equal(3, Game.Scene);
        // With lives, Play loads build 3 and spends no life in doing so.
        Assert.Equal(3, Game.Inventory.life);
    }

    [Fact]
    public void ReturningFromStageOpensItsChapterOrThanksWhenAllDone()
    {
        Game.Start(11);
        Die();
        Assert.True(Game.IsOpen<GameoverMenu>());
        Device.Click("homeButton");
        Engine.Wait(1.5f);
        Assert.Equal(2, Game.Scene);
        Assert.True(Game.IsOpen<StagesMenu>());
        // Returning from a chapter 2 stage opens the stage list on page 1.
        Assert.Equal(1, StagesMenu.instance.currentPage);

        Done(Enumerable.Range(3, 16).ToArray());
        Reload(11);
        Die();
        Device.Click("homeButton");
        Engine.Wait(1.5f);
        // Once all 16 stages are finished, the thanks menu opens instead and initialPage is -1.
        Assert.True(Game.IsOpen<ThanksForPlayMenu>());
        Assert.False(Game.IsOpen<StagesMenu>());
        Assert.Equal(-1, StagesMenu.initialPage);
    }

    [Fact]
    public void PrimaryMenuPicksLoadsPagesAndCyclesBackgrounds()
    {
        Game.Start(1);
        var load = Game.Find<Button>("loadSceneButton");
        Assert.False(load.interactable);
        Device.Click("stage2");
        Assert.Equal(Color.white, Game.Find<Image>("stage2").color);
        Assert.Equal(Color.clear, Game.Find<Image>("stage1").color);
        // Loading needs a picked stage. The picked stage turns white and the others clear.
        Assert.True(load.interactable);
        Game.Inventory.life = 0;
        Engine.Step();
        // Loading also needs at least one life, and this is rechecked on a later frame.
        Assert.False(load.interactable);
        Game.Inventory.life = 1;
        Engine.Step();
        Assert.True(load.interactable);

        Device.Click("nextStageListButton");
        Assert.Null(Device.Find("stage1"));
        // The next-list button pages from the list holding stage1 to one holding stage9, and a
        // second press returns.
        Assert.NotNull(Device.Find("stage9"));
        Device.Click("nextStageListButton");
        Assert.NotNull(Device.Find("stage1"));

        Engine.Wait(9);
        Assert.Equal(0, Alpha("background1"), 2);
        Assert.Equal(1, Alpha("background2") + Alpha("background3"), 2);

        Device.Click("loadSceneButton");
        Engine.Wait(1);
        // Picking stage2 loads build 4.
        Assert.Equal(4, Game.Scene);
    }
}
