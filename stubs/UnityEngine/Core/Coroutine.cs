// Stand-in for the Unity engine (UnityEngine.Coroutine, YieldInstruction, WaitForSeconds/EndOfFrame/FixedUpdate, Invoke): run by EngineHost.Step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed partial class WaitForEndOfFrame : YieldInstruction { }

	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		enum Wait { Frame, Seconds, Fixed, EndOfFrame, Coroutine }
		internal enum Phase { Fixed, Frame, EndOfFrame }

		static readonly List<Coroutine> s_all = new List<Coroutine>();
		static int s_tick;

		readonly MonoBehaviour m_owner;
		readonly IEnumerator m_root;
		readonly string m_method;
		// Nested IEnumerators yielded by the routine run on this stack, innermost on top.
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		Wait m_wait;
		double m_until;
		int m_frame, m_tick;
		bool m_done;
		List<Coroutine> m_waiters;

		Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			m_owner = owner;
			m_root = routine;
			m_method = method;
			m_stack.Push(routine);
		}

		// Runs the routine at once up to its first yield, as Unity does.
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null)
				return null;
			if (owner.m_destroyed || owner.gameObject == null || !owner.gameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(owner, routine, method);
			s_all.Add(co);
			co.Resume();
			return co;
		}

		void Resume()
		{
			while (!m_done && m_stack.Count > 0)
			{
				var top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					break;
				}
				if (m_done)
					return;
				if (!more)
				{
					m_stack.Pop();
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested)
				{
					m_stack.Push(nested);
					continue;
				}
				if (y is Coroutine other)
				{
					if (other.m_done)
						continue;
					(other.m_waiters ?? (other.m_waiters = new List<Coroutine>())).Add(this);
					m_wait = Wait.Coroutine;
					return;
				}
				m_frame = Time.frameCount;
				m_tick = s_tick;
				if (y is WaitForSeconds w)
				{
					m_wait = Wait.Seconds;
					m_until = Time.Now + w.m_Seconds;
				}
				else
					m_wait = y is WaitForFixedUpdate ? Wait.Fixed : y is WaitForEndOfFrame ? Wait.EndOfFrame : Wait.Frame;
				return;
			}
			m_done = true;
			Notify();
		}

		// Whoever yielded this coroutine goes on once it has finished or was stopped.
		void Notify()
		{
			var waiters = m_waiters;
			m_waiters = null;
			if (waiters != null)
				foreach (var w in waiters)
					if (!w.m_done)
						w.Resume();
		}

		// Stops the owner's coroutines: all of them, or the one started with routine or by methodName.
		internal static void Stop(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var stopped = s_all.FindAll(c => !c.m_done && ReferenceEquals(c.m_owner, owner)
				&& (routine == null && methodName == null || routine != null && c.m_root == routine || methodName != null && c.m_method == methodName));
			foreach (var c in stopped)
				c.m_done = true;
			foreach (var c in stopped)
				c.Notify();
		}

		internal static void Run(Phase phase)
		{
			s_tick++;
			foreach (var c in s_all.ToArray())
			{
				if (c.m_done)
					continue;
				bool due;
				if (phase == Phase.Fixed)
					due = c.m_wait == Wait.Fixed && c.m_tick < s_tick;
				else if (phase == Phase.EndOfFrame)
					due = c.m_wait == Wait.EndOfFrame && c.m_tick < s_tick;
				else
					due = c.m_frame < Time.frameCount && (c.m_wait == Wait.Frame || c.m_wait == Wait.Seconds && Time.Now + 1e-6 >= c.m_until);
				if (due)
					c.Resume();
			}
			s_all.RemoveAll(c => c.m_done);
		}

		internal static void Reset()
		{
			s_all.Clear();
			s_tick = 0;
		}
	}

	// Invoke and InvokeRepeating: called by name on scaled time, at most once a frame, while the object is live.
	internal sealed class Invocation
	{
		static readonly List<Invocation> s_all = new List<Invocation>();
		MonoBehaviour m_owner;
		string m_method;
		double m_due;
		float m_rate;
		bool m_cancelled;

		internal static void Add(MonoBehaviour owner, string method, float time, float rate)
		{
			s_all.Add(new Invocation { m_owner = owner, m_method = method, m_due = Time.Now + time, m_rate = rate });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (var i in s_all)
				if (ReferenceEquals(i.m_owner, owner) && (method == null || i.m_method == method))
					i.m_cancelled = true;
		}

		internal static void Run()
		{
			foreach (var i in s_all.ToArray())
			{
				if (i.m_cancelled || Time.Now + 1e-6 < i.m_due || !i.m_owner.gameObject.IsLive)
					continue;
				if (i.m_rate < 0f)
					i.m_cancelled = true;
				else
					i.m_due += Math.Max(i.m_rate, 1e-4);
				Scene.Send(i.m_owner, i.m_method, null, false);
			}
			s_all.RemoveAll(i => i.m_cancelled);
		}

		internal static void Reset() { s_all.Clear(); }
	}
}
