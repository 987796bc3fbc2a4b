/*
 * Registers every build scene with its builder method in build-index order. It then makes the
 * AllStages asset from two chapters of eight stages and puts it, with an AudioManager prefab, into
 * the GlobalContext installer of a ProjectContext stored as a resource. The stage scene entries
 * and the chapters' stage assets share build indices 3 to 18, so both must change together.
 * allStages stays null until Register has run.
 */
using System.Linq;
using AudioSystem;
using Setups.Stages;
using UnityEngine;
using Zenject;
using static Scenes.Compose;

namespace Scenes
{
    /// <summary>
    /// The build scenes, in build order: 0 opening, 1 primary menu, 2 main menu, 3–18 the stages (chapter 1 home,
    /// 3–10; chapter 2 industry, 11–18). Also the project context resource with the GlobalContext installer.
    /// </summary>
    public static class BuildScenes
    {
        public static AllStages allStages { get; private set; }

        public static void Register()
        {
            // Clearing first lets Register run again without adding the scenes twice, since each
            // entry's place in the list is its build index.
            Engine.BuildScenes.Clear();
            Engine.BuildScenes.Add(("IntroScene", MenuScenes.Intro));
            Engine.BuildScenes.Add(("PrimaryMenu", MenuScenes.PrimaryMenu));
            Engine.BuildScenes.Add(("MainMenu", MenuScenes.MainMenu));
            // Sixteen stage scenes: build index 3 is named Stage 1, through build index 18, named
            // Stage 16.
            for (var buildIndex = 3; buildIndex <= 18; buildIndex++)
                Engine.BuildScenes.Add(($"Stage {buildIndex - 2}", StageScene.Build));

            allStages = Asset<AllStages>("AllStages").With("chapters", new[] { Chapter(0, "Home", 3), Chapter(1, "Industry", 11) });
            var installer = Asset<GlobalContext>("GlobalContext")
                .With("audioSystem", AudioManagerPrefab())
                .With("allStages", allStages);
            // Zenject looks up its project context under the resource name ProjectContext.
            var projectContext = PrefabObj("ProjectContext").AddComponent<ProjectContext>()
                .With("scriptableObjectInstallers", new ScriptableObjectInstaller[] { installer });
            Resources.Add("ProjectContext", projectContext.gameObject);
        }

        /// <summary>
        /// Each chapter gets eight stages from its first build index: Chapter(1, "Industry", 11)
        /// gives indices 11 to 18, named Stage 9 to Stage 16 with clues 9 to 16, and the indexName
        /// "Chapter 2".
        /// </summary>
        static Chapter Chapter(int index, string title, int firstBuildIndex) => Asset<Chapter>(title)
            .With("title", title).With("indexName", $"Chapter {index + 1}").With("index", index)
            .With("thumbnailImage", Sprite(title))
            .With("stages", Enumerable.Range(firstBuildIndex, 8).Select(buildIndex => Asset<Stage>($"Stage {buildIndex - 2}")
                .With("buildIndex", buildIndex)
                .With("clueFile", Asset<ClueFile>($"Clue {buildIndex - 2}")
                    .With("image", Sprite($"clue {buildIndex - 2}"))
                    .With("titleText", $"Clue {buildIndex - 2}")
                    .With("bodyText", $"A note found in stage {buildIndex - 2}."))).ToArray());

        /// <summary>Every audio and audio group that the game asks the AudioManager for by name.</summary>
        static AudioManager AudioManagerPrefab()
        {
            var manager = PrefabObj("AudioManager").AddComponent<AudioManager>();
            manager.audios = new[]
            {
                Sound("trilha/main menu", 120, true), Sound("trilha/home", 120, true), Sound("trilha/industry", 120, true),
                Sound("desligar painel industria", 2), Sound("painel loop", 3), Sound("painel desligando", 2)
            };
            manager.audioGroups = new[]
            {
                "menu-open", "menu-close", "empurrar caixa", "coleta moeda/vida", "coleta pista", "coleta item",
                "abrindo porta", "atirar objeto", "impacto tijolo"
            }.Select(name => Group(name)).ToArray();
            return manager;
        }
    }
}
