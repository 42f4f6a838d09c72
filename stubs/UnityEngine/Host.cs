// Stand-in for the Unity player: it sends the scripts their messages, runs the frames, loads the
// scenes, and is the host's side (register scenes and resources, keys, clicks, typing, screen).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;

namespace UnityEngine
{
    internal interface IDone
    {
        bool Done { get; }
    }

    public static class Host
    {
        internal class SceneData
        {
            public string name;
            public readonly List<GameObject> objects = new List<GameObject>();
        }

        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public double due, repeat;
        }

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, long> downloadBytes = new Dictionary<string, long>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Func<bool>> tickers = new List<Func<bool>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static SceneData active;
        static string pendingScene;
        static bool building, buildingPrefab;
        internal static double now;
        internal static long frame;

        internal static KeyCode? keyUp, pendingKeyUp;
        internal static KeyCode[] keysHeld = new KeyCode[0], pendingKeysHeld;
        static string clickCaption, typed;
        static int clickIndex;
        static bool clickHit;
        static List<string> gui = new List<string>(), row;

        /// <summary>
        /// What OnGUI drew in the last frame, a line a row.
        /// </summary>
        public static IReadOnlyList<string> GuiLines { get; private set; } = new List<string>();

        public static IReadOnlyDictionary<string, object> Prefs => prefs;
        public static string ActiveSceneName => active?.name;

        public static void AddScene(string name, Action build, long downloadSize = 0)
        {
            scenes[name] = build;
            downloadBytes[name] = downloadSize;
        }

        /// <summary>
        /// Builds a prefab kept in Resources at the path; it never gets messages and is in no scene.
        /// </summary>
        public static GameObject AddPrefab(string path, Action<GameObject> build)
        {
            buildingPrefab = true;
            var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            build(go);
            buildingPrefab = false;
            resources[path] = go;
            return go;
        }

        internal static bool HasScene(string name) => scenes.ContainsKey(name);
        internal static long DownloadSize(string name) => downloadBytes.TryGetValue(name, out var bytes) ? bytes : 0;

        internal static void LoadScene(string name)
        {
            if (HasScene(name)) pendingScene = name;
            else Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
        }

        internal static void Created(GameObject go)
        {
            go.prefab = buildingPrefab;
            if (buildingPrefab) return;
            go.scene = active;
            active?.objects.Add(go);
        }

