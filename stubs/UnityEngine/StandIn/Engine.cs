// Stand-in-only driver of Unity's player loop (nothing in the game calls it): frames, messages, coroutines, destroys, scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Does Unity's part for the host and the tests. One <see cref="Frame"/> = time advanced, Start of the components
    /// waiting for it, pending scene loads (then Start of theirs), Update, coroutines, <see cref="Ticked"/>, LateUpdate,
    /// deferred destroys, WaitForEndOfFrame coroutines. Messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, ...)
    /// are found by name, public or not, on the most-derived declaration.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly List<(string name, LoadSceneMode mode)> s_pendingLoads = new List<(string, LoadSceneMode)>();
        private static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        internal static SceneData s_activeScene;
        internal static SceneData s_ddolScene;
        private static SceneData s_buildingScene;
        private static SceneData s_assetScene;
        private static SceneData s_forcedScene;
        private static int s_suspend;
        private static int s_nextSceneHandle;
        private static string s_persistentDataPath;

        static Engine() => CreateDefaultScene();

        /// <summary>Raised once a frame after Update and the coroutines (tweens, UniTask and other stand-ins advance here).</summary>
        public static event Action Ticked;

        /// <summary>Raised by <see cref="Reset"/> after every object is destroyed, so other stand-ins clear their state.</summary>
        public static event Action Resetting;

        /// <summary>Application.persistentDataPath (default: a MIVEREX folder under the temp folder).</summary>
        public static string PersistentDataPath
        {
            // Unity derives this path from the player's company and product names. Here it is a
            // fixed folder under the temp path until set, so every run on one machine shares the
            // same saves.
            get => s_persistentDataPath ??= Path.Combine(Path.GetTempPath(), "MIVEREX", "save");
            set => s_persistentDataPath = value;
        }

        /// <summary>The folder of the shipped data/ (read by Resources and the asset loader).</summary>
        public static string DataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>Screen size reported by Screen.width/height.</summary>
        public static int ScreenWidth { get; set; } = 1920;
        /// <summary>
        /// These are fixed numbers until set. Unity reports the real window or display size and
        /// updates it when the window is resized.
        /// </summary>
        public static int ScreenHeight { get; set; } = 1080;

        /// <summary>Registers a scene by name: build creates its root objects (SceneManager.LoadScene runs it).</summary>
        public static void RegisterScene(string name, Action build) => s_sceneBuilders[name] = build;

        /// <summary>Every live GameObject, in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => s_objects;

        /// <summary>
        /// Frame itself sends no FixedUpdate and advances no physics, unlike Unity's loop. Start,
        /// Update, LateUpdate and the two coroutine passes run once per call with the given delta.
        /// Destroys requested during the frame take effect only at the two ProcessDestroys points.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            RunStarts();
            if (ApplyPendingLoads()) RunStarts();
            ForEachEnabled(mb => Send(mb, "Update"));
            RunCoroutines(false);
            Ticked?.Invoke();
            ForEachEnabled(mb => Send(mb, "LateUpdate"));
            ProcessDestroys();
            RunCoroutines(true);
            ProcessDestroys();
        }

        /// <summary>Runs frames for the given seconds of unscaled time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-6f; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>
        /// For tests: destroys every scene object at once (OnDisable/OnDestroy; assets stay), drops coroutines, pending loads and
        /// destroys, resets Time and the log filter, starts a fresh empty active scene, then raises
        /// <see cref="Resetting"/>. Registered scenes, the paths and the screen size are kept.
        /// </summary>
        public static void Reset()
        {
            DestroyAll(keepAssets: true); // assets (prefabs, art) live outside the scenes and stay, as the game's caches hold them
            s_coroutines.Clear();
            s_pendingLoads.Clear();
            s_pendingDestroy.Clear();
            s_suspend = 0;
            s_buildingScene = s_forcedScene = null;
            Time.Reset();
            Debug.ResetLogger();
            CreateDefaultScene();
            Resetting?.Invoke();
        }

        /// <summary>The end of the run as Unity does it at quit: OnApplicationQuit, then OnDisable/OnDestroy of everything.</summary>
        public static void UnloadAll()
        {
            ForEachBehaviour(mb => Send(mb, "OnApplicationQuit"), false);
            DestroyAll();
        }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour.</summary>
        public static void ApplicationPause(bool paused) => ForEachBehaviour(mb => Send(mb, "OnApplicationPause", paused, true, out _), true);

        private static bool s_initializedOnLoad;

        /// <summary>
        /// Calls every static [RuntimeInitializeOnLoadMethod] of the game once per process, when the first GameObject
        /// is created (before any scene object's Awake).
        /// </summary>
        private static void RunInitializeOnLoadMethods()
        {
            s_initializedOnLoad = true;
            string stubs = typeof(Object).Assembly.GetName().Name;
            var assemblies = new HashSet<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            foreach (Assembly asm in assemblies.ToArray())
                foreach (AssemblyName name in asm.GetReferencedAssemblies())
                    try { assemblies.Add(Assembly.Load(name)); }
                    catch (Exception) { }
            foreach (Assembly asm in assemblies)
            {
                if (asm.GetReferencedAssemblies().All(a => a.Name != stubs)) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Unity runs these methods by their RuntimeInitializeLoadType, and the
                        // default, AfterSceneLoad, comes after the first scene's Awake calls. Here
                        // every such method runs at once, whatever its load type, when the first
                        // GameObject registers, so always before any Awake. Only assemblies that
                        // reference the stubs assembly are scanned.
                        if (!m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) || m.GetParameters().Length != 0) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
            }
        }

        /// <summary>Calls the message by name on target (public or not); false when it has none.</summary>
        public static bool CallMessage(object target, string name) => Send(target, name, null, false, out _);

        internal static bool CallMessage(object target, string name, object arg, bool hasArg) => Send(target, name, arg, hasArg, out _);

        // ---- registry and lifecycle ----

        internal static void Register(GameObject go)
        {
            if (!s_initializedOnLoad) RunInitializeOnLoadMethods();
            go.m_scene = s_forcedScene ?? s_buildingScene ?? s_activeScene;
            s_objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects() => s_objects.ToArray().Where(g => !g.m_destroyed && g.m_scene != s_assetScene);

        /// <summary>Creates objects outside every scene, as assets (prefabs): kept across loads and not found by Find*.</summary>
        internal static bool CreatingAssets => s_forcedScene != null && s_forcedScene == s_assetScene;

        internal static T AsAsset<T>(Func<T> create)
        {
            SceneData previous = s_forcedScene;
            s_forcedScene = s_assetScene ??= new SceneData { name = "Assets", handle = --s_nextSceneHandle };
            try { return create(); }
            finally { s_forcedScene = previous; }
        }

        internal static int RootIndex(Transform t) => s_objects.Where(g => g.transform.m_parent is null && g.m_scene == t.gameObject.m_scene).ToList().IndexOf(t.gameObject);

        internal static void SetScene(GameObject go, SceneData scene)
        {
            go.m_scene = scene;
            foreach (Transform c in go.transform.m_children) SetScene(c.gameObject, scene);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed || go.m_dying || go.m_scene == s_assetScene) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Brings the hierarchy's MonoBehaviours in line with their active/enabled state: Awake once, OnEnable/OnDisable.</summary>
        internal static void Refresh(GameObject go)
        {
            // Objects outside the scenes (prefab assets) stay inert, as in Unity.
            if (s_suspend > 0 || go.m_destroyed || go.m_dying || go.m_scene == s_assetScene && s_assetScene != null) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                if (active && !mb.m_awoken)
                {
                    mb.m_awoken = true;
                    Send(mb, "Awake");
                    if (go.m_destroyed || go.m_dying) return;
                    active = go.activeInHierarchy;
                }
                bool want = active && mb.enabled && mb.m_awoken && !mb.m_destroyed;
                if (want && !mb.m_enabledCalled)
                {
                    mb.m_enabledCalled = true;
                    Send(mb, "OnEnable");
                }
                else if (!want && mb.m_enabledCalled)
                {
                    mb.m_enabledCalled = false;
                    Send(mb, "OnDisable");
                }
                if (go.m_destroyed || go.m_dying) return;
                active = go.activeInHierarchy;
                if (!active) StopAllCoroutines(mb);
            }
            foreach (Transform child in go.transform.m_children.ToArray()) Refresh(child.gameObject);
        }

        private static void ForEachBehaviour(Action<MonoBehaviour> action, bool enabledOnly)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed) continue;
                List<Component> list = go.m_components;
                for (int i = 0; i < list.Count; i++)
                    if (list[i] is MonoBehaviour mb && !mb.m_destroyed && (!enabledOnly || mb.m_enabledCalled)) action(mb);
            }
        }

        private static void ForEachEnabled(Action<MonoBehaviour> action) => ForEachBehaviour(mb =>
        {
            if (!mb.m_enabledCalled || mb.m_destroyed) return;
            if (!mb.m_started)
            {
                if (PendingDestroy(mb)) return;
                RunStart(mb);
            }
            if (mb.m_enabledCalled && !mb.m_destroyed) action(mb);
        }, true);

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                ForEachBehaviour(mb =>
                {
                    if (mb.m_started || !mb.m_enabledCalled || PendingDestroy(mb)) return;
                    any = true;
                    RunStart(mb);
                }, true);
            }
        }

        private static void RunStart(MonoBehaviour mb)
        {
            mb.m_started = true;
            Send(mb, "Start", null, false, out object result);
            if (result is IEnumerator routine && !mb.m_destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine);
        }

        // ---- messages ----

        private static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();

        private static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            if (s_methods.TryGetValue((type, name, withArg), out MethodInfo m)) return m;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                MethodInfo[] candidates = t.GetMethods(flags).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
                if (withArg) m = candidates.FirstOrDefault(x => x.GetParameters().Length == 1);
                m ??= candidates.FirstOrDefault(x => x.GetParameters().Length == 0);
            }
            return s_methods[(type, name, withArg)] = m;
        }

        private static bool Send(object target, string name) => Send(target, name, null, false, out _);

        private static bool Send(object target, string name, object arg, bool hasArg, out object result)
        {
            result = null;
            MethodInfo m = FindMethod(target.GetType(), name, hasArg);
            if (m == null) return false;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner) { c.m_stack.Push(inner); continue; }
                c.m_wait = y;
                c.m_waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.m_waitUntil = Time.time + w.m_Seconds;
                return;
            }
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.m_wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.frameCount > c.m_waitFrame && Time.time >= c.m_waitUntil;
                case Coroutine other: return other.m_done;
                default: return !endOfFrame && Time.frameCount > c.m_waitFrame;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (!c.m_done && Ready(c, endOfFrame)) Step(c);
        }

        private static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_coroutines.Remove(c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_owner == owner) Finish(routine);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            if (s_coroutines.Count == 0) return;
            foreach (Coroutine c in s_coroutines.ToArray()) if (c.m_owner == owner) Finish(c);
        }

        // ---- destroy ----

        internal static void DestroyDeferred(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            s_pendingDestroy.Add(obj);
        }

        /// <summary>Destroyed in Awake (or before its first frame): such a component never gets Start.</summary>
        private static bool PendingDestroy(MonoBehaviour mb)
        {
            foreach (Object obj in s_pendingDestroy)
                if (obj == mb || obj is GameObject go && mb.transform.IsChildOf(go.transform)) return true;
            return false;
        }

        private static void ProcessDestroys()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object[] due = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                foreach (Object obj in due) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError($"Destroying the transform component is not allowed ({t.name}); destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.m_enabledCalled) { mb.m_enabledCalled = false; Send(mb, "OnDisable"); }
                        if (mb.m_awoken) Send(mb, "OnDestroy");
                        StopAllCoroutines(mb);
                    }
                    c.m_destroyed = true;
                    c.gameObject?.m_components.Remove(c);
                    break;
                default:
                    if (obj is ScriptableObject)
                    {
                        Send(obj, "OnDisable");
                        Send(obj, "OnDestroy");
                    }
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.transform.m_children) Collect(c.gameObject, list);
        }

        private static void DestroyGameObject(GameObject root)
        {
            if (root.m_dying) return;
            var list = new List<GameObject>();
            Collect(root, list);
            foreach (GameObject go in list) go.m_dying = true;
            foreach (GameObject go in list)
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_enabledCalled) { mb.m_enabledCalled = false; Send(mb, "OnDisable"); }
            foreach (GameObject go in list)
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Send(mb, "OnDestroy");
            foreach (GameObject go in list)
            {
                foreach (Component c in go.m_components)
                {
                    c.m_destroyed = true;
                    if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                }
                go.m_destroyed = true;
                s_objects.Remove(go);
            }
            root.transform.m_parent?.m_children.Remove(root.transform);
            root.transform.m_parent = null;
        }

        private static void DestroyAll(bool keepAssets = false)
        {
            List<GameObject> assets = keepAssets ? s_objects.Where(g => g.m_scene == s_assetScene && s_assetScene != null).ToList() : new List<GameObject>();
            s_objects.RemoveAll(assets.Contains);
            while (s_objects.Count > 0)
            {
                GameObject root = s_objects.FirstOrDefault(g => g.transform.m_parent is null) ?? s_objects[0];
                if (root.m_dying) { s_objects.Remove(root); continue; }
                DestroyGameObject(root);
            }
            s_objects.AddRange(assets);
        }

        // ---- DontDestroyOnLoad and scenes ----

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (s_ddolScene == null)
            {
                s_ddolScene = new SceneData { name = "DontDestroyOnLoad", handle = --s_nextSceneHandle, isLoaded = true };
            }
            // Unity honours DontDestroyOnLoad only for a root GameObject or a component on one,
            // and logs a warning and leaves a child where it is. Here a child's whole root
            // hierarchy is moved into the DontDestroyOnLoad scene.
            SetScene(go.transform.root.gameObject, s_ddolScene);
        }

        private static void CreateDefaultScene()
        {
            s_scenes.Clear();
            s_ddolScene = null;
            s_activeScene = new SceneData { name = "Untitled", handle = ++s_nextSceneHandle, isLoaded = true };
            s_scenes.Add(s_activeScene);
        }

        internal static void QueueLoad(string sceneName, LoadSceneMode mode)
        {
            if (!s_sceneBuilders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings (StandIn.Engine.RegisterScene).");
                return;
            }
            s_pendingLoads.Add((sceneName, mode));
        }

        private static bool ApplyPendingLoads()
        {
            bool any = s_pendingLoads.Count > 0;
            while (s_pendingLoads.Count > 0)
            {
                var (name, mode) = s_pendingLoads[0];
                s_pendingLoads.RemoveAt(0);
                LoadNow(name, mode);
            }
            if (any) ProcessDestroys();
            return any;
        }

        /// <summary>Loads a registered scene at once (SceneManager.LoadScene applies it at the next frame).</summary>
        public static Scene LoadNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in s_scenes.ToArray()) UnloadNow(old);
            var data = new SceneData { name = name, handle = ++s_nextSceneHandle, isLoaded = true };
            s_scenes.Add(data);
            if (mode == LoadSceneMode.Single || s_activeScene == null) s_activeScene = data;
            SceneData previous = s_buildingScene;
            s_buildingScene = data;
            s_suspend++;
            try
            {
                s_sceneBuilders[name]();
                foreach (GameObject root in RootsOf(data)) Placeholders.Wire(root);
            }
            finally
            {
                s_suspend--;
                s_buildingScene = previous;
            }
            foreach (GameObject root in RootsOf(data)) Refresh(root);
            return new Scene(data);
        }

        private static void UnloadNow(SceneData data)
        {
            foreach (GameObject root in RootsOf(data)) DestroyGameObject(root);
            data.isLoaded = false;
            s_scenes.Remove(data);
            if (s_activeScene == data) s_activeScene = s_scenes.FirstOrDefault();
        }

        internal static List<GameObject> RootsOf(SceneData data) =>
            s_objects.Where(g => g.m_scene == data && g.transform.m_parent is null && !g.m_destroyed).ToList();

        // ---- Instantiate ----

        /// <summary>Instantiate: with a parent the local placement is kept, without one the world placement.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is null || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = CloneAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            s_suspend++;
            try
            {
                clone = CloneHierarchy(source, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                    if (pair.Key is Component src) UnityFields.CopyFields(src, (Component)pair.Value, map);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                else
                {
                    clone.transform.position = source.transform.position;
                    clone.transform.rotation = source.transform.rotation;
                }
            }
            finally
            {
                s_suspend--;
            }
            Refresh(clone);
            return map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            go.m_activeSelf = source.m_activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            Transform st = source.transform, dt = go.transform;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_children)
            {
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.m_parent = dt;
                dt.m_children.Add(cc.transform);
            }
            return go;
        }

        private static Object CloneAsset(Object original)
        {
            if (!(original is ScriptableObject)) return original.MemberwiseCopy();
            Object copy;
            try { copy = (Object)Activator.CreateInstance(original.GetType(), true); }
            catch (MissingMethodException) { return original.MemberwiseCopy(); }
            UnityFields.CopyFields(original, copy, new Dictionary<Object, Object>());
            Send(copy, "Awake");
            Send(copy, "OnEnable");
            return copy;
        }
    }
}
