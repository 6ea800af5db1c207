// Stand-in for the Unity engine (UnityEngine.Component, Behaviour, MonoBehaviour): lookups, enable state, coroutines, Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
	public partial class Component : Object
	{
		[NonSerialized] internal GameObject m_gameObject;
		[NonSerialized] internal bool m_awoken, m_onEnabled, m_started;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject != null ? m_gameObject.transform : null; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

		// Unity 4.6 shortcuts.
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		// Behaviours answer their enabled flag; other components are always enabled.
		internal virtual bool IsEnabled { get { return true; } }
	}

	public partial class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		internal override bool IsEnabled { get { return m_Enabled; } }

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (m_gameObject != null && m_gameObject.IsLive)
				{
					if (value)
						Scene.Activate(this);
					else
						Scene.Deactivate(this, false);
				}
			}
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName)
		{
			var m = Scene.FindMessage(GetType(), methodName, null, true);
			return m == null ? null : Coroutine.Start(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { null }), methodName);
		}
		public void StopCoroutine(IEnumerator routine) { Coroutine.Stop(this, routine, null); }
		public void StopCoroutine(string methodName) { Coroutine.Stop(this, null, methodName); }
		public void StopAllCoroutines() { Coroutine.Stop(this, null, null); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) { Invocation.Add(this, methodName, time, repeatRate); }
	}
}
