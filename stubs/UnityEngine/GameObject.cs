// Stand-in for the Unity engine: GameObject, Component and the scene (SceneManagement.Scene).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_comps = new List<Component>();
        internal bool m_activeSelf = true, m_isAsset, m_persistent;
        internal string m_tag = "Untagged";
        /// <summary>
        /// Any value is stored as given, while Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            m_name = name ?? "";
            m_comps.Add(new Transform { m_go = this });
            Engine.Scene.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(bool bare) { }

        internal override bool Alive => !m_dead;
        public Transform transform => m_comps.Count > 0 ? m_comps[0] as Transform : null;
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        /// <summary>
        /// Only the strings are compared; Unity reports an error when the tag is not defined, a
        /// check this stub does not make.
        /// </summary>
        public bool CompareTag(string tag) => m_tag == tag;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_dead || !m_activeSelf) return false;
                var p = transform?.m_parent;
                return p == null || p.m_go.activeInHierarchy;
            }
        }
        public Scene scene
        {
            get
            {
                if (m_isAsset || m_dead) return default;
                return transform.root.m_go.m_persistent ? Scene.DontDestroy : Scene.Main;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Engine.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a concrete Component type.");
                return null;
            }
            if (componentType == typeof(Transform)) return transform;
            // Attributes such as RequireComponent are not read, so components that Unity would add
            // alongside the new one are not added here.
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_go = this;
            m_comps.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in m_comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in m_comps) if (c.GetType().Name == type || c.GetType().FullName == type) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in m_comps) if (c is T t) results.Add(t); }

        internal IEnumerable<Component> Down(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in m_comps.ToArray()) yield return c;
            foreach (var child in transform.m_children.ToArray())
                foreach (var c in child.m_go.Down(includeInactive)) yield return c;
        }
        internal IEnumerable<Component> Up(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_go.activeInHierarchy)
                    foreach (var c in t.m_go.m_comps.ToArray()) yield return c;
        }
        static T First<T>(IEnumerable<Component> e) { foreach (var c in e) if (c is T t) return t; return default; }
        static Component First(IEnumerable<Component> e, Type type) { foreach (var c in e) if (type.IsInstanceOfType(c)) return c; return null; }
        static T[] Many<T>(IEnumerable<Component> e) { var l = new List<T>(); foreach (var c in e) if (c is T t) l.Add(t); return l.ToArray(); }
        static Component[] Many(IEnumerable<Component> e, Type type) { var l = new List<Component>(); foreach (var c in e) if (type.IsInstanceOfType(c)) l.Add(c); return l.ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) => First<T>(Down(includeInactive));
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => First(Down(includeInactive), type);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Many<T>(Down(includeInactive));
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Many(Down(includeInactive), type);
        public T GetComponentInParent<T>(bool includeInactive = false) => First<T>(Up(includeInactive));

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.Scene.ToArray())
                if (go.activeInHierarchy && (go.name == name || (name.Contains("/") && PathOf(go).EndsWith(name.TrimStart('/'))))) return go;
            return null;
        }
        static string PathOf(GameObject go) => go.transform.m_parent == null ? go.name : PathOf(go.transform.m_parent.m_go) + "/" + go.name;

        static readonly Dictionary<PrimitiveType, Mesh> s_meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material s_defaultMaterial;
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The cached mesh carries only a name and no vertices, unlike the built-in primitive
            // geometry Unity supplies.
            if (!s_meshes.TryGetValue(type, out var mesh) || !mesh) s_meshes[type] = mesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            if (!s_defaultMaterial) s_defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            go.AddComponent<MeshRenderer>().sharedMaterial = s_defaultMaterial;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject m_go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go?.transform;
        public bool CompareTag(string tag) => m_go.CompareTag(tag);
        internal override string GetName() => m_go != null ? m_go.name : base.GetName();
        internal override void SetName(string value) { if (m_go != null) m_go.name = value; else base.SetName(value); }
        internal override bool Alive => !m_dead && (m_go == null || !m_go.m_dead);

        public T GetComponent<T>() => m_go.GetComponent<T>();
        public Component GetComponent(Type type) => m_go.GetComponent(type);
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_go.GetComponentInParent<T>(includeInactive);
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Holds only a handle (Main is 1, the don't-destroy scene is 2, default is invalid); unlike
    /// Unity's Scene it has no name, no path and no == operator.
    /// </summary>
    public struct Scene
    {
        internal static readonly Scene Main = new Scene { m_handle = 1 };
        internal static readonly Scene DontDestroy = new Scene { m_handle = 2 };
        int m_handle;
        public bool IsValid() => m_handle != 0;
        public override bool Equals(object o) => o is Scene s && s.m_handle == m_handle;
        public override int GetHashCode() => m_handle;
    }
}
