// Stand-in for the Unity engine: the base Object (identity, "destroyed equals null", Destroy, Instantiate, Find*) and ScriptableObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId;
        internal int m_id;
        internal bool m_dead, m_destroying;
        internal string m_name = "";
        public HideFlags hideFlags { get; set; }

        public Object() { m_id = ++s_nextId; Engine.All.Add(this); }

        internal void ResetIdentity() { m_id = ++s_nextId; m_dead = false; m_destroying = false; Engine.All.Add(this); }
        internal Object CloneRaw() => (Object)MemberwiseClone();

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name;
        internal virtual void SetName(string value) => m_name = value ?? "";
        internal virtual bool Alive => !m_dead;

        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null, bn = (object)b == null;
            if (an && bn) return true;
            if (bn) return !a.Alive;
            if (an) return !b.Alive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => (object)o != null && o.Alive;

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.QueueDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the hierarchy is marked persistent even when target is a child; Unity
            // applies DontDestroyOnLoad only to root GameObjects and logs a warning otherwise.
            if (go != null) go.transform.root.gameObject.m_persistent = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, position, rotation);

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Engine.FindInScene(type, includeInactive).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.FindInScene(typeof(T), includeInactive).ConvertAll(o => (T)o).ToArray();
        public static Object FindObjectOfType(Type type, bool includeInactive) { var l = Engine.FindInScene(type, includeInactive); return l.Count > 0 ? l[0] : null; }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
    }

    public class ScriptableObject : Object
    {
        internal bool m_enabledCalled;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + type + " couldn't be created: not a concrete ScriptableObject type.");
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.StartScriptable(so);
            return so;
        }
    }

    // Stand-in for Unity's object registry and life cycle: every live Object, the scene, pending destruction,
    // message calls by reflection (Awake, OnEnable, Start, Update, ...), activation and cloning.
    internal static class Engine
    {
        internal static readonly List<Object> All = new List<Object>();
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        static readonly List<KeyValuePair<Object, double>> s_pending = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string), System.Reflection.MethodInfo> s_methods = new Dictionary<(Type, string), System.Reflection.MethodInfo>();

        internal static System.Reflection.MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out var m)) return m;
            const System.Reflection.BindingFlags f = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject)
                 && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                m = t.GetMethod(name, f, null, Type.EmptyTypes, null);
            return s_methods[(type, name)] = m;
        }

        // Calls a message method (any visibility, no parameters) and logs what it throws, as Unity does.
        internal static void Call(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return; }
            catch (Exception e) { Debug.LogException(e); return; }
        }

        internal static void StartScriptable(ScriptableObject so)
        {
            Call(so, "Awake");
            so.m_enabledCalled = true;
            Call(so, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (go.m_isAsset || !go.Alive) return;
            foreach (var c in go.m_comps.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.Alive || mb.m_go != go) continue;
                if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
                if (mb.m_enabled && !mb.m_running && mb.Alive && go.activeInHierarchy) { mb.m_running = true; Call(mb, "OnEnable"); }
            }
            foreach (var child in go.transform.m_children.ToArray())
                if (child.m_go.m_activeSelf && go.activeInHierarchy) Activate(child.m_go);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_comps.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (mb.m_running) { mb.m_running = false; Call(mb, "OnDisable"); }
            }
            foreach (var child in go.transform.m_children.ToArray())
                if (child.m_go.m_activeSelf) Deactivate(child.m_go);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.m_isAsset || !go.Alive) return;
            bool now = go.activeInHierarchy;
            if (now && !wasActive) Activate(go);
            else if (!now && wasActive) Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_go == null || mb.m_go.m_isAsset || !mb.m_awoken || !mb.m_go.activeInHierarchy) return;
            if (mb.m_enabled && !mb.m_running) { mb.m_running = true; Call(mb, "OnEnable"); }
            else if (!mb.m_enabled && mb.m_running) { mb.m_running = false; Call(mb, "OnDisable"); }
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && !c.m_go.m_isAsset && c.m_go.activeInHierarchy)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
                if (mb.m_enabled && mb.Alive && mb.m_go.activeInHierarchy && !mb.m_running) { mb.m_running = true; Call(mb, "OnEnable"); }
            }
        }

        internal static List<Object> FindInScene(Type type, bool includeInactive)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            var result = new List<Object>();
            foreach (var go in Scene.ToArray())
            {
                if (!go.Alive || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_comps) if (type.IsInstanceOfType(c) && c.Alive) result.Add(c);
            }
            return result;
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if ((object)obj == null || !obj.Alive) return;
            double due = Time.s_time + Math.Max(0f, delay);
            foreach (var p in s_pending) if (ReferenceEquals(p.Key, obj)) return;
            s_pending.Add(new KeyValuePair<Object, double>(obj, due));
        }

        internal static void ProcessDestroys()
        {
            for (int pass = 0; pass < 16 && s_pending.Count > 0; pass++)
            {
                var due = s_pending.FindAll(p => p.Value <= Time.s_time + 1e-9);
                if (due.Count == 0) break;
                s_pending.RemoveAll(p => p.Value <= Time.s_time + 1e-9);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || !obj.Alive || obj.m_destroying) return;
            obj.m_destroying = true;
            if (obj is GameObject go) { DestroyGameObject(go); return; }
            if (obj is Transform) { obj.m_destroying = false; Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_running) { mb.m_running = false; Call(mb, "OnDisable"); }
                    if (mb.m_awoken) Call(mb, "OnDestroy");
                }
                c.m_go?.m_comps.Remove(c);
            }
            else if (obj is ScriptableObject so && so.m_enabledCalled)
            {
                so.m_enabledCalled = false;
                Call(so, "OnDisable");
                Call(so, "OnDestroy");
            }
            obj.m_dead = true;
            All.Remove(obj);
        }

        static void DestroyGameObject(GameObject root)
        {
            var list = new List<GameObject>();
            Collect(root, list);
            foreach (var g in list) g.m_destroying = true;
            if (!root.m_isAsset)
            {
                foreach (var g in list)
                    foreach (var c in g.m_comps.ToArray())
                        if (c is MonoBehaviour mb)
                        {
                            if (mb.m_running) { mb.m_running = false; Call(mb, "OnDisable"); }
                        }
                foreach (var g in list)
                    foreach (var c in g.m_comps.ToArray())
                        if (c is MonoBehaviour mb && mb.m_awoken) Call(mb, "OnDestroy");
            }
            var t = root.transform;
            t.m_parent?.m_children.Remove(t);
            t.m_parent = null;
            foreach (var g in list)
            {
                foreach (var c in g.m_comps) { c.m_dead = true; All.Remove(c); }
                g.m_dead = true;
                All.Remove(g);
                Scene.Remove(g);
            }
        }

        internal static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.m_children) Collect(child.m_go, into);
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if ((object)original == null || !original.Alive) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneTree(go, parent, worldStays, pos, rot, out _);
            if (original is Component c)
            {
                CloneTree(c.m_go, parent, worldStays, pos, rot, out var map);
                return map[c];
            }
            // A member-wise copy shares every reference field, arrays and lists included, with the
            // original, whereas Unity's Instantiate gives a ScriptableObject its own copies of its
            // serialized fields.
            var copy = original.CloneRaw();
            copy.ResetIdentity();
            copy.m_name = original.name + "(Clone)";
            if (copy is ScriptableObject so) StartScriptable(so);
            return copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot, out Dictionary<Object, Object> map)
        {
            var m = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            GameObject Build(GameObject s)
            {
                var d = new GameObject(true) { m_name = s.m_name, m_tag = s.m_tag, layer = s.layer, m_activeSelf = s.m_activeSelf, isStatic = s.isStatic };
                d.hideFlags = s.hideFlags;
                m[s] = d;
                made.Add(d);
                foreach (var c in s.m_comps)
                {
                    // Every field, serialized or not, is copied member-wise here, and Remap later
                    // touches only Object references, arrays and lists; Unity's clone carries over
                    // only serialized data and deep-copies serializable classes.
                    var k = (Component)c.CloneRaw();
                    k.ResetIdentity();
                    k.m_go = d;
                    if (k is MonoBehaviour mb) { mb.m_awoken = mb.m_started = mb.m_running = false; }
                    if (k is Transform kt) { kt.m_parent = null; kt.m_children = new List<Transform>(); }
                    d.m_comps.Add(k);
                    m[c] = k;
                }
                foreach (var child in s.transform.m_children.ToArray())
                {
                    var dc = Build(child.m_go).transform;
                    dc.m_parent = d.transform;
                    d.transform.m_children.Add(dc);
                }
                return d;
            }
            var root = Build(src);
            root.m_name = src.name + "(Clone)";
            foreach (var o in m.Values) if (o is Component comp && !(comp is Transform)) Remap(comp, m);
            var rt = root.transform;
            if (parent != null)
            {
                if (worldStays && !pos.HasValue)
                {
                    Vector3 wp = src.transform.position; Quaternion wr = src.transform.rotation;
                    rt.SetParentRaw(parent); rt.position = wp; rt.rotation = wr;
                }
                else rt.SetParentRaw(parent);
            }
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot ?? Quaternion.identity; }
            Scene.AddRange(made);
            if (root.activeInHierarchy) Activate(root);
            map = m;
            return root;
        }

        // Unity remaps references into the cloned hierarchy; arrays and lists get their own copy.
        static void Remap(Component comp, Dictionary<Object, Object> map)
        {
            const System.Reflection.BindingFlags f = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            for (Type t = comp.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var field in t.GetFields(f))
                {
                    if (field.FieldType.IsValueType || field.IsLiteral) continue;
                    object v = field.GetValue(comp);
                    if (v == null) continue;
                    try
                    {
                        if (v is Object o) { if (map.TryGetValue(o, out var n)) field.SetValue(comp, n); }
                        else if (v is Array a && a.Rank == 1) { var copy = (Array)a.Clone(); RemapList(copy, map); field.SetValue(comp, copy); }
                        else if (v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                        {
                            var copy = (System.Collections.IList)Activator.CreateInstance(v.GetType(), v);
                            RemapList(copy, map);
                            field.SetValue(comp, copy);
                        }
                    }
                    catch (Exception) { }
                }
        }

        static void RemapList(System.Collections.IList list, Dictionary<Object, Object> map)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i] is Object o && map.TryGetValue(o, out var n)) list[i] = n;
        }

        internal static List<MonoBehaviour> SceneBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in Scene.ToArray())
                if (go.Alive && go.activeInHierarchy)
                    foreach (var c in go.m_comps) if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }
    }
}
