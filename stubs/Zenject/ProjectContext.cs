// Stand-in for Zenject: the project context, made once from the "ProjectContext" resource and kept across scenes.
using UnityEngine;

namespace Zenject
{
    public class ProjectContext : MonoBehaviour
    {
        [SerializeField] private ScriptableObjectInstaller[] scriptableObjectInstallers;

        private static ProjectContext instance;
        private DiContainer container;

        /// <summary>The project container, made (and its installers run) the first time it is asked for.</summary>
        internal static DiContainer Container
        {
            get
            {
                if (instance == null) Create();
                return instance.container;
            }
        }

        private static void Create()
        {
            var prefab = Resources.Load<GameObject>("ProjectContext");
            var copy = prefab != null ? Engine.Clone(prefab, null, false) : new GameObject("ProjectContext");
            DontDestroyOnLoad(copy);
            instance = copy.GetComponent<ProjectContext>() ?? copy.AddComponent<ProjectContext>();
            instance.container = new DiContainer();
            Engine.Awaken(copy);
            foreach (var installer in instance.scriptableObjectInstallers)
                installer.Install(instance.container);
        }
    }
}
