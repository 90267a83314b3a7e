// Stand-in for Unity's UnityEngine.GameObject: a node of the scene graph with its components, active flag, tag and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true, asset, dontDestroy, dying;
		// The component whose inspector field this placeholder fills (it follows that component's life).
		internal Component owner;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new RectTransform { gameObject = this };
			components.Add(transform);
			PlayerLoop.roots.Add(this);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy { get { return activeFlag && !dying && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		internal GameObject Root { get { var t = transform; while (t.parent != null) t = t.parent; return t.gameObject; } }
		internal bool InScene { get { return !Root.asset && !destroyed; } }

		public void SetActive(bool value)
		{
			if (value == activeFlag) return;
			activeFlag = value;
			PlayerLoop.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			PlayerLoop.adding = this;
			var c = (Component)Activator.CreateInstance(type, true);
			PlayerLoop.adding = null;
			c.gameObject = this;
			components.Add(c);
			if (!Cloner.IsEngine(type)) Cloner.FillInspector(c);
			PlayerLoop.Refresh(c);
			return c;
		}

		// GetComponent adds an engine/SDK component missing from a placeholder or a built object blank; never the game's own.
		static bool Addable(Type t)
		{
			return Cloner.IsEngine(t) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
		}

		// An engine component that GetComponent does not add, because the scene's object had none (declared by the host).
		List<Type> lacks;
		public void StandInLacks(Type type) { (lacks ?? (lacks = new List<Type>())).Add(type); }

		// Calls the method on every script of the object that has it.
		public void SendMessage(string methodName)
		{
			foreach (var c in components.ToArray()) if (c is MonoBehaviour && !c.destroyed) PlayerLoop.Call(c, methodName);
		}

		internal Component Search(Type t)
		{
			foreach (var c in components) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		void Collect<T>(bool inactive, List<T> into)
		{
			if (!inactive && !activeInHierarchy) return;
			foreach (var c in components) if (!c.destroyed && c is T) into.Add((T)(object)c);
			foreach (var child in transform.children) child.gameObject.Collect(inactive, into);
		}

		public Component GetComponent(Type type) { return Search(type) ?? (Addable(type) && !destroyed && (lacks == null || !lacks.Contains(type)) ? AddComponent(type) : null); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(includeInactive, l); return l.ToArray(); }

		// Active objects of the scene only ("/A/B": A is a root; "A/B": A anywhere); a path that was not built gets a blank placeholder, found again afterwards.
		public static GameObject Find(string name)
		{
			var rooted = name.StartsWith("/");
			var path = name.TrimStart('/');
			var slash = path.IndexOf('/');
			var first = slash < 0 ? path : path.Substring(0, slash);
			var rest = slash < 0 ? null : path.Substring(slash + 1);
			GameObject top = null;
			foreach (var root in PlayerLoop.roots.ToArray())
			{
				if (!root.InScene) continue;
				var found = rooted ? (root.activeInHierarchy && root.name == first ? new List<GameObject> { root } : null) : root.FindActive(first, rest == null);
				if (found == null) continue;
				foreach (var go in found)
				{
					if (rest == null) return go;
					var t = go.transform.Search(rest);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					if (top == null) top = go;
				}
			}
			if (top == null) top = new GameObject(first);
			return rest == null ? top : top.transform.Find(rest).gameObject;
		}
		List<GameObject> FindActive(string name, bool one, List<GameObject> into = null)
		{
			if (!activeInHierarchy) return into;
			if (this.name == name) (into = into ?? new List<GameObject>()).Add(this);
			foreach (var child in transform.children)
			{
				if (one && into != null) break;
				into = child.gameObject.FindActive(name, one, into);
			}
			return into;
		}
	}
}
