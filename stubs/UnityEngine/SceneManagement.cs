// Stand-in for the Unity engine (UnityEngine.SceneManagement): the build scenes, loaded through the engine's loop.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly SceneRecord record;
        internal Scene(SceneRecord record) => this.record = record;
        public int buildIndex => record?.buildIndex ?? -1;
        public string name => record?.name;
        public GameObject[] GetRootGameObjects() => record?.objects.Where(g => g.transform.parent == null).ToArray() ?? new GameObject[0];
        public override bool Equals(object o) => o is Scene s && s.record == record;
        public override int GetHashCode() => record?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.record == b.record;
        public static bool operator !=(Scene a, Scene b) => a.record != b.record;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene(Engine.active);

        /// <summary>The scene is loaded at the end of this frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex, null);

        /// <summary>Loads over some frames with rising progress, then activates at the end of a frame.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var operation = new AsyncOperation();
            Engine.RequestLoad(sceneBuildIndex, operation);
            return operation;
        }

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
