// Stand-in for the Unity engine: Behaviour and MonoBehaviour.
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

    /// <summary>
    /// Unlike Unity's MonoBehaviour, this stub declares no StartCoroutine or Invoke.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_running;
    }
}
