// Stand-in for UnityEngine.SceneManagement: not Unity. The host registers a builder per scene
// name (the scene data the editor would hold); LoadScene swaps scenes at the end of the frame.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string pending;
        private static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The host's part: what building the named scene creates.</summary>
        public static void Register(string sceneName, Action build) => builders[sceneName] = build;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            if (builders.ContainsKey(sceneName))
                pending = sceneName;
            else
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            Engine.UnloadScene();
            active = new Scene { name = sceneName };
            Time.LevelLoaded();
            Engine.Build(builders[sceneName]);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            pending = null;
            active = default;
        }
    }
}
