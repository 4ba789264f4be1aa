// Stand-in for the Unity engine: Behaviour, MonoBehaviour and coroutines (yield instructions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; Engine.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => m_enabled && Alive && m_go != null && m_go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_running;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { internal Coroutines.Routine m_routine; }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Stand-in for Unity's coroutine scheduler: resumed once per frame after Update, WaitForEndOfFrame after OnGUI.
    internal static class Coroutines
    {
        internal sealed class Routine
        {
            public MonoBehaviour Owner;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public object Wait;
            public int LastFrame;
            public double Until;
            public bool Done;
            public Coroutine Handle;
        }

        static readonly List<Routine> s_routines = new List<Routine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null."); return null; }
            if (!owner.Alive || owner.m_go == null || owner.m_go.m_isAsset || !owner.m_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { Owner = owner };
            r.Handle = new Coroutine { m_routine = r };
            r.Stack.Push(routine);
            s_routines.Add(r);
            Advance(r);
            return r.Handle;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var r in s_routines) if (ReferenceEquals(r.Owner, owner)) r.Done = true;
        }

        static void Advance(Routine r)
        {
            for (int guard = 0; !r.Done; guard++)
            {
                if (r.Stack.Count == 0 || guard > 10000) { r.Done = true; if (guard > 10000) Debug.LogError("Coroutine stopped: too many nested steps in one frame."); break; }
                var top = r.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); r.Done = true; break; }
                if (r.Done) break;
                if (!more) { r.Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { r.Stack.Push(nested); continue; }
                r.Wait = y;
                r.LastFrame = Time.frameCount;
                if (y is WaitForSeconds ws) r.Until = Time.s_time + ws.m_Seconds;
                break;
            }
        }

        static bool OwnerOk(Routine r) => r.Owner.Alive && r.Owner.m_go.activeInHierarchy && !r.Owner.m_go.m_isAsset;

        internal static void Step(bool endOfFrame)
        {
            foreach (var r in s_routines.ToArray())
            {
                if (r.Done) continue;
                if (!OwnerOk(r)) { r.Done = true; continue; }
                if (endOfFrame) { if (r.Wait is WaitForEndOfFrame) Advance(r); continue; }
                if (r.Wait is WaitForEndOfFrame || r.LastFrame >= Time.frameCount) continue;
                if (r.Wait is WaitForSeconds && Time.s_time < r.Until - 1e-9) continue;
                if (r.Wait is Coroutine c && c.m_routine != null && !c.m_routine.Done) continue;
                Advance(r);
            }
            // A routine waiting on another coroutine resumes in the frame that coroutine ends, as in Unity.
            for (int pass = 0, moved = 1; pass < 8 && moved > 0 && !endOfFrame; pass++)
            {
                moved = 0;
                foreach (var r in s_routines.ToArray())
                    if (!r.Done && r.LastFrame < Time.frameCount && r.Wait is Coroutine c && c.m_routine.Done && OwnerOk(r)) { Advance(r); moved++; }
            }
            s_routines.RemoveAll(r => r.Done);
        }
    }
}
