// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are made by builders registered in EngineHost.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly EngineHost.SceneData data;
        internal Scene(EngineHost.SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
    }

    public static class SceneManager
    {
        /// <summary>Replaces every loaded scene at the end of the current frame.</summary>
        public static void LoadScene(string sceneName) => EngineHost.RequestLoad(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) =>
            EngineHost.RequestLoadAsync(sceneName, mode == LoadSceneMode.Additive);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => EngineHost.RequestUnload(sceneName);

        /// <summary>A loaded scene of that name (isLoaded false when there is none).</summary>
        public static Scene GetSceneByName(string name) => EngineHost.GetScene(name);
    }
}
