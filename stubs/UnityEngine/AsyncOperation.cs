// Part of the stand-in of the Unity engine: AsyncOperation, done when the host has carried the operation out.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool m_done;
		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : 0f; } }
		internal void Complete() { m_done = true; }
	}
}
