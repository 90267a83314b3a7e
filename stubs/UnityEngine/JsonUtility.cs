// Stand-in for Unity's JsonUtility, with Unity's rules: public and [SerializeField] fields (no properties, statics or [NonSerialized]) of primitives, strings, enums (as numbers), [Serializable] classes and structs, lists and arrays; unknown keys are ignored, missing keys keep their defaults; numbers written as strings still bind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json)) return default(T);
			// Malformed text throws System.Text.Json's JsonException, and a top-level array or
			// plain value still gives a result, whereas Unity throws ArgumentException and
			// requires the JSON to be an object.
			using (var doc = JsonDocument.Parse(json)) return (T)Read(doc.RootElement, typeof(T), true);
		}
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var sb = new StringBuilder();
			WriteObject(sb, obj, prettyPrint ? 0 : -1);
			return sb.ToString();
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
			foreach (var t in chain)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Cloner.Serialized(f) && Supported(f.FieldType)) yield return f;
		}

		static Type Element(Type t)
		{
			if (t.IsArray) return t.GetElementType();
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		}

		static bool Supported(Type t)
		{
			var e = Element(t);
			if (e != null) return Element(e) == null && Supported(e);
			return t.IsPrimitive || t == typeof(string) || t.IsEnum || (t.IsDefined(typeof(SerializableAttribute), false) && (t.Assembly != typeof(Object).Assembly || t.IsValueType) && !(t.Namespace ?? "").StartsWith("System"));
		}

		static object Read(JsonElement e, Type t, bool top = false)
		{
			var kind = e.ValueKind;
			var text = kind == JsonValueKind.String ? e.GetString() : kind == JsonValueKind.Null ? null : e.GetRawText();
			if (t == typeof(string)) return text;
			if (t == typeof(bool)) return kind == JsonValueKind.True || (text != null && (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase)));
			if (t.IsEnum)
			{
				long n;
				if (string.IsNullOrEmpty(text)) return Enum.ToObject(t, 0);
				return long.TryParse(text, NumberStyles.Integer, Inv, out n) ? Enum.ToObject(t, n) : Enum.Parse(t, text, true);
			}
			if (t.IsPrimitive)
			{
				if (string.IsNullOrWhiteSpace(text) || kind == JsonValueKind.False) return Activator.CreateInstance(t);
				if (kind == JsonValueKind.True) return Convert.ChangeType(1, t);
				long n;
				return long.TryParse(text, NumberStyles.Integer, Inv, out n) ? Convert.ChangeType(n, t, Inv) : Convert.ChangeType(double.Parse(text, Inv), t, Inv);
			}
			var el = Element(t);
			if (el != null)
			{
				var items = new List<object>();
				if (kind == JsonValueKind.Array) foreach (var item in e.EnumerateArray()) items.Add(Read(item, el));
				if (t.IsArray)
				{
					var array = Array.CreateInstance(el, items.Count);
					for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
					return array;
				}
				var list = (IList)Activator.CreateInstance(t);
				foreach (var item in items) list.Add(item);
				return list;
			}
			if (kind != JsonValueKind.Object) return top || t.IsValueType ? Cloner.New(t) : null;
			var obj = Cloner.New(t);
			foreach (var f in Fields(t))
			{
				JsonElement v;
				if (e.TryGetProperty(f.Name, out v)) f.SetValue(obj, Read(v, f.FieldType));
			}
			return obj;
		}

		static void Line(StringBuilder sb, int indent)
		{
			if (indent >= 0) sb.Append('\n').Append(' ', indent * 4);
		}

		static void WriteObject(StringBuilder sb, object obj, int indent)
		{
			sb.Append('{');
			var first = true;
			foreach (var f in Fields(obj.GetType()))
			{
				if (!first) sb.Append(',');
				first = false;
				Line(sb, indent < 0 ? -1 : indent + 1);
				WriteString(sb, f.Name);
				sb.Append(indent < 0 ? ":" : ": ");
				Write(sb, f.GetValue(obj), f.FieldType, indent < 0 ? -1 : indent + 1);
			}
			if (!first) Line(sb, indent);
			sb.Append('}');
		}

		static void Write(StringBuilder sb, object v, Type t, int indent)
		{
			if (t == typeof(string)) WriteString(sb, (string)v ?? "");
			else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
			else if (t.IsEnum) sb.Append(Convert.ToInt64(v, Inv).ToString(Inv));
			else if (t == typeof(float)) sb.Append(((float)v).ToString("R", Inv));
			else if (t == typeof(double)) sb.Append(((double)v).ToString("R", Inv));
			else if (t.IsPrimitive) sb.Append(Convert.ToString(v, Inv));
			else if (Element(t) != null)
			{
				sb.Append('[');
				var first = true;
				if (v != null)
					foreach (var item in (IEnumerable)v)
					{
						if (!first) sb.Append(',');
						first = false;
						Line(sb, indent < 0 ? -1 : indent + 1);
						Write(sb, item, Element(t), indent < 0 ? -1 : indent + 1);
					}
				if (!first) Line(sb, indent);
				sb.Append(']');
			}
			else WriteObject(sb, v ?? Cloner.New(t), indent);
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (var c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}
