// Part of the stand-in of the Unity engine: Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool m_enabled = true;
		internal bool m_awoken, m_onEnableCalled, m_started, m_startQueued;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy) return;
				if (value) Host.Activate(this); else Host.Deactivate(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }

		internal override Object CloneShallow()
		{
			var copy = (Behaviour)base.CloneShallow();
			copy.m_awoken = copy.m_onEnableCalled = copy.m_started = copy.m_startQueued = false;
			return copy;
		}
	}
}

namespace UnityEngine
{
	/// <summary>A camera's GUI layer: nothing is drawn.</summary>
	public sealed class GUILayer : Behaviour { }
}
