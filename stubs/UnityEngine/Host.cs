// Stand-in for the Unity player's part around the scripts: scenes built in code, the scripts' messages and
// coroutines, the frame loop, input and the log. Tests and the example drive the game through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    /// <summary>Engine components that advance once a frame, after Update and coroutines.</summary>
    internal interface IEngineTick { void EngineTick(); }
}

public static class Host
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly List<GameObject> sceneObjects = new List<GameObject>();
    static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
    static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
    static readonly HashSet<int> pendingClicks = new HashSet<int>();
    static int building, frame;
    static string pendingScene;

    internal static bool BuildingPrefab;
    internal static Scene ActiveScene;

    /// <summary>Debug lines so far: "text" for Log, "Warning: text", "Error: text", "Exception: text".</summary>
    public static readonly List<string> Logs = new List<string>();
    public static bool QuitRequested { get; internal set; }

    /// <summary>Registers how a scene is built; scene files are not used.</summary>
    public static void Scene(string name, Action build) => scenes[name] = build;

    /// <summary>
    /// Unloads the current scene and builds the named one. Objects created while it builds get their fields
    /// set first and their Awake/OnEnable only when the build returns, as when a scene file loads.
    /// </summary>
    public static void Load(string name)
    {
        if (!scenes.TryGetValue(name, out var build)) { Debug.LogError($"Scene '{name}' is not registered."); return; }
        var old = ActiveScene;
        foreach (var go in sceneObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
        if (old.name != null) SceneManager.RaiseUnloaded(old);
        ActiveScene = new Scene(name);
        building++;
        try { build(); } finally { building--; }
        if (building == 0) WakeAll();
        SceneManager.RaiseLoaded(ActiveScene);
    }

    /// <summary>An object tree kept out of the scene, for Instantiate to copy: no messages, never found.</summary>
    public static GameObject Prefab(string name, Action<GameObject> build = null)
    {
        BuildingPrefab = true;
        try { var root = new GameObject(name); build?.Invoke(root); return root; }
        finally { BuildingPrefab = false; }
    }

    /// <summary>
    /// Sets a serialized field, private ones too, as a scene file would. The path may go into list or array
    /// elements and nested fields ("drops[0].item"); missing elements are created.
    /// </summary>
    public static T Set<T>(T target, string path, object value)
    {
        object obj = target;
        var parts = path.Split('.');
        for (int i = 0; i < parts.Length; i++)
        {
            string part = parts[i];
            int index = -1, bracket = part.IndexOf('[');
            if (bracket >= 0) { index = int.Parse(part.Substring(bracket + 1, part.Length - bracket - 2)); part = part.Substring(0, bracket); }
            var field = FindField(obj.GetType(), part);
            bool last = i == parts.Length - 1;
            if (index < 0 && last) { field.SetValue(obj, Convert(value, field.FieldType)); break; }
            object current = field.GetValue(obj);
            if (index < 0) { current ??= Activator.CreateInstance(field.FieldType, true); field.SetValue(obj, current); obj = current; continue; }
            var type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
            var list = (IList)current ?? (IList)Activator.CreateInstance(field.FieldType, field.FieldType.IsArray ? new object[] { 0 } : null);
            if (list.Count <= index && list is Array array)
            {
                var grown = Array.CreateInstance(type, index + 1);
                Array.Copy(array, grown, array.Length);
                list = grown;
            }
            while (list.Count <= index) list.Add(type.IsValueType ? Activator.CreateInstance(type) : null);
            field.SetValue(obj, list);
            if (last) { list[index] = Convert(value, type); break; }
            obj = list[index] ??= Activator.CreateInstance(type, true);
        }
        return target;
    }

    static object Convert(object value, Type type) =>
        value != null && type.IsPrimitive && value.GetType() != type ? System.Convert.ChangeType(value, type) : value;

    static FieldInfo FindField(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(type.Name, name);
    }

    public static void Press(KeyCode key) => pendingKeys.Add(key);
    public static void Hold(KeyCode key, bool held)
    {
        if (held) { Input.Held.Add(key); pendingKeys.Add(key); }
        else Input.Held.Remove(key);
    }
    public static void Click(int button = 0) => pendingClicks.Add(button);

    /// <summary>Runs frames for that much real time.</summary>
    public static void Run(float seconds, float step = 1f / 60f)
    {
        int frames = Math.Max(1, (int)Math.Ceiling(seconds / step - 1e-3));
        for (int i = 0; i < frames; i++) Step(step);
    }

    /// <summary>One frame: Start, triggers, Update, coroutines, engine components, LateUpdate, then destroys and a scene load.</summary>
    public static void Step(float seconds = 1f / 60f)
    {
        frame++;
        Time.unscaledDeltaTime = seconds;
        Time.unscaledTime += seconds;
        // deltaTime is the frame length times timeScale with no upper bound; Unity clamps it to
        // Time.maximumDeltaTime.
        Time.deltaTime = seconds * Time.timeScale;
        Time.time += Time.deltaTime;
        Input.Down.Clear(); Input.Down.UnionWith(pendingKeys); pendingKeys.Clear();
        Input.MouseDown.Clear(); Input.MouseDown.UnionWith(pendingClicks); pendingClicks.Clear();

        foreach (var c in Live()) if (c is MonoBehaviour mb && mb.awoken && !mb.started && mb.isActiveAndEnabled) { mb.started = true; Message(mb, "Start"); }
        // Physics.Step is called once per frame, before Update, whatever the frame's length; Unity
        // steps physics on a fixed timestep, which can run zero or several times in one frame.
        Physics.Step();
        foreach (var c in Live()) if (c is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled) Message(mb, "Update");
        foreach (var co in coroutines.ToArray())
        {
            if (co.done || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); }
            else if (co.frame != frame) { co.frame = frame; Advance(co); }
        }
        foreach (var c in Live()) if (c is IEngineTick tick && !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) tick.EngineTick();
        foreach (var c in Live()) if (c is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled) Message(mb, "LateUpdate");

        foreach (var entry in destroyQueue.ToArray())
            if (entry.due <= Time.time) { destroyQueue.Remove(entry); if (!entry.obj.destroyed) DestroyNow(entry.obj); }
        Input.Down.Clear();
        Input.MouseDown.Clear();
        if (pendingScene != null) { var name = pendingScene; pendingScene = null; Load(name); }
    }

    /// <summary>Empties the world between tests and runs the [RuntimeInitializeOnLoadMethod] methods again.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Reset()
    {
        var caller = Assembly.GetCallingAssembly();
        foreach (var go in sceneObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
        sceneObjects.Clear(); destroyQueue.Clear(); coroutines.Clear(); scenes.Clear();
        pendingScene = null; ActiveScene = default; frame = 0; building = 0; BuildingPrefab = false;
        Time.deltaTime = Time.time = Time.unscaledTime = Time.unscaledDeltaTime = 0f; Time.timeScale = 1f;
        Input.Held.Clear(); Input.Down.Clear(); Input.MouseDown.Clear(); pendingKeys.Clear(); pendingClicks.Clear();
        Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
        Logs.Clear(); QuitRequested = false;
        PlayerPrefs.DeleteAll(); AudioListener.ResetState(); Physics.ResetState(); TMP_Settings.defaultFontAsset = null;
        UnityEngine.Random.InitState(0);
        SceneManager.ClearEvents();
        var stubs = typeof(Object).Assembly.GetName().Name;
        var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
        foreach (var reference in caller.GetReferencedAssemblies()) assemblies.Add(Assembly.Load(reference));
        foreach (var asm in assemblies.Distinct())
        {
            if (asm.IsDynamic || !asm.GetReferencedAssemblies().Any(r => r.Name == stubs)) continue;
            foreach (var type in asm.GetTypes())
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
        }
    }

    internal static void Write(string level, object message)
    {
        string line = level == "Log" ? $"{message}" : $"{level}: {message}";
        Logs.Add(line);
        Console.WriteLine(line);
    }

    internal static void RequestScene(string name) => pendingScene = name;

    internal static void Register(GameObject go) { if (!go.isPrefab) sceneObjects.Add(go); }

    internal static Component Attach(GameObject go, Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = go;
        c.order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
        go.components.Add(c);
        return c;
    }

    /// <summary>
    /// Scripts with equal DefaultExecutionOrder run in instance-ID order, so the order is the same
    /// on every run; Unity leaves the order among them unspecified.
    /// </summary>
    static IEnumerable<Component> Live() =>
        sceneObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).ToArray()
            .OrderBy(c => c.order).ThenBy(c => c.GetInstanceID());

    internal static IEnumerable<T> Find<T>(bool includeInactive)
    {
        foreach (var go in sceneObjects.ToArray())
            if (!go.destroyed && (includeInactive || go.activeInHierarchy))
                foreach (var c in go.components.ToArray()) if (c is T t && !c.destroyed) yield return t;
    }

    /// <summary>Brings one component's messages in line with its object's state: Awake, OnEnable, OnDisable.</summary>
    internal static void Refresh(Component c)
    {
        if (c.destroyed) return;
        if (!c.gameObject.activeInHierarchy)
        {
            if (c.enableCalled) { c.enableCalled = false; Message(c, "OnDisable"); }
            StopAll(c);
            return;
        }
        if (building > 0) return;
        if (!c.awoken) { c.awoken = true; Message(c, "Awake"); }
        bool enabled = !(c is Behaviour b) || b.enabled;
        if (c.destroyed || !c.gameObject.activeInHierarchy) return;
        if (enabled && !c.enableCalled) { c.enableCalled = true; Message(c, "OnEnable"); }
        else if (!enabled && c.enableCalled) { c.enableCalled = false; Message(c, "OnDisable"); }
    }

    internal static void RefreshTree(Transform root)
    {
        foreach (var c in Tree(root).SelectMany(go => go.components).ToArray()) Refresh(c);
    }

    static IEnumerable<GameObject> Tree(Transform root) =>
        new[] { root.gameObject }.Concat(root.children.ToArray().SelectMany(Tree));

    static void WakeAll()
    {
        foreach (var c in sceneObjects.ToArray().SelectMany(go => go.components).OrderBy(c => c.order).ThenBy(c => c.GetInstanceID()).ToArray())
            Refresh(c);
    }

    /// <summary>Calls a script's message method (any visibility); an exception is logged, as the engine does.</summary>
    internal static void Message(Object target, string message, object arg = null)
    {
        var type = target.GetType();
        if (!methods.TryGetValue((type, message), out var method))
        {
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(Members | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
            methods[(type, message)] = method;
        }
        if (method == null) return;
        try { method.Invoke(target, method.GetParameters().Length == 1 ? new[] { arg } : null); }
        catch (TargetInvocationException e) { Write("Exception", e.InnerException); }
    }

    /// <summary>Sends a message with one argument to every script on the object (trigger messages).</summary>
    internal static void Send(GameObject go, string message, object arg)
    {
        foreach (var c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) Message(c, message, arg);
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        var co = new Coroutine { owner = owner, frame = frame };
        co.stack.Push(routine);
        coroutines.Add(co);
        Advance(co);
        return co;
    }

    /// <summary>Runs to the next yield: null waits a frame, an IEnumerator runs nested to its end.</summary>
    static void Advance(Coroutine co)
    {
        while (!co.done && co.stack.Count > 0)
        {
            var top = co.stack.Peek();
            bool moved;
            try { moved = top.MoveNext(); }
            catch (Exception e) { Write("Exception", e); co.done = true; return; }
            if (!moved) { co.stack.Pop(); continue; }
            // Only a nested IEnumerator is run in place. Any other yielded value just waits one
            // frame here, whatever it is; in Unity a YieldInstruction such as WaitForEndOfFrame or
            // WaitForFixedUpdate sets its own wait.
            if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
            return;
        }
        co.done = true;
    }

    static void StopAll(Component c)
    {
        foreach (var co in coroutines) if (co.owner == (object)c) co.done = true;
    }

    internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

    internal static void DestroyNow(Object obj)
    {
        if (obj.destroyed) return;
        switch (obj)
        {
            case Transform _:
                Debug.LogError("Destroying a Transform is not permitted.");
                return;
            case GameObject go:
                var objects = Tree(go.transform).ToArray();
                var parts = objects.SelectMany(o => o.components).ToArray();
                foreach (var c in parts) { if (c.enableCalled) { c.enableCalled = false; Message(c, "OnDisable"); } StopAll(c); }
                foreach (var c in parts) if (c.awoken) Message(c, "OnDestroy");
                foreach (var c in parts) c.destroyed = true;
                foreach (var o in objects) { o.destroyed = true; sceneObjects.Remove(o); }
                go.transform.parent?.children.Remove(go.transform);
                return;
            case Component c:
                if (c.enableCalled) { c.enableCalled = false; Message(c, "OnDisable"); }
                StopAll(c);
                if (c.awoken) Message(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            case ScriptableObject so:
                Message(so, "OnDisable");
                Message(so, "OnDestroy");
                break;
        }
        obj.destroyed = true;
    }

    /// <summary>
    /// Copies a GameObject tree (or a component's object): a fresh instance of each component with its
    /// serialized fields copied and references into the tree pointed at the copies, then Awake/OnEnable.
    /// </summary>
    internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
    {
        // Only GameObjects and components can be copied here; Unity's Instantiate also copies
        // other objects, such as ScriptableObjects.
        var source = original as GameObject ?? (original as Component)?.gameObject ?? throw new NotSupportedException("Instantiate takes a GameObject or a Component.");
        var map = new Dictionary<Object, Object>();
        var pairs = new List<(Component from, Component to)>();
        bool prefabMode = BuildingPrefab;
        BuildingPrefab = false;
        building++;
        GameObject root;
        try
        {
            root = CloneTree(source.transform, null, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
        }
        finally { building--; BuildingPrefab = prefabMode; }
        root.name = source.name + "(Clone)";
        if (parent != null) root.transform.SetParent(parent, false);
        if (position.HasValue) root.transform.SetPositionAndRotation(position.Value, rotation.Value);
        if (building == 0) RefreshTree(root.transform);
        return (T)map[original];
    }

    static GameObject CloneTree(Transform from, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
    {
        var go = new GameObject(from.gameObject.name, from is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
        go.activeRaw = from.gameObject.activeSelf;
        go.layer = from.gameObject.layer;
        map[from.gameObject] = go;
        map[from] = go.transform;
        pairs.Add((from, go.transform));
        foreach (var c in from.gameObject.components)
            if (!(c is Transform)) { var copy = Attach(go, c.GetType()); map[c] = copy; pairs.Add((c, copy)); }
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = from.localPosition;
        go.transform.localRotation = from.localRotation;
        go.transform.localScale = from.localScale;
        foreach (var child in from.children) CloneTree(child, go.transform, map, pairs);
        return go;
    }

    static void CopyFields(object from, object to, Dictionary<Object, Object> map)
    {
        for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(Transform); t = t.BaseType)
        {
            bool stub = t.Assembly == typeof(Object).Assembly;
            foreach (var f in t.GetFields(Members | BindingFlags.DeclaredOnly))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute)) || (!stub && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))))) continue;
                f.SetValue(to, CloneValue(f.GetValue(from), map));
            }
        }
    }

    static object CloneValue(object value, Dictionary<Object, Object> map)
    {
        switch (value)
        {
            case null: return null;
            case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
            case string _: return value;
            case Array array:
                var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) newArray.SetValue(CloneValue(array.GetValue(i), map), i);
                return newArray;
            case IList list when value.GetType().IsGenericType:
                var newList = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) newList.Add(CloneValue(item, map));
                return newList;
        }
        var type = value.GetType();
        if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute)) || value is Delegate) return value;
        var clone = Activator.CreateInstance(type, true);
        CopyFields(value, clone, map);
        return clone;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// Holds only a name; Unity's Scene also carries a build index, a path, a loaded state and its
    /// root objects.
    /// </summary>
    public struct Scene
    {
        public string name { get; }
        internal Scene(string name) { this.name = name; }
    }

    /// <summary>Scenes are the host's, registered with Host.Scene; a load happens at the end of the frame.</summary>
    public static class SceneManager
    {
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;

        /// <summary>
        /// Takes only a name and always replaces the whole scene; Unity can also load by build
        /// index and add a scene with LoadSceneMode.Additive.
        /// </summary>
        public static void LoadScene(string sceneName) => Host.RequestScene(sceneName);
        public static Scene GetActiveScene() => Host.ActiveScene;

        /// <summary>
        /// Always reports LoadSceneMode.Single, since the host only ever replaces the whole scene.
        /// </summary>
        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void RaiseUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);
        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; }
    }
}
