// Part of the stand-in of the Unity engine: coroutines and the things a coroutine can wait for.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>A running coroutine: an enumerator stepped by the frame loop, resumed when what it yielded is over.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Until, Child }

		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		internal readonly string m_methodName;
		internal bool m_done;
		internal Wait m_wait;
		internal int m_yieldFrame;
		internal float m_resumeAt;
		internal Func<bool> m_until;
		Coroutine m_parent;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner; m_routine = routine; m_methodName = methodName;
		}

		/// <summary>Runs the enumerator to its next yield and notes what it waits for.</summary>
		internal void Step()
		{
			try
			{
				if (!m_routine.MoveNext()) { Finish(); return; }
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Finish();
				return;
			}
			object y = m_routine.Current;
			m_yieldFrame = Time.frameCount;
			m_until = null;
			m_wait = Wait.NextFrame;
			if (y is WaitForSeconds ws) { m_wait = Wait.Seconds; m_resumeAt = Time.time + ws.m_Seconds; }
			else if (y is WaitForEndOfFrame) m_wait = Wait.EndOfFrame;
			else if (y is WaitForFixedUpdate) m_wait = Wait.FixedUpdate;
			else if (y is Coroutine inner) WaitFor(inner);
			else if (y is IEnumerator nested) WaitFor(Host.StartCoroutine(m_owner, nested, null));
			else if (y is WWW www) { m_wait = Wait.Until; m_until = () => www.isDone; }
			else if (y is AsyncOperation op) { m_wait = Wait.Until; m_until = () => op.isDone; }
		}

		/// <summary>Waits for a nested coroutine; its end resumes this one at once, as in Unity.</summary>
		void WaitFor(Coroutine child)
		{
			if (child == null || child.m_done) return;
			m_wait = Wait.Child;
			child.m_parent = this;
		}

		void Finish()
		{
			m_done = true;
			if (m_parent != null && !m_parent.m_done && m_parent.m_wait == Wait.Child) m_parent.Step();
		}
	}
}
