// Stand-in for the single-file JSONObject class (global namespace): a JSON tree parsed with System.Text.Json and printed compactly by ToString.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using UnityEngine;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public float n;
	public long i;
	public bool b;
	bool useInt;

	public JSONObject() { }

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.OBJECT || t == Type.ARRAY) list = new List<JSONObject>();
		if (t == Type.OBJECT) keys = new List<string>();
	}

	// Text that is not JSON gives a NULL object, with a warning.
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		// maxDepth, storeExcessLevels and strict are ignored, so every level is parsed as standard
		// JSON, unlike the JSONObject class, which uses them to limit parse depth and strictness.
		try
		{
			using (var doc = JsonDocument.Parse(str)) Read(doc.RootElement);
		}
		catch (Exception e) when (e is JsonException || e is ArgumentNullException)
		{
			Debug.LogWarning("JSONObject: not JSON: " + str);
		}
	}

	JSONObject(JsonElement e) { Read(e); }

	void Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				keys = new List<string>();
				list = new List<JSONObject>();
				foreach (var p in e.EnumerateObject())
				{
					keys.Add(p.Name);
					list.Add(new JSONObject(p.Value));
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				list = new List<JSONObject>();
				foreach (var x in e.EnumerateArray()) list.Add(new JSONObject(x));
				break;
			case JsonValueKind.String:
				type = Type.STRING;
				str = e.GetString();
				break;
			case JsonValueKind.Number:
				type = Type.NUMBER;
				useInt = e.TryGetInt64(out i);
				if (useInt) n = i;
				else i = (long)(n = (float)e.GetDouble());
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				type = Type.BOOL;
				b = e.ValueKind == JsonValueKind.True;
				break;
		}
	}

	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsObject { get { return type == Type.OBJECT; } }
	public int Count { get { return list == null ? -1 : list.Count; } }

	public JSONObject this[int index] { get { return list[index]; } }
	public JSONObject this[string key] { get { return GetField(key); } }

	// The first field of that name, or null.
	public JSONObject GetField(string name)
	{
		var k = keys == null ? -1 : keys.IndexOf(name);
		return k < 0 ? null : list[k];
	}

	public void AddField(string name, string value) { AddField(name, new JSONObject { type = Type.STRING, str = value }); }
	public void AddField(string name, long value) { AddField(name, Number(value)); }

	// Adds the field (a second one of the same name too); an object that was not OBJECT becomes one.
	public void AddField(string name, JSONObject value)
	{
		if (type != Type.OBJECT)
		{
			keys = new List<string>();
			if (type == Type.ARRAY) for (var k = 0; k < list.Count; k++) keys.Add(k.ToString());
			else list = new List<JSONObject>();
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(value ?? new JSONObject());
	}

	public void SetField(string name, long value)
	{
		var k = keys == null ? -1 : keys.IndexOf(name);
		if (k < 0) AddField(name, value);
		else list[k] = Number(value);
	}

	static JSONObject Number(long value) { return new JSONObject { type = Type.NUMBER, i = value, n = value, useInt = true }; }

	public override string ToString()
	{
		var sb = new StringBuilder();
		Print(sb);
		return sb.ToString();
	}

	void Print(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING: Quote(sb, str); break;
			case Type.NUMBER: sb.Append(useInt ? i.ToString(CultureInfo.InvariantCulture) : n.ToString("R", CultureInfo.InvariantCulture)); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.OBJECT:
			case Type.ARRAY:
				sb.Append(type == Type.OBJECT ? '{' : '[');
				for (var k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					if (type == Type.OBJECT) Quote(sb, keys[k]).Append(':');
					list[k].Print(sb);
				}
				sb.Append(type == Type.OBJECT ? '}' : ']');
				break;
			default: sb.Append("null"); break;
		}
	}

	static StringBuilder Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (var c in s)
		{
			if (c == '"' || c == '\\') sb.Append('\\').Append(c);
			else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
			else sb.Append(c);
		}
		return sb.Append('"');
	}
}
