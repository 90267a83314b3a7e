// Stand-in for Unity's assets and rendering/physics components: Sprite, Texture, Material, TextAsset, Resources, renderers, colliders, Physics2D, Camera, Animator (with the clip-end events the host declares), AudioSource, CanvasGroup — plain recorded values.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
	public class Sprite : Object
	{
		/// <summary>
		/// The texture, rect and pivot are ignored here, whereas a Unity sprite keeps them.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
	}
	public class Material : Object
	{
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
	}
	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	// Serves what the host registered; a TextAsset that was not registered is read from StandIn.DataPath.
	public static class Resources
	{
		static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

		public static void Register(string path, Object asset)
		{
			assets.RemoveAll(p => string.Equals(p.Key, path, StringComparison.OrdinalIgnoreCase));
			assets.Add(new KeyValuePair<string, Object>(path, asset));
			var go = asset as GameObject;
			if (go != null) PlayerLoop.MakeAsset(go);
		}
		internal static void Clear() { assets.Clear(); }

		static T As<T>(Object o) where T : Object
		{
			var go = o as GameObject;
			return o as T ?? (go != null && typeof(Component).IsAssignableFrom(typeof(T)) ? (T)(Object)go.Search(typeof(T)) : null);
		}

		public static Object Load(string path) { return Load<Object>(path); }
		public static T Load<T>(string path) where T : Object
		{
			foreach (var p in assets)
			{
				var found = string.Equals(p.Key, path, StringComparison.OrdinalIgnoreCase) ? As<T>(p.Value) : null;
				if (found != null) return found;
			}
			if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
			foreach (var ext in new[] { ".json", ".txt", "" })
			{
				var file = Path.Combine(StandIn.DataPath, path + ext);
				if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var prefix = path.TrimEnd('/') + "/";
			var result = new List<T>();
			foreach (var p in assets)
			{
				var found = path == "" || p.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? As<T>(p.Value) : null;
				if (found != null) result.Add(found);
			}
			return result.ToArray();
		}
	}

	public class Renderer : Component
	{
		Material materialValue;
		/// <summary>
		/// When no material was set, a new blank material is made here; Unity instead clones the
		/// renderer's shared material on first read.
		/// </summary>
		public Material material { get { return materialValue ?? (materialValue = new Material()); } set { materialValue = value; } }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	// Colliders test points against their world bounds (the position of their transform plus their shape).
	public class Collider2D : Behaviour
	{
		protected virtual Bounds Shape { get { return new Bounds(Vector3.zero, Vector3.zero); } }
		/// <summary>
		/// Only the transform's position is added; the scale and rotation that Unity applies are
		/// ignored.
		/// </summary>
		public Bounds bounds { get { var s = Shape; s.center += transform.position; return s; } }
		/// <summary>
		/// The test uses the axis-aligned bounds, so a point inside a polygon's box but outside the
		/// polygon still counts; Unity tests the collider's actual shape.
		/// </summary>
		public bool OverlapPoint(Vector2 point)
		{
			var b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public Vector2 offset { get; set; }
		protected override Bounds Shape { get { return new Bounds(offset, size); } }
	}
	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };
		protected override Bounds Shape
		{
			get
			{
				if (points.Length == 0) return base.Shape;
				Vector2 min = points[0], max = points[0];
				foreach (var p in points) { min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y)); max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y)); }
				return new Bounds((min + max) / 2, max - min);
			}
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics2D
	{
		// Every enabled collider of an active object of the scene whose bounds hold the origin (the direction is not followed).
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
		{
			var hits = new List<RaycastHit2D>();
			foreach (var root in PlayerLoop.roots.ToArray())
				if (root.InScene)
					foreach (var c in root.GetComponentsInChildren<Collider2D>())
						if (c.enabled && c.OverlapPoint(origin)) hits.Add(new RaycastHit2D { collider = c });
			return hits.ToArray();
		}
	}

	// Orthographic: a screen pixel is 2 * orthographicSize / Screen.height world units, the screen centre is the camera's position.
	public class Camera : Behaviour
	{
		static Camera mainCamera;
		public float orthographicSize { get; set; } = 5;
		public static Camera main
		{
			get
			{
				if (mainCamera != null && mainCamera.gameObject.activeInHierarchy && mainCamera.gameObject.InScene && mainCamera.tag == "MainCamera") return mainCamera;
				mainCamera = null;
				foreach (var root in PlayerLoop.roots.ToArray())
					if (root.InScene && mainCamera == null)
						foreach (var c in root.GetComponentsInChildren<Camera>())
							if (c.tag == "MainCamera") { mainCamera = c; break; }
				if (mainCamera == null) mainCamera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
				return mainCamera;
			}
		}
		float Unit { get { return 2 * orthographicSize / Screen.height; } }
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * Unit, c.y + (p.y - Screen.height / 2f) * Unit, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3((p.x - c.x) / Unit + Screen.width / 2f, (p.y - c.y) / Unit + Screen.height / 2f, p.z - c.z);
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public float speed { get; set; } = 1;
		public string StandInState { get; internal set; }
		public void Play(string stateName) { StandInState = stateName; SendEndEvent(stateName); }
		/// <summary>
		/// Only the state name is recorded; no clip runs, and the layer and normalizedTime
		/// arguments are ignored.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime) { StandInState = stateName; SendEndEvent(stateName); }
		public void CrossFade(string stateName, float transitionDuration) { StandInState = stateName; SendEndEvent(stateName); }

		// The animation event that ends a state's clip, as the host declares it: the clip ends on the next frame and the
		// event is sent to the object's scripts, unless the object was switched off (which resets the state) meanwhile.
		readonly Dictionary<string, string> endEvents = new Dictionary<string, string>();
		public void StandInEndEvent(string stateName, string methodName) { endEvents[stateName] = methodName; }
		void SendEndEvent(string stateName)
		{
			string methodName;
			if (!endEvents.TryGetValue(stateName, out methodName)) return;
			Action send = null;
			send = () =>
			{
				PlayerLoop.Tick -= send;
				if (StandInState == stateName && gameObject.activeInHierarchy) gameObject.SendMessage(methodName);
			};
			PlayerLoop.Tick += send;
		}
		public void SetTrigger(string name) { parameters[name] = true; }
		public void ResetTrigger(string name) { parameters[name] = false; }
		/// <summary>
		/// Only bools are stored here, through SetTrigger and ResetTrigger, so this gives 0 for
		/// every name; Unity returns the parameter's value.
		/// </summary>
		public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) && v is float ? (float)v : 0; }
	}

	public class AudioSource : Behaviour
	{
		public bool mute { get; set; }
		// No sound is played here.
		public void Play() { }
		public void Stop() { }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
	}
}