        internal static IEnumerable<GameObject> ActiveObjects() => active == null ? Enumerable.Empty<GameObject>() : active.objects.Where(g => g.activeInHierarchy).ToList();
        static List<MonoBehaviour> Behaviours() => ActiveObjects().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.live).ToList();

        /// <summary>
        /// Brings the messages of an object and its children in line with their active and enabled state.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            if (go.prefab || building) return;
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Refresh(Component c)
        {
            if (!(c is MonoBehaviour b) || b.gameObject.prefab || building || b.destroyed) return;
            if (b.gameObject.activeInHierarchy && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            bool on = b.enabled && b.gameObject.activeInHierarchy && !b.destroyed;
            if (on && !b.live)
            {
                b.live = true;
                Send(b, "OnEnable");
            }
            else if (!on && b.live)
            {
                b.live = false;
                Send(b, "OnDisable");
            }
        }

        /// <summary>
        /// Calls a message, public or private, if the script has it; an exception is logged and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = b.GetType(); method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                methods[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                var inner = e.InnerException;
                // Only the exception type, the message and the first stack line are logged, with
                // LogType.Error, whereas Unity logs an uncaught script exception with
                // LogType.Exception.
                Debug.LogError($"{inner.GetType().Name}: {inner.Message}\n{inner.StackTrace?.Split('\n')[0].Trim()}");
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat) =>
            invokes.Add(new Invocation { target = target, method = method, due = now + time, repeat = repeat });

        /// <summary>
        /// Runs the routine to its first yield at once.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            if (Step(c)) routines.Add(c);
            return c;
        }

        static bool Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogError($"{e.GetType().Name}: {e.Message}");
                return false;
            }
            c.wait = c.routine.Current;
            c.frame = frame;
            if (c.wait is WaitForSeconds w) c.until = now + w.seconds;
            return true;
        }

        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForSeconds _ => now >= c.until - 1e-9,
            IDone d => d.Done,
            _ => frame > c.frame,
        };

        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(original, null, map);
            clone.name = original.name + "(Clone)";
            clone.transform.localPosition = position;
            clone.transform.localRotation = rotation;
            foreach (var c in map.Values.OfType<Component>().Where(c => !(c is Transform))) Remap(c, map);
            Refresh(clone);
            return clone;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name);
            go.tag = original.tag;
            go.SetActive(original.activeSelf);
            var (from, to) = (original.transform, go.transform);
            (to.localPosition, to.localRotation, to.localScale) = (from.localPosition, from.localRotation, from.localScale);
            to.SetParent(parent, false);
            map[original] = go;
            map[from] = to;
            foreach (var c in original.components.Skip(1))
            {
                // MemberwiseClone copies every field, including private and non-serialized ones,
                // which Unity's Instantiate leaves at their initial values. Reference-type fields
                // stay shared until Remap copies arrays and generic lists.
                var copy = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
                copy.gameObject = go;
                if (copy is MonoBehaviour b) b.awoken = b.live = b.started = false;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in from.children) CloneTree(child.gameObject, to, map);
            return go;
        }

        /// <summary>
        /// Points every field that referred into the original's hierarchy at the clone's counterpart,
        /// also inside lists and arrays, which are copied.
        /// </summary>
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            object Map(object v) => v is Object o && map.TryGetValue(o, out var m) ? m : v;
            // Only the component's own fields are walked, so references inside nested serializable
            // objects still point into the original, whereas Unity's Instantiate remaps them too.
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(c);
                    if (value is Array a)
                    {
                        var copy = (Array)a.Clone();
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(Map(copy.GetValue(i)), i);
                        f.SetValue(c, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType)
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var item in list) copy.Add(Map(item));
                        f.SetValue(c, copy);
                    }
                    else f.SetValue(c, Map(value));
                }
            }
        }

        /// <summary>
        /// OnDisable for every script of the object and its children first, then OnDestroy.
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            var objects = go is null ? new List<GameObject>() : Hierarchy(go).ToList();
            var parts = go is null ? new List<Component> { (Component)o } : objects.SelectMany(g => g.components).ToList();
            var scripts = parts.OfType<MonoBehaviour>().ToList();
            foreach (var b in scripts.Where(b => b.live))
            {
                b.live = false;
                Send(b, "OnDisable");
            }
            foreach (var b in scripts.Where(b => b.awoken)) Send(b, "OnDestroy");
            invokes.RemoveAll(i => scripts.Contains(i.target));
            routines.RemoveAll(r => scripts.Contains(r.owner));
            parts.ForEach(c => c.destroyed = true);
            foreach (var g in objects)
            {
                g.destroyed = true;
                g.scene?.objects.Remove(g);
            }
            if (!(go is null)) go.transform.SetParent(null, false);
            else if (!(o is Transform)) ((Component)o).gameObject.components.Remove((Component)o);
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go) => new[] { go }.Concat(go.transform.children.SelectMany(c => Hierarchy(c.gameObject)));

        /// <summary>
        /// One frame, in Unity's order.
        /// </summary>
        public static void Frame()
        {
            // A pending scene is built at the start of the next frame. After that, at most one
            // released key is taken in per frame, whereas Unity reports a release for each key let
            // go.
            if (pendingScene != null) BuildScene();
            (keyUp, keysHeld) = (pendingKeyUp, pendingKeysHeld ?? new KeyCode[0]);
            (pendingKeyUp, pendingKeysHeld) = (null, null);
            PhotonNetwork.Dispatch();
            tickers.RemoveAll(t => !t());
            // No FixedUpdate is sent in any frame, unlike Unity, which calls it at a fixed physics
            // step.
            foreach (var b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                if (b.live) Send(b, "Start");
            }
            foreach (var b in Behaviours().Where(b => b.started)) if (b.live) Send(b, "Update");
            foreach (var i in invokes.Where(i => i.due <= now + 1e-9).OrderBy(i => i.due).ToList())
            {
                if (!invokes.Contains(i)) continue;
                if (i.repeat < 0) invokes.Remove(i);
                else i.due += i.repeat;
                Send(i.target, i.method);
            }
            foreach (var r in routines.ToList())
            {
                if (!routines.Contains(r)) continue;
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (Ready(r) && !Step(r)) routines.Remove(r);
            }
            foreach (var b in Behaviours().Where(b => b.started)) if (b.live) Send(b, "LateUpdate");
            foreach (var camera in ActiveObjects().SelectMany(g => g.components).OfType<Camera>().Where(c => c.enabled).ToList())
            {
                var scripts = camera.gameObject.components.OfType<MonoBehaviour>().Where(b => b.live).ToList();
                foreach (var b in scripts) Send(b, "OnPreRender");
                foreach (var b in scripts) Send(b, "OnPostRender");
            }
            gui = new List<string>();
            // OnGUI is sent once per frame, whereas Unity sends it for each GUI event, including
            // at least the layout and repaint passes.
            foreach (var b in Behaviours())
            {
                GUI.enabled = true;
                GUI.changed = false;
                Send(b, "OnGUI");
            }
            GuiLines = gui;
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                batch.ForEach(DestroyNow);
            }
            keyUp = null;
            keysHeld = new KeyCode[0];
            frame++;
            now = frame / 60.0;
        }

        static List<GameObject> Roots() => active.objects.Where(g => g.transform.parent is null).ToList();

        /// <summary>
        /// Destroys every object of the active scene at once.
        /// </summary>
        static void Unload()
        {
            if (active != null) Roots().ForEach(DestroyNow);
        }

        static void BuildScene()
        {
            var name = pendingScene;
            pendingScene = null;
            Unload();
            active = new SceneData { name = name };
            building = true;
            try
            {
                scenes[name]();
            }
            finally
            {
                building = false;
            }
            downloadBytes[name] = 0;
            Roots().ForEach(Refresh);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Load(string sceneName)
        {
            LoadScene(sceneName);
            Frame();
        }

        /// <summary>
        /// Releases the key in the next frame while the held keys are down.
        /// </summary>
        public static void Release(KeyCode key, params KeyCode[] held)
        {
            pendingKeyUp = key;
            pendingKeysHeld = held;
            Frame();
        }

        /// <summary>
        /// Clicks the Nth OnGUI button with that caption (or texture name) in the next frame; false when
        /// there was none or it was disabled.
        /// </summary>
        public static bool Click(string caption, int n = 1)
        {
            (clickCaption, clickIndex, clickHit) = (caption, n, false);
            Frame();
            clickCaption = null;
            return clickHit;
        }

        /// <summary>
        /// Types the text into the OnGUI text field in the next frame.
        /// </summary>
        public static void Type(string text)
        {
            typed = text;
            Frame();
            typed = null;
        }

        internal static void Draw(string item)
        {
            if (row != null) row.Add(item);
            else gui.Add(item);
        }

        internal static void BeginRow() => row = new List<string>();

        internal static void EndRow()
        {
            if (row?.Count > 0) gui.Add(string.Join(" | ", row));
            row = null;
        }

        internal static bool Button(string caption)
        {
            Draw("[" + caption + "]" + (GUI.enabled ? "" : " (disabled)"));
            if (clickCaption == null || caption != clickCaption || --clickIndex != 0) return false;
            clickCaption = null;
            clickHit = GUI.enabled;
            if (clickHit) GUI.changed = true;
            return clickHit;
        }

        internal static string TextField(string text, int maxLength)
        {
            if (typed != null && GUI.enabled)
            {
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
                typed = null;
                GUI.changed = true;
            }
            Draw("{" + text + "}" + (GUI.enabled ? "" : " (disabled)"));
            return text;
        }

        /// <summary>
        /// Every object of the active scene, active or not.
        /// </summary>
        public static IEnumerable<GameObject> SceneObjects() => active?.objects.ToList() ?? new List<GameObject>();

        /// <summary>
        /// Unloads everything and starts again from nothing (tests).
        /// </summary>
        public static void Reset()
        {
            Unload();
            active = null;
            pendingScene = null;
            foreach (var list in new IList[] { destroyQueue, invokes, routines, tickers }) list.Clear();
            scenes.Clear();
            downloadBytes.Clear();
            resources.Clear();
            prefs.Clear();
            (now, frame, pendingKeyUp, pendingKeysHeld, typed, clickCaption, GuiLines) = (0, 0, null, null, null, null, new List<string>());
            (Screen.width, Screen.height, GL.invertCulling) = (1280, 720, false);
            PhotonNetwork.Reset();
            RCC_Customization.Reset();
        }
    }
}
