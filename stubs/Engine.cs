// Stand-in for the Unity engine's player loop: what the host (a test or the example) calls to build
// scenes, register prefabs, set input and run frames. It sends the MonoBehaviour messages the way
// the engine does and runs coroutines; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        static List<GameObject> objects = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Object> pendingDestroy = new List<Object>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int suspend;
        static string pendingScene;
        static float fixedTime;
        static int frame;
        internal static string activeScene = "";
        /// <summary>
        /// Every run, and every Reset, seeds the generator with 1, so Random returns the same
        /// sequence each time; Unity seeds its generator from an arbitrary value at startup.
        /// </summary>
        internal static System.Random random = new System.Random(1);

        /// <summary>Set when a script called Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Clears the scene, the prefabs, the scene builders and every static engine value.</summary>
        public static void Reset()
        {
            objects.Clear(); coroutines.Clear(); pendingDestroy.Clear(); scenes.Clear(); prefabs.Clear();
            suspend = 0; pendingScene = null; fixedTime = 0; frame = 0; activeScene = "";
            random = new System.Random(1);
            QuitRequested = false;
            Time.Reset(); Input.Reset(); Screen.Reset(); Cursor.visible = true;
            FMODUnity.RuntimeManager.Reset();
            XInputDotNetPure.GamePad.Reset();
        }

        /// <summary>Registers the builder that SceneManager.LoadScene(name) runs.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>
        /// Takes the object and its children out of the scene; Resources.Load(path) returns it. Build
        /// prefabs inside a scene builder, so that none of their messages run.
        /// </summary>
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            foreach (var t in AllTransforms(prefab.transform))
            {
                objects.Remove(t.gameObject);
                t.gameObject.inScene = false;
            }
            prefabs[path] = prefab;
        }

        internal static GameObject Prefab(string path)
        {
            // A path with no registered prefab yields a new empty object outside the scene here,
            // whereas Unity's Resources.Load returns null for a path it cannot find.
            if (prefabs.TryGetValue(path, out var prefab)) return prefab;
            suspend++;
            var blank = new GameObject(path);
            suspend--;
            objects.Remove(blank);
            blank.inScene = false;
            return blank;
        }

        /// <summary>Ends the current scene now and builds the named one; Awake and OnEnable run once all of it exists.</summary>
        public static void LoadScene(string name)
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) Destroy(go);
            DestroyPending();
            objects.Clear();
            coroutines.Clear();
            activeScene = name;
            suspend++;
            try
            {
                // An unregistered name still ends the current scene and leaves an empty one here;
                // Unity reports a scene it cannot load and keeps the current scene.
                if (scenes.TryGetValue(name, out var build)) build();
            }
            finally { suspend--; }
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList())
                if (go.activeInHierarchy) ActivateTree(go);
        }

        public static void SetAxis(string name, float value) { Input.axes[name] = value; }
        public static void SetButton(string name, bool held) { Input.held[name] = held; }

        /// <summary>Runs one frame of dt unscaled seconds.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            frame++;
            float scaled = dt * Time.timeScale;
            Time.time += scaled;
            Time.deltaTime = scaled;

            foreach (var mb in Behaviours())
                if (!mb.started && mb.enabled && Live(mb)) { mb.started = true; Call(mb, "Start"); }

            fixedTime += scaled;
            // Nothing here caps how many fixed steps a long frame runs, while Unity stops catching
            // up once Time.maximumDeltaTime is reached.
            while (fixedTime >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var mb in Behaviours()) if (mb.started && mb.enabled && Live(mb)) Call(mb, "FixedUpdate");
            }
            Time.deltaTime = scaled;

            var updating = Behaviours().Where(mb => mb.started).ToList();
            foreach (var mb in updating) if (mb.enabled && Live(mb)) Call(mb, "Update");
            RunCoroutines(false);
            foreach (var mb in updating) if (mb.enabled && Live(mb)) Call(mb, "LateUpdate");
            RunCoroutines(true);
            DestroyPending();

            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
            Input.EndFrame();
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed).ToList(); }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
        }

        static bool Live(Component c) { return !c.destroyed && c.gameObject.inScene && c.gameObject.activeInHierarchy; }

        static IEnumerable<Transform> AllTransforms(Transform t)
        {
            yield return t;
            foreach (var c in t.children.ToList())
                foreach (var d in AllTransforms(c)) yield return d;
        }

        internal static void Register(GameObject go)
        {
            go.inScene = true;
            objects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (suspend == 0 && c is MonoBehaviour mb && c.gameObject.inScene && c.gameObject.activeInHierarchy)
                Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && Live(mb)) Call(mb, "OnEnable");
        }

        static void ActivateTree(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                if (go.activeInHierarchy && !mb.destroyed) Activate(mb);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) ActivateTree(child.gameObject);
        }

        static void DeactivateTree(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                StopCoroutines(mb);
                if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) DeactivateTree(child.gameObject);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (suspend > 0 || !go.inScene) return;
            if (active) ActivateTree(go);
            else DeactivateTree(go);
        }

        /// <summary>Calls a message by name, whatever its access, as the engine does.</summary>
        internal static void Call(MonoBehaviour mb, string message)
        {
            var type = mb.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            // An exception thrown by a message goes back to the host with its own stack trace and
            // ends the frame there; Unity logs it and goes on calling the other scripts.
            try { method.Invoke(mb, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static void SendMessage(GameObject go, string message)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) Call(mb, message);
        }

        internal static void Destroy(Object obj)
        {
            // A ScriptableObject is marked destroyed at once and gets no OnDestroy, whereas Unity
            // defers every Destroy to the end of the frame and then sends OnDestroy.
            if (obj is ScriptableObject) obj.destroyed = true;
            else if (!ReferenceEquals(obj, null) && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                var obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (obj.destroyed) continue;
                if (obj is GameObject go) DestroyObject(go);
                else if (obj is Component c) DestroyComponent(c, true);
            }
        }

        static void DestroyObject(GameObject go)
        {
            foreach (var child in go.transform.children.ToList()) DestroyObject(child.gameObject);
            foreach (var c in go.components.ToList()) DestroyComponent(c, false);
            go.destroyed = true;
            if (go.transform.m_Parent != null) go.transform.m_Parent.children.Remove(go.transform);
            objects.Remove(go);
        }

        static void DestroyComponent(Component c, bool remove)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (mb.awoken && mb.enabled && Live(mb)) Call(mb, "OnDisable");
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
            if (remove) c.gameObject.components.Remove(c);
        }

        /// <summary>
        /// Clones an object as Instantiate does: public and [SerializeField] fields are carried over,
        /// lists and arrays copied, everything else fresh; a game object brings its children, and a
        /// field that refers to a part of the original refers to that part of the clone.
        /// </summary>
        internal static Object Clone(Object original, Action<GameObject> place)
        {
            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.CreateInstance(so.GetType());
                CopyFields(so, copy);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            GameObject clone;
            var copies = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            suspend++;
            try
            {
                clone = CloneObject(source, null, copies);
                foreach (var copy in copies.Values.OfType<Component>())
                    foreach (var f in SerializedFields(copy.GetType()))
                        if (f.GetValue(copy) is Object o && copies.TryGetValue(o, out var mapped)) f.SetValue(copy, mapped);
                clone.name = source.name + "(Clone)";
                place?.Invoke(clone);
            }
            finally { suspend--; }
            if (clone.activeInHierarchy) ActivateTree(clone);
            return original is Component comp ? clone.GetComponent(comp.GetType()) : clone;
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> copies)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            if (source.transform is RectTransform rect)
                go.AddComponent<RectTransform>().sizeDelta = rect.sizeDelta;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                CopyFields(c, copy);
                go.components.Add(copy);
                copies[c] = copy;
            }
            copies[source] = go;
            copies[source.transform] = go.transform;
            if (!source.activeSelf) go.SetActive(false);
            foreach (var child in source.transform.children) CloneObject(child.gameObject, go.transform, copies);
            return go;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
        }

        static void CopyFields(object from, object to)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                var value = f.GetValue(from);
                // Arrays and lists are copied shallowly, and any other reference, such as an
                // instance of a serializable class, is shared with the original; Unity gives the
                // clone its own deep copy of serialized data.
                if (value is Array array) value = array.Clone();
                else if (value is IList list && value.GetType().IsGenericType)
                    value = Activator.CreateInstance(value.GetType(), list);
                f.SetValue(to, value);
            }
        }

        /// <summary>A new script or asset: its serialized strings that nothing set are empty, not null.</summary>
        internal static T Serialized<T>(T created)
        {
            foreach (var f in SerializedFields(created.GetType()))
                if (f.FieldType == typeof(string) && f.GetValue(created) == null) f.SetValue(created, "");
            return created;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            if (routine == null || !Live(owner)) { co.done = true; return co; }
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner)) co.done = true;
            coroutines.RemoveAll(c => c.done);
        }

        static void Resume(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is Coroutine other && other.done) continue;
                co.waitingFor = y;
                co.frame = frame;
                if (y is WaitForSeconds w) co.wakeTime = Time.time + w.seconds;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || !Live(co.owner)) continue;
                var y = co.waitingFor;
                bool ready;
                if (endOfFrame) ready = y is WaitForEndOfFrame || (y is Coroutine c && c.done);
                else if (y is WaitForEndOfFrame) ready = false;
                else if (y is WaitForSeconds) ready = co.frame < frame && Time.time >= co.wakeTime;
                else if (y is Coroutine c2) ready = c2.done;
                else ready = co.frame < frame;
                if (ready) Resume(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
