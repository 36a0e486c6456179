// Stand-in for UnityEngine.SceneManagement: loaded scenes, the active one, single and additive
// loads, async loads held by allowSceneActivation, unloads and the sceneLoaded event through which
// the host fills a scene (scenes themselves are not written).
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal readonly Engine.SceneData data;

        internal Scene(Engine.SceneData data) { this.data = data; }

        public string name { get { return data == null ? null : data.name; } }
        public int buildIndex { get { return data == null ? -1 : data.buildIndex; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoaded != null) sceneLoaded(scene, mode);
        }

        internal static void ClearSceneLoaded() { sceneLoaded = null; }

        public static Scene GetActiveScene() { return new Scene(Engine.active); }

        public static Scene GetSceneByName(string name) { return new Scene(Engine.Find(name)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(Engine.buildScenes[sceneBuildIndex], LoadSceneMode.Single); }

        /// <summary>
        /// The load completes at the start of the next frame, as in the engine, so the rest of the
        /// calling code still runs in the old scenes and the new one is not loaded yet.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation { sceneName = sceneName, mode = mode };
            Engine.pendingLoads.Add(op);
            return op;
        }

        public static void SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) throw new System.ArgumentException("SceneManager.SetActiveScene failed; the scene is not loaded");
            Engine.active = scene.data;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Engine.SceneData scene = Engine.Find(sceneName);
            if (scene == null) return null;
            Engine.Unload(scene);
            return new AsyncOperation();
        }
    }
}
