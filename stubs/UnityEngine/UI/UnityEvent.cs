// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent with runtime and persistent (scene-made) listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// One scene-made listener: a method of the target found by name, taking no argument or the event's argument.
	[Serializable]
	internal partial class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;

		// Among overloads, the one whose parameter has the argument's type, else the first that takes it
		// (ChangePattern(int) for an int event, ChangePattern(object) for an object one).
		internal static MethodInfo Find(Type type, string name, int argCount, object arg = null)
		{
			MethodInfo taker = null;
			for (Type t = type; t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argCount)
					{
						Type p = argCount > 0 ? m.GetParameters()[0].ParameterType : null;
						if (arg == null || p == arg.GetType())
							return m;
						if (taker == null && p.IsInstanceOfType(arg))
							taker = m;
					}
			return taker ?? (argCount > 0 ? Find(type, name, 0) : null);
		}

		internal void Invoke(object[] args)
		{
			if (m_Target == null)
				return;
			MethodInfo m = Find(m_Target.GetType(), m_MethodName, args.Length, args.Length > 0 ? args[0] : null);
			if (m == null)
				throw new MissingMethodException(m_Target.GetType().Name, m_MethodName);
			m.Invoke(m_Target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
		}
	}

	[Serializable]
	public abstract partial class UnityEventBase
	{
		[SerializeField]
		private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized]
		private List<Delegate> m_Calls;

		private List<Delegate> calls { get { return m_Calls ?? (m_Calls = new List<Delegate>()); } }

		// Host side: adds a listener as a scene file would, calling target's method methodName (0 or 1 parameter).
		public void AddPersistentListener(Object target, string methodName)
		{
			if (target == null || PersistentCall.Find(target.GetType(), methodName, 1) == null)
				throw new ArgumentException("No method " + methodName + " with 0 or 1 parameter on the target");
			m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName });
		}

		public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
		public Object GetPersistentTarget(int index) { return m_PersistentCalls[index].m_Target; }
		public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].m_MethodName; }
		public void RemoveAllListeners() { calls.Clear(); }

		protected void AddCall(Delegate call) { calls.Add(call); }
		protected void RemoveCall(Delegate call) { calls.RemoveAll(c => c.Equals(call)); }

		// Persistent listeners first, then runtime ones, as the player does; changes made during the call apply next time.
		protected void InvokeAll(object[] args, Action<Delegate> runtime)
		{
			foreach (PersistentCall p in m_PersistentCalls.ToArray())
				p.Invoke(args);
			foreach (Delegate d in calls.ToArray())
				runtime(d);
		}
	}

	[Serializable]
	public partial class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { InvokeAll(new object[0], d => ((UnityAction)d)()); }
	}

	[Serializable]
	public abstract partial class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
	}
}
