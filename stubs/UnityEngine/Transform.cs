// Stand-in for the Unity engine: Transform (hierarchy, local and world position/rotation/scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_pos;
        internal Quaternion m_rot = Quaternion.identity;
        internal Vector3 m_scale = Vector3.one;
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        public bool hasChanged { get; set; }

        public Vector3 localPosition { get => m_pos; set { m_pos = value; hasChanged = true; } }
        public Quaternion localRotation { get => m_rot; set { m_rot = value.normalized; hasChanged = true; } }
        public Vector3 localScale { get => m_scale; set { m_scale = value; hasChanged = true; } }
        public Vector3 position
        {
            get => m_parent == null ? m_pos : m_parent.TransformPoint(m_pos);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_rot : m_parent.rotation * m_rot;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 lossyScale => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == m_parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: the new parent is a child of " + name + "."); return; }
            bool was = m_go.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                if (p != null) { var ps = p.lossyScale; m_scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z)); }
                else m_scale = ws;
            }
            Engine.ActiveChanged(m_go, was);
        }
        internal void SetParentRaw(Transform p)
        {
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            hasChanged = true;
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_parent) if (t == parent) return true; return false; }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        /// <summary>
        /// Walks a copy of the child list taken when enumeration starts, so reparenting children
        /// inside a foreach skips none of them, unlike Unity, whose enumerator reads children by
        /// index as it goes.
        /// </summary>
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_pos + m_rot * Vector3.Scale(m_scale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_rot) * (local - m_pos);
            return new Vector3(Div(v.x, m_scale.x), Div(v.y, m_scale.y), Div(v.z, m_scale.z));
        }
    }
}
