// Stand-in for Unity's UnityEngine.SceneManagement (engine not available here): scenes are built by the host's builders.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined here; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        private static Scene activeScene = new Scene("");
        private static string pendingScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => activeScene;

        // Single mode; the load itself happens at the start of the next frame, as in Unity.
        public static void LoadScene(string sceneName)
        {
            if (!Engine.sceneBuilders.ContainsKey(sceneName))
            {
                Console.Error.WriteLine("LoadScene: no scene '" + sceneName + "' is registered.");
                return;
            }
            pendingScene = sceneName;
        }

        // Unloads the old scene (all roots but DontDestroyOnLoad ones, with their coroutines), builds and wakes the new one.
        internal static void LoadPending()
        {
            if (pendingScene == null) return;
            string sceneName = pendingScene;
            pendingScene = null;
            foreach (Transform root in Engine.roots.ToArray())
            {
                if (!root.gameObject.persistent) Engine.DestroyTree(root.gameObject);
            }
            Engine.Purge();
            using (Engine.Build()) Engine.sceneBuilders[sceneName]();
            activeScene = new Scene(sceneName);
            Engine.Run(() => sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single));
        }
    }
}
