// Stand-in for Unity's UnityEngine.SceneManagement: scenes are names; loading one destroys the previous scene's objects at the end of the frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<string> _buildIndexes = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return Make(Host.ActiveSceneName); }

        public static void LoadScene(string sceneName)
        {
            Host.PendingScene = sceneName;
            Host.PendingSceneOperation = null;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            Host.PendingScene = sceneName;
            Host.PendingSceneOperation = operation;
            return operation;
        }

        static Scene Make(string name)
        {
            if (!_buildIndexes.Contains(name))
                _buildIndexes.Add(name);
            // buildIndex is the order in which scene names are first seen here, not the scene's
            // position in Unity's build settings.
            return new Scene { name = name, buildIndex = _buildIndexes.IndexOf(name) };
        }

        internal static void RaiseLoaded(string name)
        {
            if (sceneLoaded != null)
                sceneLoaded(Make(name), LoadSceneMode.Single);
        }

        internal static void Clear() { sceneLoaded = null; }
    }
}
