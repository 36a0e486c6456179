// Stand-in for the Unity engine's player loop: the loaded scenes, Awake/OnEnable/Start/updates,
// coroutines, invokes, end-of-frame destroys and the copy of an object tree for Instantiate.
// Not engine API: internal plumbing, driven from StandIn.Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal class SceneData
        {
            internal string name;
            internal int buildIndex;
            internal bool loaded = true;
            internal readonly List<GameObject> roots = new List<GameObject>();
        }

        internal class Invocation
        {
            internal string method;
            internal float next;
            internal float rate;
        }

        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData active;
        internal static SceneData loading;
        internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static readonly List<AsyncOperation> pendingLoads = new List<AsyncOperation>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        /// <summary>
        /// Build indexes come from this fixed list rather than from a project's build settings, so
        /// index 0 is MainMenu.
        /// </summary>
        internal static readonly string[] gameScenes = { "MainMenu", "Options", "LoadSave", "CharacterCreation", "CutScene", "MainGame", "Dialogue", "Inventory", "Fights", "MessageBox", "HuntingScavenging", "SettlementsPanels", "Diary", "GameOver" };
        internal static readonly List<string> buildScenes = new List<string>(gameScenes);
        internal static int frameCount;
        private static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();

        internal static SceneData SceneForNewObject() { return loading ?? active; }

        internal static bool Deferring(GameObject go) { return loading != null && go.scene == loading; }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (SceneData s in scenes.ToList())
                foreach (GameObject root in s.roots.ToList()) AddTree(root, all);
            return all;
        }

        internal static void AddTree(GameObject go, List<GameObject> all)
        {
            if (go.destroyed) return;
            all.Add(go);
            foreach (Transform child in go.transform.children.ToList()) AddTree(child.gameObject, all);
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            List<GameObject> tree = new List<GameObject>();
            AddTree(go, tree);
            foreach (GameObject g in tree) g.scene = scene;
        }

        // Messages ----------------------------------------------------------------------------

        internal static void Send(Component target, string message)
        {
            Type type = target.GetType();
            string key = type.FullName + "." + message;
            MethodInfo method;
            if (!messageCache.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messageCache[key] = method;
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Wake(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (Deferring(go)) return;
            List<GameObject> tree = new List<GameObject>();
            AddTree(go, tree);
            foreach (GameObject g in tree)
            {
                if (nowActive && !g.activeInHierarchy) continue;
                if (!nowActive && !g.activeSelf && g != go) continue;
                foreach (Component c in g.components.ToList())
                {
                    Behaviour b = c as Behaviour;
                    if (b == null) continue;
                    if (nowActive) Wake(b);
                    else if (b.awoken && b.enabled) Send(b, "OnDisable");
                    if (!nowActive && b is MonoBehaviour) ((MonoBehaviour)b).coroutines.Clear();
                }
            }
        }

        // Scenes ------------------------------------------------------------------------------

        internal static SceneData Find(string name) { return scenes.FirstOrDefault(s => s.name == name); }

        internal static SceneData Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in scenes.ToList()) Unload(old);
            SceneData scene = new SceneData { name = name, buildIndex = buildScenes.IndexOf(name) };
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single || active == null) active = scene;
            SceneData previous = loading;
            loading = scene;
            // Unity raises sceneLoaded after the scene's objects have had Awake and OnEnable, but
            // here the handlers run first, and the objects they add are woken afterwards.
            try { SceneManager.RaiseSceneLoaded(new Scene(scene), mode); }
            finally { loading = previous; }
            List<GameObject> tree = new List<GameObject>();
            foreach (GameObject root in scene.roots.ToList()) AddTree(root, tree);
            foreach (GameObject go in tree)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToList()) Wake(c);
            return scene;
        }

        internal static void Unload(SceneData scene)
        {
            scenes.Remove(scene);
            scene.loaded = false;
            foreach (GameObject root in scene.roots.ToList()) DestroyNow(root);
            if (active == scene) active = scenes.FirstOrDefault();
        }

        // Destroy -----------------------------------------------------------------------------

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> tree = new List<GameObject>();
                AddTree(go, tree);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToList()) DestroyComponent(c);
                foreach (GameObject g in tree) g.destroyed = true;
                Transform parent = go.transform.parentTransform;
                if (parent != null) parent.children.Remove(go.transform);
                else if (go.scene != null) go.scene.roots.Remove(go);
                return;
            }
            Component component = obj as Component;
            if (component is Transform) { DestroyNow(component.gameObject); return; }
            if (component != null)
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
                return;
            }
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Behaviour b = c as Behaviour;
            if (b != null && b.awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        // Frames ------------------------------------------------------------------------------

        internal static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (AsyncOperation op in pendingLoads.ToList())
                if (op.allowSceneActivation) op.Activate();

            List<MonoBehaviour> live = Live();
            foreach (MonoBehaviour b in live)
                if (!b.started && Runs(b)) { b.started = true; Send(b, "Start"); }
            // FixedUpdate is sent once each frame here, whereas Unity runs it on a fixed timestep,
            // zero or several times in a frame.
            foreach (MonoBehaviour b in live) if (b.started && Runs(b)) Send(b, "FixedUpdate");
            foreach (MonoBehaviour b in live) if (b.started && Runs(b)) Send(b, "Update");
            foreach (MonoBehaviour b in Live())
            {
                foreach (Coroutine c in b.coroutines.ToList())
                    if (Runs(b) && c.lastFrame != frameCount) Step(c);
                foreach (Invocation inv in b.invocations.ToList())
                {
                    if (!Runs(b) || Time.time < inv.next) continue;
                    inv.next += inv.rate;
                    Send(b, inv.method);
                }
            }
            foreach (Tweening tween in tweens.ToList())
            {
                float t = tween.duration <= 0f ? 1f : Mathf.Min((Time.time - tween.start) / tween.duration, 1f);
                tween.apply(t);
                if (t >= 1f) tweens.Remove(tween);
            }
            foreach (MonoBehaviour b in live) if (b.started && Runs(b)) Send(b, "LateUpdate");

            foreach (KeyValuePair<Object, float> entry in destroyQueue.ToList())
                if (entry.Value <= Time.time)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }
            Input.EndFrame();
        }

        private static List<MonoBehaviour> Live()
        {
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects())
                foreach (Component c in go.components)
                    if (c is MonoBehaviour) live.Add((MonoBehaviour)c);
            return live;
        }

        private static bool Runs(Behaviour b)
        {
            return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        internal static void Step(Coroutine c)
        {
            if (c.waitingFor != null && !c.waitingFor.done) return;
            c.lastFrame = frameCount;
            c.waitingFor = null;
            if (!c.routine.MoveNext())
            {
                c.done = true;
                c.owner.coroutines.Remove(c);
                return;
            }
            object yielded = c.routine.Current;
            // A yielded value that is neither a Coroutine nor an IEnumerator, null included,
            // resumes the routine on the next frame, whereas Unity gives objects such as
            // WaitForEndOfFrame their own timing.
            if (yielded is Coroutine) c.waitingFor = (Coroutine)yielded;
            else if (yielded is IEnumerator) c.waitingFor = c.owner.StartCoroutine((IEnumerator)yielded);
        }

        // Tweens: each sets its value for the progress 0..1 once a frame until done.
        private class Tweening
        {
            internal float start;
            internal float duration;
            internal Action<float> apply;
        }

        private static readonly List<Tweening> tweens = new List<Tweening>();

        internal static void Tween(float duration, Action<float> apply)
        {
            tweens.Add(new Tweening { start = Time.time, duration = duration, apply = apply });
        }

        // Instantiate -------------------------------------------------------------------------

        internal static T Clone<T>(T original, GameObject root, Vector3 position, Quaternion rotation, Transform parent, bool worldSpace) where T : Object
        {
            List<GameObject> sources = new List<GameObject>();
            AddTree(root, sources);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            SceneData previousLoading = loading;
            loading = null;
            SceneData previousActive = active;
            active = null;
            try
            {
                foreach (GameObject source in sources)
                {
                    GameObject copy = new GameObject(source == root ? source.name + "(Clone)" : source.name);
                    copy.tag = source.tag;
                    if (!source.activeSelf) copy.SetActive(false);
                    map[source] = copy;
                    map[source.transform] = copy.transform;
                    CopyTransform(source.transform, copy.transform);
                    foreach (Component c in source.components)
                    {
                        if (c is Transform || c.destroyed) continue;
                        Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                        cc.owner = copy;
                        copy.components.Add(cc);
                        map[c] = cc;
                        pairs.Add(new KeyValuePair<Component, Component>(c, cc));
                    }
                }
                foreach (GameObject source in sources)
                    if (source != root)
                        ((GameObject)map[source]).transform.SetParent((Transform)map[source.transform.parentTransform], false);
            }
            finally
            {
                loading = previousLoading;
                active = previousActive;
            }
            foreach (KeyValuePair<Component, Component> pair in pairs) CopyFields(pair.Key, pair.Value, map);

            GameObject clone = (GameObject)map[root];
            SceneData scene = parent != null ? parent.gameObject.scene : SceneForNewObject();
            SetScene(clone, scene);
            if (parent != null)
            {
                parent.children.Add(clone.transform);
                clone.transform.parentTransform = parent;
            }
            else if (scene != null) scene.roots.Add(clone);
            if (worldSpace)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            if (clone.activeInHierarchy && !Deferring(clone))
            {
                List<GameObject> tree = new List<GameObject>();
                AddTree(clone, tree);
                foreach (GameObject go in tree)
                    if (go.activeInHierarchy)
                        foreach (Component c in go.components.ToList()) Wake(c);
            }
            return (T)map[original];
        }

        private static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.rotation = from.rotation;
            ((RectTransform)to).sizeDelta = ((RectTransform)from).sizeDelta;
        }

        /// <summary>
        /// As the engine's serializer does for a new component: its inspector fields (the public
        /// ones) of list, array and string types are never null.
        /// </summary>
        internal static void SerializedDefaults(Component c)
        {
            if (c.GetType().Assembly == typeof(Object).Assembly) return;
            // Only public fields are filled here, whereas Unity's serializer also fills private
            // fields marked SerializeField, and those stay null in this stub.
            for (Type t = c.GetType(); t != null && !plumbing.Contains(t) && t != typeof(Behaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.GetValue(c) != null) continue;
                    if (f.FieldType == typeof(string)) f.SetValue(c, string.Empty);
                    else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
        }

        private static readonly Type[] plumbing = { typeof(Object), typeof(Component), typeof(MonoBehaviour) };

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && !plumbing.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(Behaviour) && f.Name != "isEnabled") continue;
                    bool engineField = t.Assembly == typeof(Object).Assembly;
                    // For the game's own types, only public fields are copied. This means private
                    // SerializeField fields keep their constructor values in the clone, unlike in
                    // Unity's Instantiate. Public fields of types Unity does not serialize, such
                    // as dictionaries, are copied here as well.
                    if (!engineField && !f.IsPublic) continue;
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is UnityEventBase) return ((UnityEventBase)value).Copy();
            if (value is IList && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value) copy.Add(Remap(item, map));
                return copy;
            }
            // Any other reference, such as an instance of a Serializable class, is shared by the
            // original and the clone here, whereas Unity's Instantiate gives the clone its own
            // copy.
            return value;
        }
    }
}
