// Stand-in for SimpleJSON: JSON.Parse builds a JSONNode tree (System.Text.Json underneath); a node reads as its value text, and an array node indexes its items.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		readonly List<JSONNode> items = new List<JSONNode>();
		public string Value { get; private set; }

		internal JSONNode(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Array: items.AddRange(e.EnumerateArray().Select(x => new JSONNode(x))); Value = ""; break;
				case JsonValueKind.Object: items.AddRange(e.EnumerateObject().Select(p => new JSONNode(p.Value))); Value = ""; break;
				case JsonValueKind.String: Value = e.GetString(); break;
				default: Value = e.GetRawText(); break;
			}
		}

		// Past the end gives null.
		public JSONNode this[int index] { get { return index >= 0 && index < items.Count ? items[index] : null; } }

		public static implicit operator string(JSONNode node) { return (object)node == null ? null : node.Value; }
	}

	public static class JSON
	{
		public static JSONNode Parse(string json)
		{
			using (var doc = JsonDocument.Parse(json)) return new JSONNode(doc.RootElement);
		}
	}
}
