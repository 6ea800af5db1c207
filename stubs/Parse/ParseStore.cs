// Stand-in for the Parse server: an in-process store of records, persisted as JSON under Application.persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>The host's side of the stand-in: the store itself is reached only through the Parse API.</summary>
	public static class ParseStore
	{
		internal static readonly object Lock = new object();
		static readonly Dictionary<string, Func<ParseObject>> s_factories = new Dictionary<string, Func<ParseObject>>();
		static Dictionary<string, Dictionary<string, Dictionary<string, object>>> s_classes;
		static readonly List<Task> s_running = new List<Task>();
		static string s_session, s_path;

		static ParseStore()
		{
			UnityEngine.EngineHost.Resetting += Reset;
		}

		/// <summary>Forgets what is held in memory (records, current user), as a restart would (also on EngineHost.Reset); the next call
		/// reads the store file again from Application.persistentDataPath as it is then. Registered subclasses stay.</summary>
		public static void Reset()
		{
			// Work already asked for ends first, so none of it reaches the store of the next run.
			Task[] running;
			lock (s_running)
				running = s_running.ToArray();
			try { Task.WaitAll(running, 5000); } catch (AggregateException) { }
			lock (Lock)
			{
				s_classes = null;
				s_session = null;
				ParseUser.Forget();
			}
		}

		internal static string Session
		{
			get { Load(); return s_session; }
			set { s_session = value; }
		}

		internal static Task<T> Run<T>(Func<T> work, CancellationToken cancellationToken = default)
		{
			var task = Task.Run(() =>
			{
				lock (Lock)
				{
					cancellationToken.ThrowIfCancellationRequested();
					Load();
					return work();
				}
			}, cancellationToken);
			lock (s_running)
			{
				s_running.RemoveAll(t => t.IsCompleted);
				s_running.Add(task);
			}
			return task;
		}

		static void Load()
		{
			if (s_classes != null)
				return;
			s_path = Path.Combine(UnityEngine.Application.persistentDataPath ?? "", "parse.json");
			s_classes = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
			if (!File.Exists(s_path))
				return;
			var root = (Dictionary<string, object>)FromJson(JsonDocument.Parse(File.ReadAllText(s_path)).RootElement);
			s_session = root.GetValueOrDefault("session") as string;
			foreach (var c in (Dictionary<string, object>)root["classes"])
				s_classes[c.Key] = ((Dictionary<string, object>)c.Value).ToDictionary(r => r.Key, r => (Dictionary<string, object>)r.Value);
		}

		internal static void Persist()
		{
			var dir = Path.GetDirectoryName(s_path);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			// The records and the current session token are written to one file together on each
			// call. On Parse, the records live in the server's database, and the SDK keeps the
			// signed-in user's session on the device.
			File.WriteAllText(s_path, JsonSerializer.Serialize(new Dictionary<string, object> { { "session", s_session }, { "classes", s_classes } }));
		}

		internal static Dictionary<string, Dictionary<string, object>> Table(string className)
		{
			Load();
			if (!s_classes.TryGetValue(className, out var table))
				s_classes[className] = table = new Dictionary<string, Dictionary<string, object>>();
			return table;
		}

		internal static string NewId()
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			return new string(Enumerable.Range(0, 10).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
		}

		internal static void Register(string className, Func<ParseObject> factory)
		{
			lock (Lock)
				s_factories[className] = factory;
		}

		internal static ParseObject Create(string className)
		{
			return s_factories.TryGetValue(className, out var f) ? f() : className == "_User" ? new ParseUser() : new ParseObject(className);
		}

		/// <summary>A client object filled from the stored record.</summary>
		internal static ParseObject Materialize(string className, string objectId)
		{
			var o = Create(className);
			o.ObjectId = objectId;
			o.FetchFrom(null);
			return o;
		}

		// Stored form: JSON values, with Parse's {"__type": "Date"/"Pointer"} objects for dates and objects.
		internal static object Encode(object v)
		{
			switch (v)
			{
				case null:
				case string:
				case bool:
					return v;
				case DateTime d:
					// The iso text uses the round-trip format, with seven fractional digits of a
					// second, while Parse's REST date format carries three (milliseconds), so
					// dates here can hold finer precision than a Parse server keeps.
					return new Dictionary<string, object> { { "__type", "Date" }, { "iso", d.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture) } };
				case ParseObject o:
					return new Dictionary<string, object> { { "__type", "Pointer" }, { "className", o.ClassName }, { "objectId", o.ObjectId } };
				case float or double or decimal:
					return Convert.ToDouble(v, CultureInfo.InvariantCulture);
				case IConvertible:
					return Convert.ToInt64(v, CultureInfo.InvariantCulture);
				case IDictionary dict:
					var r = new Dictionary<string, object>();
					foreach (DictionaryEntry e in dict)
						r[(string)e.Key] = Encode(e.Value);
					return r;
				case IEnumerable list:
					return list.Cast<object>().Select(Encode).ToList();
			}
			throw new ArgumentException("Parse cannot store a " + v.GetType());
		}

		internal static object Decode(object v)
		{
			if (v is Dictionary<string, object> d)
			{
				var type = d.GetValueOrDefault("__type") as string;
				if (type == "Date")
					return DateTime.Parse((string)d["iso"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				if (type == "Pointer")
				{
					var o = Create((string)d["className"]);
					o.ObjectId = (string)d["objectId"];
					o.m_dataAvailable = false;
					return o;
				}
				return d.ToDictionary(e => e.Key, e => Decode(e.Value));
			}
			return v is List<object> l ? l.ConvertAll(Decode) : v;
		}

		internal static string Json(object encoded)
		{
			return JsonSerializer.Serialize(encoded);
		}

		static object FromJson(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(FromJson).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out var l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		/// <summary>Orders two stored values (numbers, strings, dates); null when they cannot be ordered and differ.</summary>
		internal static int? Compare(object a, object b)
		{
			if (a is long or double && b is long or double)
				return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
			if (a is string s && b is string t)
				return string.CompareOrdinal(s, t);
			if (a is Dictionary<string, object> x && b is Dictionary<string, object> y && x.GetValueOrDefault("iso") is string i && y.GetValueOrDefault("iso") is string j)
				return string.CompareOrdinal(i, j);
			return Json(a) == Json(b) ? 0 : null;
		}

		static bool IsNumber(Type t)
		{
			var c = Type.GetTypeCode(t);
			return !t.IsEnum && c >= TypeCode.SByte && c <= TypeCode.Decimal;
		}

		/// <summary>Converts a client value to the type a caller asks for: numbers between number types,
		/// containers into typed dictionaries and lists; anything else is an InvalidCastException.</summary>
		internal static object ConvertTo(object v, Type t)
		{
			if (v == null)
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(v))
				return v;
			var u = Nullable.GetUnderlyingType(t);
			if (u != null)
				return ConvertTo(v, u);
			if (IsNumber(t) && IsNumber(v.GetType()))
				return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
			if (t.IsGenericType)
			{
				var a = t.GetGenericArguments();
				if (a.Length == 2 && v is IDictionary dict && t.IsAssignableFrom(typeof(Dictionary<,>).MakeGenericType(a)))
				{
					var r = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(a));
					foreach (DictionaryEntry e in dict)
						r[ConvertTo(e.Key, a[0])] = ConvertTo(e.Value, a[1]);
					return r;
				}
				if (a.Length == 1 && v is IEnumerable list && !(v is string) && !(v is IDictionary) && t.IsAssignableFrom(typeof(List<>).MakeGenericType(a)))
				{
					var r = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(a));
					foreach (var e in list)
						r.Add(ConvertTo(e, a[0]));
					return r;
				}
			}
			throw new InvalidCastException("Cannot convert " + v.GetType() + " to " + t);
		}
	}
}
