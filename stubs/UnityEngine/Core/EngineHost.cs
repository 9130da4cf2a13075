// Stand-in for the Unity engine's player loop and scene loading: the host API used by the console start and the tests.
//
// How things are made:
// - Scenes: EngineHost.RegisterScene(name, build). SceneManager.LoadScene/LoadSceneAsync run the builder; every
//   GameObject created while it runs belongs to that scene. No component gets Awake before the builder has returned;
//   then all Awakes run in creation order (active objects only; inactive ones get Awake when first activated), and the
//   Starts run at the beginning of the next Step. LoadScene is carried out at the end of the frame it was asked in
//   (or of the next Step when asked between frames); LoadSceneAsync/UnloadSceneAsync at the end of the same
//   frame, when their AsyncOperation becomes done. Unloading a scene destroys its objects (OnDestroy). Objects made
//   outside a builder belong to the active scene (the last one loaded with LoadScene), or to none before that.
//   Reparenting moves an object into its new parent's scene.
// - RectTransform: AddComponent<RectTransform>() or new GameObject(name, typeof(RectTransform)) replaces the plain
//   Transform (parent, children, sibling place and local position are kept). Anchors and pivot are centred:
//   anchoredPosition is the local x/y, rect is sizeDelta around the centre. Positions are plain offsets summed up
//   the tree.
// - Prefabs: EngineHost.CreatePrefab(name) returns a template root; it and everything under it is not live (no
//   messages, not found by GameObject.Find or FindAll). Parent a child under it (transform.SetParent) before adding
//   components that have an Awake, as an object made outside a builder is live until it is parented. A prefab made
//   inside a builder belongs to that scene; one made outside it lasts until Reset. Object.Instantiate makes a live
//   copy (Awake at once if active, Start before its first Update).
// - Step(seconds): Time advances, FrameStarting, pending Starts, Updates (creation order), EngineUpdate of every
//   running component, coroutines, deferred destroys, scene loads. An exception in a message or coroutine is logged
//   (Debug.LogException) as the engine does, and the frame goes on.
// - Reset(): destroys every object (OnDestroy is called), raises Resetting, and forgets scenes, builders, resources,
//   keys, acceleration, PlayerPrefs and their file, time and the Output/SoundStarted subscribers. Random keeps its state.
//   The engine is one static world: tests that use it must not run in parallel.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class SceneData
        {
            internal readonly string name;
            internal bool loaded;
            internal SceneData(string name) { this.name = name; }
        }

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Stack<List<Component>> batches = new Stack<List<Component>>();
        static readonly List<SceneData> loadedScenes = new List<SceneData>();
        static readonly List<(int frame, Action perform)> asyncRequests = new List<(int, Action)>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static SceneData building, activeScene;
        static string pendingLoad;
        static long nextOrder;

        public static event Action<string> Output;
        public static event Action<AudioSource, AudioClip> SoundStarted;
        internal static event Action FrameStarting;
        internal static event Action Resetting;

        public static bool QuitRequested { get; internal set; }
        public static Vector3 Acceleration { get; set; }

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name) { template = true };
            go.scene = building;
            return go;
        }

        /// <summary>PlayerPrefs are read from this file and Save writes them to it.</summary>
        public static void UsePrefsFile(string path) => PlayerPrefs.Use(path);

        public static void RegisterResource(string path, Object asset) => resources[path] = asset;

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) keys.Add(key); else keys.Remove(key);
        }

        /// <summary>All components of type T on live (not template, not destroyed) objects, active or not, in creation order.</summary>
        public static IEnumerable<T> FindAll<T>()
        {
            var found = new List<T>();
            foreach (var c in components)
                if (c is T t && !c.destroyed && c.go.IsLive) found.Add(t);
            return found;
        }

        /// <summary>One frame of the given (unscaled) length.</summary>
        public static void Step(float seconds)
        {
            Time.Advance(seconds);
            FrameStarting?.Invoke();

            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.started && mb.IsRunning)
                {
                    mb.started = true;
                    if (Messages.Send(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, null);
                }

            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb.started && mb.IsRunning) Messages.Send(mb, "Update");

            foreach (var c in components.ToArray())
                if (c.IsRunning)
                {
                    try { c.EngineUpdate(); }
                    catch (Exception e) { Debug.LogException(e); }
                }

            foreach (var co in coroutines.ToArray())
            {
                if (co.finished) continue;
                if (!OwnerRunning(co)) co.Stop();
                else co.Advance(force: false);
            }
            coroutines.RemoveAll(co => co.finished);

            ProcessDestroys();
            if (pendingLoad != null)
            {
                var name = pendingLoad;
                pendingLoad = null;
                LoadNow(name, additive: false);
            }
            var due = asyncRequests.FindAll(r => r.frame <= Time.frameCount);
            asyncRequests.RemoveAll(r => r.frame <= Time.frameCount);
            foreach (var r in due) r.perform();
            ProcessDestroys();
        }

        public static void Reset()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parentRaw == null) DestroyNow(go);
            Resetting?.Invoke();
            builders.Clear();
            resources.Clear();
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            batches.Clear();
            loadedScenes.Clear();
            asyncRequests.Clear();
            keys.Clear();
            building = activeScene = null;
            pendingLoad = null;
            Acceleration = default;
            QuitRequested = false;
            Cursor.visible = true;
            PlayerPrefs.Use(null);
            Time.Reset();
            Output = null;
            SoundStarted = null;
        }

        // ---- for the stand-ins ----

        internal static void ReportSound(AudioSource source, AudioClip clip) => SoundStarted?.Invoke(source, clip);

        internal static void Print(string line)
        {
            if (Output != null) Output(line);
            else Console.WriteLine(line);
        }

        internal static bool KeyDown(KeyCode key) => keys.Contains(key);

        internal static Object LoadResource(string path) => resources.TryGetValue(path, out var o) && o ? o : null;

        internal static IEnumerable<GameObject> Objects() => objects.ToArray();

        internal static void AddObject(GameObject go) => objects.Add(go);

        internal static void RegisterComponent(Component c)
        {
            c.order = nextOrder++;
            components.Add(c);
        }

        internal static void UnregisterComponent(Component c) => components.Remove(c);

        internal static SceneData SceneForNewObject() => building ?? activeScene;

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            go.scene = scene;
            foreach (var child in go.transform.children) MoveToScene(child.gameObject, scene);
        }

        sealed class Batch : IDisposable
        {
            public void Dispose()
            {
                var list = batches.Pop();
                if (batches.Count > 0) batches.Peek().AddRange(list);
                else foreach (var c in list) TryAwake(c);
            }
        }

        /// <summary>Components added until the returned object is disposed get Awake only then (outermost batch).</summary>
        internal static IDisposable BeginBatch()
        {
            batches.Push(new List<Component>());
            return new Batch();
        }

        internal static void ComponentAdded(Component c)
        {
            if (batches.Count > 0) batches.Peek().Add(c);
            else TryAwake(c);
        }

        static void TryAwake(Component c)
        {
            if (batches.Count > 0 || c.awoken || c.destroyed || c.go == null || !c.go.IsLive || !c.go.activeInHierarchy) return;
            c.awoken = true;
            if (c is MonoBehaviour mb) Messages.Send(mb, "Awake");
        }

        /// <summary>Awake for every not yet awoken component of the (now active and live) object and its children.</summary>
        internal static void AwakeTree(GameObject go)
        {
            if (batches.Count > 0 || !go.IsLive || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) TryAwake(c);
            foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        static bool OwnerRunning(Coroutine co) =>
            !co.owner.destroyed && co.owner.go != null && co.owner.go.IsLive && co.owner.go.activeInHierarchy;

        internal static void StopCoroutinesOfInactive()
        {
            foreach (var co in coroutines)
                if (!co.finished && !OwnerRunning(co)) co.Stop();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (owner.destroyed || !owner.go.IsLive || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            co.Advance(force: true);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (var co in coroutines)
                if (co.owner == owner && co.methodName == methodName) co.Stop();
        }

        internal static void QueueDestroy(Object obj) => destroyQueue.Add(obj);

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    var tree = new List<GameObject>();
                    CollectTree(go, tree);
                    foreach (var g in tree)
                        foreach (var c in g.components.ToArray())
                            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
                    go.transform.SetParentRaw(null);
                    foreach (var g in tree)
                    {
                        g.destroyed = true;
                        foreach (var c in g.components) { c.destroyed = true; components.Remove(c); }
                        objects.Remove(g);
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                case Component c:
                    if (c is MonoBehaviour m && m.awoken) Messages.Send(m, "OnDestroy");
                    c.destroyed = true;
                    c.go?.components.Remove(c);
                    components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
            StopCoroutinesOfInactive();
            coroutines.RemoveAll(co => co.finished);
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.children) CollectTree(child.gameObject, into);
        }

        // ---- scenes ----

        internal static Scene GetScene(string name)
        {
            foreach (var s in loadedScenes) if (s.name == name) return new Scene(s);
            return new Scene(null);
        }

        internal static void RequestLoad(string name) => pendingLoad = name;

        internal static AsyncOperation RequestLoadAsync(string name, bool additive)
        {
            var op = new AsyncOperation();
            asyncRequests.Add((Time.frameCount, () =>
            {
                LoadNow(name, additive);
                op.doneFrame = Time.frameCount;
            }));
            return op;
        }

        internal static AsyncOperation RequestUnload(string name)
        {
            bool known = loadedScenes.Exists(s => s.name == name) || asyncRequests.Count > 0 && builders.ContainsKey(name);
            if (!known)
            {
                Debug.LogError("Scene to unload is invalid: " + name);
                return null;
            }
            var op = new AsyncOperation();
            asyncRequests.Add((Time.frameCount, () =>
            {
                UnloadNow(name);
                op.doneFrame = Time.frameCount;
            }));
            return op;
        }

        static void LoadNow(string name, bool additive)
        {
            if (!builders.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered with EngineHost.RegisterScene.");
                return;
            }
            if (!additive)
            {
                foreach (var go in objects.ToArray())
                    if (!go.destroyed && go.transform.parentRaw == null && (go.scene != null || !go.template)) DestroyNow(go);
                foreach (var s in loadedScenes) s.loaded = false;
                loadedScenes.Clear();
                activeScene = null;
            }
            var scene = new SceneData(name) { loaded = true };
            loadedScenes.Add(scene);
            if (activeScene == null) activeScene = scene;
            var previous = building;
            building = scene;
            var batch = BeginBatch();
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                building = previous;
                batch.Dispose();
            }
        }

        static void UnloadNow(string name)
        {
            var scene = loadedScenes.Find(s => s.name == name);
            if (scene == null) return;
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.scene == scene && (go.transform.parentRaw == null || go.transform.parentRaw.gameObject.scene != scene))
                    DestroyNow(go);
            scene.loaded = false;
            loadedScenes.Remove(scene);
            if (activeScene == scene) activeScene = loadedScenes.Count > 0 ? loadedScenes[0] : null;
        }
    }
}
