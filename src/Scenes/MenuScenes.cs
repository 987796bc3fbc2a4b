/*
 * Builds the three menu scenes in code. Common makes what each scene needs: an EventSystem, a
 * camera tagged MainCamera, a SceneContext with the given installers, and a canvas with a
 * MenuManager holding fresh menu prefabs. It returns the canvas so each scene can hang its own UI
 * under it. The primary menu adds sixteen stage buttons in two lists of eight. The main menu adds
 * the background slideshow, the main menu, the life production panel and the inventory bar.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using static Scenes.Compose;

namespace Scenes
{
    /// <summary>The opening (0), the primary menu (1) and the main menu (2).</summary>
    public static class MenuScenes
    {
        /// <summary>What every scene holds: an EventSystem, the main camera, the scene context and the menus' canvas.</summary>
        public static Transform Common(params MonoInstaller[] installers)
        {
            Obj("EventSystem").AddComponent<EventSystem>();
            var camera = Obj("Main Camera", null, 0, 10, -10);
            // The tag lets Unity's Camera.main find this camera.
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            Obj("SceneContext").AddComponent<SceneContext>().With("installers", installers);
            return Obj("Canvas").AddComponent<MenuManager>().With("menuPrefabs", MenuPrefabs.All()).transform;
        }

        public static void Intro()
        {
            Common();
            // The IntroScene object sits at the scene root, not under the canvas.
            Obj("IntroScene").Add<IntroScene>().Get<GameObject>("betaVersionGO").AddComponent<Text>().text = "beta";
        }

        public static void PrimaryMenu()
        {
            var canvas = Common();
            var scene = Obj("MainMenuScene", canvas).Add<MainMenuScene>();
            var lists = Enumerable.Range(1, 2).Select(i => Obj($"stagesList{i}", scene.transform)).ToArray();
            lists[1].SetActive(false);
            var buttons = Enumerable.Range(0, 16).Select(i =>
            {
                // i / 8 splits the buttons by chapter: stage1 to stage8 go in stagesList1. For i =
                // 9, 9 / 8 = 1, so stage10 goes in stagesList2, which starts hidden.
                var button = Obj($"stage{i + 1}", lists[i / 8].transform).AddComponent<Button>();
                button.gameObject.AddComponent<Image>();
                return button;
            }).ToArray();
            scene.With("scenesAvailableButtons", buttons).With("stagesList", lists).With("backgrounds", Backgrounds(scene.transform));
        }

        public static void MainMenu()
        {
            var canvas = Common();
            Obj("Backgrounds", canvas).AddComponent<MainMenuBackgroundTransition>()
                .With("images", Backgrounds(canvas).Select(b => b.GetComponent<Image>()).ToArray())
                .With("delayToNextImage", 5f).With("transitionTime", 1f);

            // global:: picks the top-level MainMenu class, since inside this class the plain name
            // would mean the MainMenu method.
            var menu = Obj("MainMenu", canvas).Add<global::MainMenu>()
                .With("useDefaultOpenSound", true).With("useDefaultCloseSound", true)
                .With("rewardNotAvailableSound", Group("reward not available"));
            menu.Get<Button>("openDailyRewardButton").gameObject.AddComponent<Animator>();

            var production = Obj("LifeProductionSystem", canvas).Add<LifeProductionSystem>();
            var animation = production.gameObject.AddComponent<Animation>();
            var show = AnimClip("life production show", 0.5f);
            var hide = AnimClip("life production hide", 0.5f);
            // Each clip is added under its own name so the legacy Animation can play it by that
            // name.
            animation.AddClip(show, show.name);
            animation.AddClip(hide, hide.name);
            production.With("lifeProductionAnimation", animation).With("showAnimationClip", show).With("hideAnimationClip", hide)
                .With("lifeImagePrefab", PrefabObj("lifeImage").AddComponent<Image>())
                .With("lifeProductionSound", Group("life production"));
            production.qqqqq.text = "Produce";

            Obj("InventoryDisplayBar", canvas).Add<InventoryDisplayBar>();
        }

        /// <summary>Three background images, the first one shown.</summary>
        static GameObject[] Backgrounds(Transform parent) => Enumerable.Range(1, 3).Select(i =>
        {
            var image = Obj($"background{i}", parent).AddComponent<Image>();
            image.sprite = Sprite($"background{i}");
            // Only background1 starts opaque (alpha 1); background2 and background3 start at alpha
            // 0.
            image.color = new Color(1, 1, 1, i == 1 ? 1 : 0);
            return image.gameObject;
        }).ToArray();
    }
}
