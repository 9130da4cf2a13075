// Stand-in for the Unity engine (UnityEngine.Resources): assets registered with EngineHost.RegisterResource by path.
namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>The asset registered under the path (no extension), or null.</summary>
        public static T Load<T>(string path) where T : Object => EngineHost.LoadResource(path) as T;

        /// <summary>Done on the next frame; asset is null while loading or when missing.</summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object =>
            new ResourceRequest { loaded = EngineHost.LoadResource(path) as T, doneFrame = Time.frameCount + 1 };

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { doneFrame = Time.frameCount + 1 };
    }
}
