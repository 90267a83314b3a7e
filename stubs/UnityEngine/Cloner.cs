// Stand-in for Unity's serialization as Instantiate and the inspector use it (not a Unity API): clones object trees with their serialized fields, and fills the unassigned engine-typed inspector fields of a game component with blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

		internal static object New(Type t)
		{
			return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static bool Serialized(FieldInfo f) { return !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))); }
		internal static bool SerializableData(Type t) { return t.IsDefined(typeof(SerializableAttribute), false) && !IsEngine(t) && !(t.Namespace ?? "").StartsWith("System"); }

		// Classes that Unity serializes by value inside a component: the game's own [Serializable] classes.
		static bool ByValue(Type t)
		{
			return t.IsClass && SerializableData(t);
		}

		internal static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				var copy = original.Copy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var cloner = new Session();
			var root = cloner.Tree(go);
			root.name = go.name + "(Clone)";
			cloner.CopyAll();
			if (parent != null) root.transform.SetParent(parent, false);
			foreach (var r in cloner.roots) { r.asset = false; PlayerLoop.Refresh(r); }
			return (Object)cloner.map[original];
		}

		class Session
		{
			internal readonly Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			internal readonly List<GameObject> roots = new List<GameObject>();
			readonly List<Component> todo = new List<Component>();

			// New objects stay assets (no life cycle) until the whole clone is built.
			internal GameObject Tree(GameObject src)
			{
				var dst = new GameObject(src.name) { tag = src.tag, activeFlag = src.activeFlag, asset = true };
				roots.Add(dst);
				Copy(src, dst);
				return dst;
			}

			void Copy(GameObject src, GameObject dst)
			{
				map[src] = dst;
				map[src.transform] = dst.transform;
				todo.Add(src.transform);
				foreach (var c in src.components)
				{
					if (c is Transform || c.destroyed) continue;
					PlayerLoop.adding = dst;
					var k = (Component)Activator.CreateInstance(c.GetType(), true);
					PlayerLoop.adding = null;
					k.gameObject = dst;
					dst.components.Add(k);
					map[c] = k;
					todo.Add(c);
				}
				foreach (var child in src.transform.children)
				{
					var cd = new GameObject(child.gameObject.name) { tag = child.gameObject.tag, activeFlag = child.gameObject.activeFlag };
					PlayerLoop.roots.Remove(cd);
					cd.transform.parentT = dst.transform;
					dst.transform.children.Add(cd.transform);
					Copy(child.gameObject, cd);
				}
			}

			internal void CopyAll()
			{
				for (int i = 0; i < todo.Count; i++)
				{
					var src = todo[i];
					var engine = IsEngine(src.GetType());
					for (var t = src.GetType(); t != typeof(Component); t = t.BaseType)
						foreach (var f in t.GetFields(Fields))
						{
							if (f.IsDefined(typeof(NonSerializedAttribute)) || !(engine || Serialized(f))) continue;
							object v;
							if (Map(f.GetValue(src), out v)) f.SetValue(map[src], v);
						}
				}
			}

			// False: the value is not serialized by Unity, and the clone keeps what its constructor made.
			bool Map(object v, out object result)
			{
				result = v;
				if (v == null || v is string || v.GetType().IsValueType) return true;
				var o = v as Object;
				if (o != null) { result = MapObject(o); return true; }
				object done;
				if (map.TryGetValue(v, out done)) { result = done; return true; }
				var type = v.GetType();
				var array = v as Array;
				if (array != null)
				{
					var copy = Array.CreateInstance(type.GetElementType(), array.Length);
					map[v] = copy;
					for (int i = 0; i < array.Length; i++) { object e; Map(array.GetValue(i), out e); copy.SetValue(e, i); }
					result = copy;
					return true;
				}
				var unityEvent = v as Events.UnityEventBase;
				if (unityEvent != null)
				{
					// The persistent listeners, pointed at the clone's own objects where they target the cloned tree.
					var copy = (Events.UnityEventBase)Activator.CreateInstance(type);
					foreach (var call in unityEvent.persistent)
						copy.persistent.Add(call.Target is Object ? Delegate.CreateDelegate(call.GetType(), MapObject((Object)call.Target), call.Method) : call);
					result = copy;
					return true;
				}
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					var copy = (IList)Activator.CreateInstance(type);
					map[v] = copy;
					foreach (var item in (IList)v) { object e; Map(item, out e); copy.Add(e); }
					result = copy;
					return true;
				}
				if (!ByValue(type)) return false;
				var obj = New(type);
				map[v] = obj;
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(Fields)) { object e; if (Map(f.GetValue(v), out e)) f.SetValue(obj, e); }
				result = obj;
				return true;
			}

			// References inside the cloned tree point at the clone's own objects; a placeholder owned by a cloned component is cloned too.
			Object MapObject(Object o)
			{
				object found;
				if (map.TryGetValue(o, out found)) return (Object)found;
				var go = o as GameObject ?? (o as Component)?.gameObject;
				if (go == null || go.owner == null || !map.TryGetValue(go.owner, out found)) return o;
				var owner = (Component)found;
				var clone = Tree(go);
				clone.owner = owner;
				(owner.owned ?? (owner.owned = new List<GameObject>())).Add(clone);
				return (Object)map[o];
			}
		}

		// Unity's inspector leaves no engine-typed field empty in a built scene: blank placeholders stand for art and layout.
		// A UnityEvent field gets an event with no listeners; a field of one of the game's [Serializable] classes gets an empty
		// instance, its own fields filled alike (to Unity's depth of 7).
		internal static void FillInspector(Component c) { Fill(c, c, 0); }

		static void Fill(object target, Component owner, int depth)
		{
			for (var t = target.GetType(); t != typeof(object) && !IsEngine(t); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					if (!Serialized(f) || f.IsDefined(typeof(HideInInspector)) || f.GetValue(target) != null) continue;
					var v = Blank(f.FieldType, f.Name, owner, depth);
					if (v != null) f.SetValue(target, v);
				}
		}

		static object Blank(Type type, string name, Component owner, int depth)
		{
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || typeof(Events.UnityEventBase).IsAssignableFrom(type)) return Activator.CreateInstance(type);
			if (ByValue(type))
			{
				if (depth >= 7) return null;
				var data = New(type);
				Fill(data, owner, depth + 1);
				return data;
			}
			if (!IsEngine(type) || !typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
			{
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
				var asset = (Object)Activator.CreateInstance(type, true);
				asset.name = name;
				return asset;
			}
			if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
			var go = new GameObject(name) { owner = owner, asset = owner.gameObject.Root.asset };
			(owner.owned ?? (owner.owned = new List<GameObject>())).Add(go);
			return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
		}
	}
}
