// Stand-in for the Unity engine (Object.Instantiate's copy): clones a hierarchy and its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// Copies what Unity serializes: every field of engine classes; public or [SerializeField] fields of the game's classes;
	// never [NonSerialized] ones. Arrays, List<T> and [Serializable] classes are copied deep; references to objects
	// inside the cloned hierarchy point into the clone. Fields not copied keep the value the constructor gave them.
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
		{
			if (Object.IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map, 0);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
					ScriptableObject.Enable(copy);
				return copy;
			}
			var root = CloneObject(source, null, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map, 0);
			root.transform.position = position ?? source.transform.position;
			root.transform.rotation = position.HasValue ? rotation : source.transform.rotation;
			foreach (var t in root.transform.Subtree())
				if (t.gameObject.IsLive)
					foreach (var c in t.gameObject.m_components.ToArray())
						if (!c.m_destroyed && c.gameObject.IsLive)
							Scene.Activate(c);
			return map[original];
		}

		static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, true);
			go.m_activeSelf = source.m_activeSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			foreach (var c in source.m_components)
			{
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
			}
			if (parent != null)
				go.transform.AttachTo(parent);
			foreach (var child in source.transform.m_children)
				CloneObject(child.gameObject, go.transform, map);
			return go;
		}

		static FieldInfo[] Fields(Type type)
		{
			lock (s_fields)
			{
				FieldInfo[] found;
				if (s_fields.TryGetValue(type, out found))
					return found;
				var list = new List<FieldInfo>();
				for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (IsEngine(t) || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))))
							list.Add(f);
				return s_fields[type] = list.ToArray();
			}
		}

		static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in Fields(from.GetType()))
			{
				bool ok;
				var v = Copy(f.GetValue(from), IsEngine(f.DeclaringType), map, depth, out ok);
				if (ok)
					f.SetValue(to, v);
			}
		}

		static object Copy(object value, bool engine, Dictionary<Object, Object> map, int depth, out bool ok)
		{
			ok = true;
			// A null field stays null here, whereas Unity's serializer has no null for
			// [Serializable] classes and gives such a field a new instance in the clone.
			if (value == null || value is string || value.GetType().IsValueType)
				return value;
			if (value is Object o)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			var type = value.GetType();
			ok = !(value is Delegate) && depth < 10;
			if (!ok)
				return null;
			if (value is Array a && a.Rank == 1 && !typeof(Delegate).IsAssignableFrom(type.GetElementType()))
			{
				var copy = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(Copy(a.GetValue(i), engine, map, depth + 1, out ok), i);
				ok = true;
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && !typeof(Delegate).IsAssignableFrom(type.GetGenericArguments()[0]))
			{
				var list = (IList)value;
				var copy = (IList)Activator.CreateInstance(type, list.Count);
				foreach (var item in list)
					copy.Add(Copy(item, engine, map, depth + 1, out ok));
				ok = true;
				return copy;
			}
			bool system = type.Assembly == typeof(object).Assembly || type.Assembly.GetName().Name.StartsWith("System");
			if (!system && (IsEngine(type) || type.IsDefined(typeof(SerializableAttribute), false)))
			{
				var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			ok = engine;
			return ok ? value : null;
		}
	}
}
