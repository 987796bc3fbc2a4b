/*
 * Builds a new set of menu prefabs for a scene's MenuManager on each call of All. Prefab makes an
 * object named after the menu class and turns on the default open and close sounds. It then runs
 * an optional setup that fills in the sounds, child buttons, texts and nested prefabs the menu's
 * code reads. Skulls, Goals, CloseButton and ChapterDisplay are the shared pieces those setups
 * use.
 */
using System;
using System.Linq;
using Menus.MainMenu;
using Menus.MainMenu.Clues;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using DefaultNamespace;
using static Scenes.Compose;

namespace Scenes
{
    /// <summary>The menu prefabs a scene's MenuManager makes its menus from, each holding only what its code uses.</summary>
    public static class MenuPrefabs
    {
        public static Menu[] All() => new Menu[]
        {
            Prefab<StagesMenu>(m =>
            {
                m.Get<Button>("closeButton").gameObject.AddComponent<CanvasGroup>();
                m.With("chapterDisplayPrefab", ChapterDisplay());
            }),
            Prefab<StageReportMenu>(m =>
            {
                m.With("skulls", Skulls(m)).With("playSound", Group("play stage"));
                Goals(m, "levelFinishText", "clueFoundText", "allEnemiesDeadText");
            }),
            Prefab<DailyRewardMenu>(m => m.With("giveRewardSound", Group("daily reward"))),
            Prefab<StoreMenu>(CloseButton),
            Prefab<LifeProductionMenu>(),
            Prefab<FacebookConnectMenu>(CloseButton),
            Prefab<AccountMenu>(m => m.Get<Button>("closeButton").onClick.AddPersistentListener(m.OnBackPressed)),
            Prefab<YourLifeIsOverMainMenu>(CloseButton),
            Prefab<ThanksForPlayMenu>(CloseButton),
            Prefab<GenericFoundMenu>(CloseButton),
            Prefab<ChapterCluesFoundMenu>(m =>
            {
                m.Get<HorizontalScrollSnap>("scrollController").content = m.Get<Transform>("cluesContainer");
                m.With("chapterClueDisplayPrefab", PrefabObj("ChapterClueDisplay").Add<ChapterClueDisplay>());
                CloseButton(m);
            }),
            Prefab<ErrorMenu>(),
            Prefab<SimpleNotificationMenu>(),
            Prefab<YesNoDialogMenu>(m => m.With("yesSound", Group("yes")).With("noSound", Group("no"))),
            Prefab<ManipulableClueMenu>(),
            Prefab<GameoverMenu>(),
            Prefab<Menus.InGame.YourLifeIsOverMenu>(),
            Prefab<StageScoreReportMenuInGame>(m =>
            {
                m.With("skulls", Skulls(m)).With("audios", new[] { Group("caveira") });
                Goals(m, "levelFinishTextMesh", "clueFoundTextMesh", "allEnemiesDeadTextMesh");
            }),
            Prefab<ClueFoundMenu>(),
            Prefab<LifeFoundMenu>(),
            Prefab<BulletFoundMenu>(),
            Prefab<ItemShowOffMenu>(),
            Prefab<DialogMenu>(),
            Prefab<InGameStoreMenu>()
        };

        static T Prefab<T>(Action<T> setup = null) where T : Menu
        {
            var menu = PrefabObj(typeof(T).Name).Add<T>();
            // The defaults are set before setup runs, so a setup can still change them.
            menu.With("useDefaultOpenSound", true).With("useDefaultCloseSound", true);
            setup?.Invoke(menu);
            return menu;
        }

        /// <summary>
        /// Adds a new closeButton child whose click calls the menu's OnBackPressed as a persistent
        /// listener.
        /// </summary>
        static void CloseButton(Menu menu) => Obj("closeButton", menu.transform).AddComponent<Button>().onClick.AddPersistentListener(menu.OnBackPressed);

        /// <summary>
        /// Three Image children, skull1 to skull3, all with the skull sprite. They are returned as
        /// GameObjects and also used for the stage slots of ChapterDisplay.
        /// </summary>
        public static GameObject[] Skulls(Component parent) => Enumerable.Range(1, 3).Select(i =>
        {
            var skull = Obj($"skull{i}", parent.transform).AddComponent<Image>();
            skull.sprite = Sprite("skull");
            return skull.gameObject;
        }).ToArray();

        /// <summary>The three goals of a stage report, in the order finish, clue, zombies.</summary>
        static void Goals(Menu menu, params string[] fields)
        {
            var goals = new[] { "Finish the level", "Find the clue", "Kill every zombie" };
            // The field names must come in goal order and number at least three. Goals(m,
            // "levelFinishText", ...) puts "Finish the level" in levelFinishText; fewer names
            // throw an IndexOutOfRangeException.
            for (var i = 0; i < 3; i++) menu.Get<TMPro.TextMeshProUGUI>(fields[i]).text = goals[i];
        }

        static ChapterDisplay ChapterDisplay()
        {
            var chapter = PrefabObj("ChapterDisplay").Add<ChapterDisplay>();
            chapter.gameObject.AddComponent<Animator>();
            var slot = PrefabObj("SingleStageDisplay").Add<SingleStageDisplay>();
            slot.With("skulls", Skulls(slot));
            slot.redRingTransform.gameObject.AddComponent<Image>().sprite = Sprite("red ring");
            chapter.With("stageDisplayPrefab", slot);
            // Two pagination children, page1 and page2, go under the chapter's
            // paginationTransform.
            for (var i = 1; i <= 2; i++) Obj($"page{i}", chapter.Get<Transform>("paginationTransform")).Add<PaginationShit>();
            return chapter;
        }
    }
}
