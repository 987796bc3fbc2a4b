/*
 * Cross-fades three looping soundtrack entries, looked up by name in AudioManager, whenever a
 * scene loads, choosing the track from the build index. The constructor does the lookups and hooks
 * sceneLoaded. Initialize then starts all three tracks silent, so later fades only change their
 * volumes.
 */
using DG.Tweening;
using UnityEngine.SceneManagement;
using Zenject;

namespace AudioSystem
{
    public class BackgroundMusicSystem : IInitializable
    {
        private readonly Audio audioMainMenu;
        private readonly Audio audioHome;
        private readonly Audio audioIndustry;

        private const float FADE_SPEED = 2f;
        private const int MAIN_MENU_INDEX = 2; // não é contando o menu "primário", é a partir da abertura do jogo
        private const int HOME_INDEX = 10;

        public BackgroundMusicSystem(AudioManager audioSystem)
        {
            audioMainMenu = audioSystem.GetAudio("trilha/main menu");
            audioHome = audioSystem.GetAudio("trilha/home");
            audioIndustry = audioSystem.GetAudio("trilha/industry");

            SceneManager.sceneLoaded += SceneManager_OnSceneLoaded;
        }

        public void Initialize()
        {
            var audios = new[] {audioMainMenu, audioHome, audioIndustry};

            for (int i = 0; i < audios.Length; i++)
            {
                // All tracks keep playing at volume 0 instead of stopping, so fading a track back
                // in picks it up wherever it has reached.
                audios[i].audioSource.loop = true;

                audios[i].audioSource.volume = 0f;
                audios[i].audioSource.Play();
            }

            var sceneIndex = SceneManager.GetActiveScene().buildIndex;
            if (sceneIndex >= MAIN_MENU_INDEX)
                Fade(GetAudioToSceneIndex(sceneIndex));
        }

        private void SceneManager_OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // Se o index for maior ou igual a 2 (zero é "primary") e a cena se chama diferente, muda music de fundo
            if (scene.buildIndex >= MAIN_MENU_INDEX && scene.name != "load screen")
            {
                Fade(GetAudioToSceneIndex(scene.buildIndex));
            }
        }

        private Audio GetAudioToSceneIndex(int sceneIndex)
        {
            // Index 2 or lower gives the main-menu track, 3 to 10 gives home, and 11 and above
            // gives industry; for example, scene 7 plays home.
            if (sceneIndex <= MAIN_MENU_INDEX) return audioMainMenu;
            if (sceneIndex <= HOME_INDEX) return audioHome;

            return audioIndustry;
        }

        private void Fade(Audio targetAudio)
        {
            var audios = new[] {audioMainMenu, audioHome, audioIndustry};

            foreach (var audio in audios)
            {
                // FADE_SPEED is the tween duration, 2 seconds. The target track rises to its
                // configured volume while the other two fall to 0.
                audio.audioSource.DOFade(audio == targetAudio ? audio.volume : 0, FADE_SPEED);
            }
        }
    }
}
