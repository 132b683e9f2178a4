// Stand-in for Unity's UnityEngine.SceneManagement (CoreModule): there is no scene data, so loading a scene only makes it the active one and reports it loaded on the next frame; the objects already made stay.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        private static Scene s_active = new Scene { name = "Main", buildIndex = 0 };

        internal static void ResetActive() => s_active = new Scene { name = "Main", buildIndex = 0 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => s_active;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);

        /// <summary>
        /// Any name or index loads here. A name gets build index -1, and an index gets the name
        /// "Scene" plus the index. Unity uses the scene's own name and index, and refuses scenes
        /// that are not in the build settings.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(new Scene { name = sceneName, buildIndex = -1 }, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Load(new Scene { name = "Scene" + sceneBuildIndex, buildIndex = sceneBuildIndex }, mode);

        private static AsyncOperation Load(Scene scene, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            UnityPlayer.Post(() =>
            {
                if (mode == LoadSceneMode.Single)
                {
                    sceneUnloaded?.Invoke(s_active);
                    s_active = scene;
                }
                op.Complete();
                sceneLoaded?.Invoke(scene, mode);
            });
            return op;
        }
    }
}
