// Stand-in for the Unity engine: the frame loop, message dispatch, scene registry, assets and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives a simulated frame loop: Tick advances time by a fixed step, then runs Start for newly
    /// awoken behaviours, FixedUpdate and physics, Update, coroutines, tweens, LateUpdate,
    /// visibility messages and queued destroys, in that order. Components join per-type lists as
    /// they enter the scene, and each phase walks a snapshot copy of its list, so callbacks may add
    /// or remove objects mid-loop. Destroyed entries are first only flagged, and Compact prunes
    /// them later once the dirty flag is set. Reset tears all objects down and restores time,
    /// physics, the anyKey input flag, log listeners, the random seed and tweens to a known state.
    /// </summary>
    public static class Engine
    {
        public const float Step = 0.05f;

        public static string AssetRoot = AppContext.BaseDirectory;

        internal sealed class SceneRecord
        {
            public string Name;
            public bool Placeholder;
            public readonly List<GameObject> Objects = new List<GameObject>();
        }

        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        private static readonly List<Renderer> s_Renderers = new List<Renderer>();
        private static readonly List<Camera> s_Cameras = new List<Camera>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<SceneRecord> s_Scenes = new List<SceneRecord>();
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool s_Dirty;

        // ---- frame loop ----

        public static void Tick()
        {
            Time.frameCount++;
            // Each Tick is one frame of exactly Step seconds times timeScale, so FixedUpdate runs
            // once per frame whenever timeScale is above zero; Unity instead measures real frame
            // time and may run FixedUpdate zero or several times in one frame.
            Time.deltaTime = Step * Time.timeScale;
            Time.time += Time.deltaTime;

            RunStarts();
            if (Time.timeScale > 0f)
            {
                RunMessage("FixedUpdate");
                if (Physics2D.simulationMode == SimulationMode2D.FixedUpdate)
                {
                    Physics2D.Simulate(Time.fixedDeltaTime);
                }
            }
            RunStarts();
            RunMessage("Update");
            RunCoroutines();
            UpdateTweens();
            RunMessage("LateUpdate");
            UpdateVisibility();
            ProcessDestroys();
        }

        // Destroys every scene object and clears time, tweens, physics contacts and loaded scenes.
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    DestroyGameObject(go);
                }
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_Renderers.Clear();
            s_Cameras.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_Scenes.Clear();
            s_Prefabs.Clear();
            Time.frameCount = 0;
            Time.time = 0f;
            Time.timeScale = 1f;
            Time.deltaTime = Step;
            Physics2D.Reset();
            Input.anyKey = false;
            Application.ClearLogListeners();
            // The generator is reseeded with the same value on every reset, so random sequences
            // repeat from run to run, whereas Unity seeds it differently each session.
            Random.InitState(12345);
            try
            {
                DG.Tweening.DOTween.KillAllInternal();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Call(mb, "Start", null);
                }
            }
        }

        private static void RunMessage(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started && mb.isActiveAndEnabled)
                {
                    Call(mb, message, null);
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy)
                {
                    co.m_Done = true;
                    continue;
                }
                if (co.Ready)
                {
                    co.Step();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        private static void UpdateTweens()
        {
            try
            {
                DG.Tweening.DOTween.ManualUpdate(Time.deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void UpdateVisibility()
        {
            // Visibility is judged only against Camera.main as an orthographic rectangle, with the
            // transform's lossy scale standing in for the object's size, where Unity tests
            // renderer bounds against every rendering camera's view. For example, orthographicSize
            // 5 on a 16:9 screen gives a halfWidth of about 8.89, so an object of scale 2 at x 9.8
            // is visible, because 9.8 is no more than 8.89 plus 1.
            Camera camera = Camera.main;
            float halfHeight = camera != null ? camera.orthographicSize : 0f;
            float halfWidth = halfHeight * ((float)Screen.width / Screen.height);
            Vector3 center = camera != null ? camera.transform.position : Vector3.zero;
            foreach (Renderer r in s_Renderers.ToArray())
            {
                if (r.m_Destroyed)
                {
                    continue;
                }
                bool active = r.m_GameObject.activeInHierarchy;
                bool visible = false;
                if (active && r.m_Enabled && camera != null)
                {
                    Transform t = r.transform;
                    Vector3 p = t.position;
                    Vector3 s = t.lossyScale;
                    visible = Math.Abs(p.x - center.x) <= halfWidth + Math.Abs(s.x) * 0.5f
                        && Math.Abs(p.y - center.y) <= halfHeight + Math.Abs(s.y) * 0.5f;
                }
                if (visible != r.m_Visible)
                {
                    r.m_Visible = visible;
                    if (active)
                    {
                        SendToObject(r.m_GameObject, visible ? "OnBecameVisible" : "OnBecameInvisible", null);
                    }
                }
            }
        }

        private static void ProcessDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
            Compact();
        }

        private static void Compact()
        {
            if (!s_Dirty)
            {
                return;
            }
            s_Dirty = false;
            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(o => o.m_Destroyed);
            s_Colliders.RemoveAll(o => o.m_Destroyed);
            s_Bodies.RemoveAll(o => o.m_Destroyed);
            s_Renderers.RemoveAll(o => o.m_Destroyed);
            s_Cameras.RemoveAll(o => o.m_Destroyed);
            foreach (SceneRecord scene in s_Scenes)
            {
                scene.Objects.RemoveAll(o => o.m_Destroyed);
            }
        }

        // ---- messages ----

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (s_Messages.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            MethodInfo withArgument = null;
            MethodInfo withoutArgument = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != message || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int count = m.GetParameters().Length;
                    if (count == 1 && withArgument == null)
                    {
                        withArgument = m;
                    }
                    else if (count == 0 && withoutArgument == null)
                    {
                        withoutArgument = m;
                    }
                }
                if (withArgument != null || withoutArgument != null)
                {
                    break;
                }
            }
            found = withArgument ?? withoutArgument;
            s_Messages[(type, message)] = found;
            return found;
        }

        // Calls a message method like Unity (private methods too); exceptions are logged, not thrown.
        internal static void Call(MonoBehaviour mb, string message, object argument)
        {
            MethodInfo m = FindMessage(mb.GetType(), message);
            if (m == null)
            {
                return;
            }
            ParameterInfo[] parameters = m.GetParameters();
            object[] args = null;
            if (parameters.Length == 1)
            {
                if (argument != null && !parameters[0].ParameterType.IsInstanceOfType(argument))
                {
                    return;
                }
                args = new[] { argument };
            }
            try
            {
                object result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (result is IEnumerator routine && mb.m_GameObject.activeInHierarchy)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Physics / visibility messages go to every awake behaviour on the object, enabled or not, as in Unity.
        internal static void SendToObject(GameObject go, string message, object argument)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed && go.activeInHierarchy)
                {
                    Call(mb, message, argument);
                }
            }
        }

        // ---- registry and lifecycle ----

        internal static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Engine).Assembly;
        }

        internal static bool IsCreatableEngineType(Type type)
        {
            return IsEngineType(type) && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type)
                && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
        }

        internal static List<GameObject> SceneObjectsSnapshot()
        {
            List<GameObject> result = new List<GameObject>(s_Objects.Count);
            foreach (GameObject go in s_Objects)
            {
                if (!go.m_Destroyed)
                {
                    result.Add(go);
                }
            }
            return result;
        }

        internal static List<Camera> Cameras() { return s_Cameras; }
        internal static List<Collider2D> Colliders() { return s_Colliders; }
        internal static List<Rigidbody2D> Bodies() { return s_Bodies; }

        internal static void RegisterObject(GameObject go)
        {
            if (!go.m_InScene)
            {
                go.m_InScene = true;
                s_Objects.Add(go);
            }
        }

        internal static void RegisterComponent(Component c, bool wake)
        {
            switch (c)
            {
                case MonoBehaviour mb:
                    s_Behaviours.Add(mb);
                    break;
                case Collider2D collider:
                    s_Colliders.Add(collider);
                    break;
                case Rigidbody2D body:
                    s_Bodies.Add(body);
                    break;
                case Renderer renderer:
                    s_Renderers.Add(renderer);
                    break;
                case Camera camera:
                    s_Cameras.Add(camera);
                    break;
            }
            if (wake && c is MonoBehaviour behaviour && c.m_GameObject.activeInHierarchy)
            {
                Wake(behaviour);
            }
        }

        // Puts an object built outside the scene (a copy, a scene file's object) into it, then wakes it.
        internal static void AddToScene(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject go in all)
            {
                RegisterObject(go);
                foreach (Component c in go.m_Components)
                {
                    if (!(c is Transform))
                    {
                        RegisterComponent(c, false);
                    }
                }
            }
            foreach (GameObject go in all)
            {
                if (go.activeInHierarchy)
                {
                    Activate(go);
                }
            }
        }

        internal static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                Collect(child.m_GameObject, into);
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake", null);
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Call(mb, "OnEnable", null);
            }
        }

        private static void Sleep(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Call(mb, "OnDisable", null);
            }
        }

        private static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Sleep(mb);
                }
            }
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Owner.m_GameObject == go)
                {
                    co.m_Done = true;
                }
            }
        }

        // Runs a change of active state or parent and sends Awake/OnEnable/OnDisable for what it changed.
        internal static void ChangeHierarchy(GameObject go, Action change)
        {
            if (!go.m_InScene)
            {
                change();
                return;
            }
            List<GameObject> all = new List<GameObject>();
            Collect(go, all);
            bool[] before = new bool[all.Count];
            for (int i = 0; i < all.Count; i++)
            {
                before[i] = all[i].activeInHierarchy;
            }
            change();
            for (int i = 0; i < all.Count; i++)
            {
                GameObject g = all[i];
                if (g.m_Destroyed)
                {
                    continue;
                }
                bool after = g.activeInHierarchy;
                if (!before[i] && after)
                {
                    Activate(g);
                }
                else if (before[i] && !after)
                {
                    Deactivate(g);
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.m_GameObject.m_InScene || !mb.m_Awoken || mb.m_Destroyed)
            {
                return;
            }
            if (mb.m_Enabled && mb.m_GameObject.activeInHierarchy)
            {
                Wake(mb);
            }
            else if (!mb.m_Enabled)
            {
                Sleep(mb);
            }
        }

        internal static void StartCoroutine(Coroutine co)
        {
            co.Step();
            if (!co.m_Done)
            {
                s_Coroutines.Add(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Owner == owner)
                {
                    co.m_Done = true;
                }
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj)
        {
            if (!Object.IsNullLike(obj) && !s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNullLike(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(root, all);
            bool[] active = new bool[all.Count];
            for (int i = 0; i < all.Count; i++)
            {
                active[i] = all[i].activeInHierarchy;
            }
            for (int i = 0; i < all.Count; i++)
            {
                if (active[i])
                {
                    Deactivate(all[i]);
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                    {
                        Call(mb, "OnDestroy", null);
                    }
                }
            }
            Transform parent = root.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(root.m_Transform);
                root.m_Transform.m_Parent = null;
            }
            foreach (GameObject go in all)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            s_Dirty = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Sleep(mb);
                StopCoroutines(mb);
                if (mb.m_Awoken)
                {
                    Call(mb, "OnDestroy", null);
                }
            }
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
            s_Dirty = true;
        }

        // ---- assets and scenes ----

        // By extension: .prefab -> GameObject (file or blank placeholder), text -> TextAsset or null,
        // image -> blank Sprite, sound -> blank AudioClip, else a blank Object.
        public static object LoadAsset(string assetName)
        {
            string path = Path.Combine(AssetRoot, assetName);
            string baseName = Path.GetFileNameWithoutExtension(assetName);
            switch (Path.GetExtension(assetName).ToLowerInvariant())
            {
                case ".prefab":
                    if (!s_Prefabs.TryGetValue(assetName, out GameObject prefab) || prefab.m_Destroyed)
                    {
                        prefab = File.Exists(path) ? PrefabFile.LoadPrefab(path) : Placeholders.Blank(baseName);
                        s_Prefabs[assetName] = prefab;
                    }
                    return prefab;
                case ".txt":
                case ".bytes":
                case ".json":
                case ".csv":
                case ".xml":
                    return File.Exists(path) ? new TextAsset(File.ReadAllBytes(path)) { name = baseName } : null;
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".tga":
                    return new Sprite { name = baseName };
                case ".mp3":
                case ".wav":
                case ".ogg":
                    return new AudioClip { name = baseName };
                default:
                    return new Object { name = baseName };
            }
        }

        // A scene file (plain prefab format, several roots allowed) is built; without one it is a placeholder scene.
        public static void LoadScene(string sceneAssetName)
        {
            SceneRecord scene = new SceneRecord { Name = sceneAssetName };
            string path = Path.Combine(AssetRoot, sceneAssetName);
            s_Scenes.Add(scene);
            if (!File.Exists(path))
            {
                scene.Placeholder = true;
                return;
            }
            foreach (GameObject root in PrefabFile.Load(path))
            {
                root.m_Scene = scene;
                scene.Objects.Add(root);
                AddToScene(root);
            }
        }

        public static void UnloadScene(string sceneAssetName)
        {
            SceneRecord scene = s_Scenes.FindLast(s => s.Name == sceneAssetName);
            if (scene == null)
            {
                return;
            }
            s_Scenes.Remove(scene);
            foreach (GameObject go in scene.Objects.ToArray())
            {
                DestroyNow(go);
            }
            Compact();
        }

        // GameObject.Find / FindGameObjectWithTag in a placeholder scene make the object they ask for.
        internal static GameObject MakeSceneObject(string name, string tag)
        {
            SceneRecord scene = s_Scenes.FindLast(s => s.Placeholder);
            if (scene == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            GameObject go = new GameObject(name);
            go.m_Placeholder = true;
            go.m_Scene = scene;
            if (tag != null)
            {
                go.tag = tag;
            }
            scene.Objects.Add(go);
            return go;
        }
    }
}
