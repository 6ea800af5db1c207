// Stand-in for the Unity engine (UnityEngine.Object): identity, destroyed-equals-null, Destroy at the end of the frame, Instantiate, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Object
	{
		static int s_nextID;
		[NonSerialized] int m_instanceID;
		[NonSerialized] string m_name = "";
		[NonSerialized] internal bool m_destroyed;

		public Object()
		{
			m_instanceID = ++s_nextID;
		}

		public string name
		{
			get { var c = this as Component; return c != null && c.gameObject != null ? c.gameObject.name : m_name; }
			set { var c = this as Component; if (c != null && c.gameObject != null) c.gameObject.name = value; else m_name = value ?? ""; }
		}

		public int GetInstanceID() { return m_instanceID; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			return xn || yn ? xn && yn : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return m_instanceID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Destroy takes effect at the end of the frame; until then the object still compares as alive.
		public static void Destroy(Object obj) { Scene.DestroyLater(obj); }
		/// <summary>
		/// A prefab asset is destroyed here like any other object, unlike Unity, whose
		/// DestroyImmediate refuses to destroy an asset unless its allowDestroyingAssets overload
		/// is used.
		/// </summary>
		public static void DestroyImmediate(Object obj) { Scene.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target is Component c ? c.gameObject : null);
			if (go != null)
				go.m_keep = true;
		}

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, default(Quaternion)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation); }

		public static Object FindObjectOfType(Type type)
		{
			var all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		// The array has the asked element type, so `as T[]` works on the result as in Unity.
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type))
				foreach (var go in Scene.GameObjects())
					if (go.IsLive)
						found.Add(go);
			foreach (var c in Scene.Components())
				if (type.IsInstanceOfType(c) && c.gameObject.IsLive)
					found.Add(c);
			foreach (var o in Scene.Others())
				if (type.IsInstanceOfType(o))
					found.Add(o);
			var array = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(array);
			return array;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
	}
}
