// Stand-in for Zenject: the scene context, which installs the scene's container and injects the scene once it is loaded.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        [SerializeField] private MonoInstaller[] installers;

        private DiContainer container;

        private void Awake()
        {
            container = new DiContainer(ProjectContext.Container);
            foreach (var installer in installers)
                installer.Install(container);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene != gameObject.scene) return;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            container.InjectScene(scene);
            ProjectContext.Container.Initialize();
            container.Initialize();
        }
    }
}
