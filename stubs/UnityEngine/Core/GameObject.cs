// Stand-in for the Unity engine (UnityEngine.GameObject): components, active state, tags, layers, messages by name, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true, m_keep, m_asset;
		string m_tag = "Untagged";
		int m_layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			Scene.Register(this);
			Attach(new Transform());
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var t in components)
				AddComponent(t);
		}

		// A bare object for Instantiate, which attaches the copied components itself.
		internal GameObject(string name, bool bare)
		{
			this.name = name;
			Scene.Register(this);
		}

		internal void Attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
			Scene.Register(c);
		}

		public Transform transform { get { return m_components.Count > 0 ? m_components[0] as Transform : null; } }

		/// <summary>
		/// Any string is kept as the tag in this stub, unlike Unity, which raises an error when the
		/// tag is not defined in the project's tag settings.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		/// <summary>
		/// Any int is stored as the layer in this stub, unlike Unity, which accepts only layers 0
		/// to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get { return m_layer; } set { m_layer = value; } }

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		// Live: active in the scene (prefab assets made by the host never are): receives messages and is found.
		internal bool IsLive { get { return m_activeSelf && !m_asset && !m_destroyed && (transform.parent == null || transform.parent.gameObject.IsLive); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (m_activeSelf != value)
				Scene.ChangeHierarchy(this, () => m_activeSelf = value);
		}

		public T AddComponent<T>() { return (T)(object)AddComponent(typeof(T)); }

		public Component AddComponent(string className)
		{
			var t = Scene.FindType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: no component class named '" + className + "'");
				return null;
			}
			return AddComponent(t);
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: cannot add " + componentType);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
				return componentType.IsInstanceOfType(transform) ? transform : Transform.Replace(transform, componentType);
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (need != null && !need.IsAbstract && GetComponent(need) == null)
						AddComponent(need);
			var c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (IsLive)
				Scene.Activate(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)Find(typeof(T)); }
		public Component GetComponent(Type type) { return Find(type); }
		public Component GetComponent(string type)
		{
			foreach (var c in m_components)
				if (c.GetType().Name == type || c.GetType().FullName == type)
					return c;
			return null;
		}
		Component Find(Type type)
		{
			foreach (var c in m_components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			Collect(list, false);
			return list.ToArray();
		}
		internal void Collect<T>(List<T> list, bool onlyActive)
		{
			if (onlyActive && !activeInHierarchy)
				return;
			foreach (var c in m_components)
				if (c is T t)
					list.Add(t);
		}

		public T GetComponentInChildren<T>()
		{
			var all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			foreach (var t in transform.Subtree())
				t.gameObject.Collect(list, !includeInactive);
			return list.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var list = new List<T>();
				t.gameObject.Collect(list, true);
				if (list.Count > 0)
					return list[0];
			}
			return default(T);
		}

		// Unity 4.6 shortcuts.
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Deliver(new[] { this }, methodName, value, options); }
		static void Deliver(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (var go in targets)
				if (go.IsLive)
					foreach (var c in go.m_components.ToArray())
						found |= Scene.Send(c, methodName, value, true);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name == null)
				return null;
			bool rooted = name.StartsWith("/");
			var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (var go in Scene.GameObjects())
			{
				if (!go.IsLive || go.name != parts[0] || (rooted && go.transform.parent != null))
					continue;
				var t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
				if (t != null && t.gameObject.IsLive)
					return t.gameObject;
			}
			return null;
		}

		/// <summary>
		/// A tag that no object carries, defined or not, gives an empty array in this stub, unlike
		/// Unity, which throws for a tag that is not defined in the project's tag settings.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (var go in Scene.GameObjects())
				if (go.IsLive && go.m_tag == tag)
					list.Add(go);
			return list.ToArray();
		}
	}
}
