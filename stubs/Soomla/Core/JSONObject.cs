// Stand-in for the JSONObject class shipped with Soomla (global namespace): builds JSON values and prints them.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	/// <summary>
	/// There is no BOOL kind, which Soomla's JSONObject has for true and false, so booleans cannot
	/// be built or printed here.
	/// </summary>
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY }

	public Type type;
	public string str;
	public double n;
	public readonly List<string> keys = new List<string>();
	public readonly List<JSONObject> list = new List<JSONObject>();

	public JSONObject()
	{
	}

	public JSONObject(Type t)
	{
		type = t;
	}

	public int Count { get { return list.Count; } }
	public JSONObject this[int index] { get { return list[index]; } }
	public JSONObject this[string key] { get { int i = keys.IndexOf(key); return i < 0 ? null : list[i]; } }

	public void Add(JSONObject value)
	{
		if (type == Type.NULL)
			type = Type.ARRAY;
		list.Add(value);
	}

	public void AddField(string name, JSONObject value)
	{
		if (type == Type.NULL)
			type = Type.OBJECT;
		keys.Add(name);
		list.Add(value);
	}

	public void AddField(string name, string value)
	{
		AddField(name, value == null ? new JSONObject() : new JSONObject(Type.STRING) { str = value });
	}

	public void AddField(string name, int value)
	{
		AddField(name, new JSONObject(Type.NUMBER) { n = value });
	}

	public string print(bool pretty)
	{
		var sb = new StringBuilder();
		Print(sb);
		if (!pretty)
			return sb.ToString();
		using (var doc = JsonDocument.Parse(sb.ToString()))
			return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
	}

	void Print(StringBuilder sb)
	{
		switch (type)
		{
		case Type.NULL: sb.Append("null"); break;
		case Type.STRING: sb.Append(JsonSerializer.Serialize(str)); break;
		case Type.NUMBER: sb.Append(n.ToString("R", CultureInfo.InvariantCulture)); break;
		default:
			bool obj = type == Type.OBJECT;
			sb.Append(obj ? '{' : '[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				if (obj)
					sb.Append(JsonSerializer.Serialize(keys[i])).Append(':');
				list[i].Print(sb);
			}
			sb.Append(obj ? '}' : ']');
			break;
		}
	}
}
