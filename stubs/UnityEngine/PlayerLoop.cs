// Stand-in for Unity's player loop (not a Unity API): keeps the scene's objects and runs frames — Start, Update, Tick, coroutines, end-of-frame destruction and time — calling the magic methods found by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		public static float Step = 1f / 30;
		public static bool Quit;
		public static event Action Tick;

		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static GameObject adding;
		internal static int frame;
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> doomed = new List<Object>();
		static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> methods = new Dictionary<Tuple<Type, string, int>, MethodInfo>();
		static bool quitSent;

		public static void RunFrame()
		{
			SceneManager.LoadPending();
			behaviours.RemoveAll(b => b.destroyed);
			for (int pass = 0; pass < 100; pass++)
			{
				var pending = behaviours.FindAll(b => b.live && !b.started);
				if (pending.Count == 0) break;
				foreach (var b in pending)
				{
					if (!b.live || b.started) continue;
					b.started = true;
					var routine = Call(b, "Start") as IEnumerator;
					if (routine != null) Start(b, routine, null);
				}
			}
			// Update is the only per-frame magic method called; Unity also calls FixedUpdate and
			// LateUpdate, which this loop never looks up.
			foreach (var b in behaviours.ToArray()) if (b.live && b.started && b.update != null) Guard(b.update);
			if (Tick != null) foreach (Action a in Tick.GetInvocationList()) Guard(a);
			StepCoroutines(false);
			StepCoroutines(true);
			while (doomed.Count > 0)
			{
				var o = doomed[0];
				doomed.RemoveAt(0);
				Kill(o);
			}
			Input.EndFrame();
			Time.Advance();
			frame++;
			if (Quit && !quitSent) { quitSent = true; Broadcast("OnApplicationQuit"); }
		}

		// Calls a magic method (e.g. OnApplicationPause(true)) on every active behaviour that has it.
		public static void Broadcast(string magicMethod, params object[] args)
		{
			foreach (var b in behaviours.ToArray())
			{
				var m = b.live ? Method(b.GetType(), magicMethod, args.Length) : null;
				if (m != null) Invoke(m, b, args);
			}
		}

		// Destroys every object, DontDestroyOnLoad ones and assets too, drops what was waiting for a tick (requests, animation events; the engine's static ticks stay), and resets time, input and scene (for tests).
		public static void Clear()
		{
			foreach (var r in roots.ToArray()) Kill(r);
			roots.Clear();
			behaviours.Clear();
			coroutines.Clear();
			if (Tick != null) foreach (Action a in Tick.GetInvocationList()) if (a.Target != null) Tick -= a;
			doomed.Clear();
			Resources.Clear();
			Input.EndFrame();
			Time.Reset();
			SceneManager.Reset();
			frame = 0;
			Quit = quitSent = false;
		}

		// Turns a GameObject (e.g. an inspector prefab built by the host) into an asset: outside any scene, no life cycle, not found.
		// Build it inactive or make it an asset before adding components, so that they are not awakened.
		public static void MakeAsset(GameObject go)
		{
			if (go.transform.parent != null) go.transform.SetParent(null, false);
			go.asset = true;
			foreach (var c in go.GetComponentsInChildren<Component>(true))
				if (c.owned != null) foreach (var g in c.owned) g.asset = true;
			Refresh(go);
		}

		internal static void Refresh(GameObject go)
		{
			foreach (var c in go.components.ToArray()) Refresh(c);
			foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
		}

		internal static void Refresh(Component c)
		{
			if (c is Animator && !Active(c)) ((Animator)c).StandInState = null;
			var b = c as MonoBehaviour;
			if (b == null || b.destroyed) return;
			if (Active(b) && !b.awake)
			{
				b.awake = true;
				behaviours.Add(b);
				var m = Method(b.GetType(), "Update", 0);
				if (m != null && m.ReturnType == typeof(void)) b.update = (Action)Delegate.CreateDelegate(typeof(Action), b, m);
				Call(b, "Awake");
			}
			var active = Active(b);
			if (!active && b.awake) Stop(b, r => true);
			var live = active && b.enabled;
			if (live == b.live) return;
			b.live = live;
			Call(b, live ? "OnEnable" : "OnDisable");
		}

		static bool Active(Component c) { return !c.destroyed && !c.dying && c.gameObject.activeInHierarchy && c.gameObject.InScene; }

		internal static void Destroy(Object o) { if (!doomed.Contains(o)) doomed.Add(o); }

		internal static void Kill(Object o)
		{
			if (o.destroyed) return;
			var go = o as GameObject;
			var c = o as Component;
			if (go != null)
			{
				go.dying = true;
				Refresh(go);
				Finish(go);
				var t = go.transform;
				if (t.parentT == null) roots.Remove(go); else t.parentT.children.Remove(t);
			}
			else if (c != null)
			{
				if (c is Transform) return;
				c.dying = true;
				Refresh(c);
				Finish(c);
				c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static void Finish(GameObject go)
		{
			foreach (var c in go.components.ToArray()) Finish(c);
			go.destroyed = true;
			foreach (var child in go.transform.children.ToArray()) Finish(child.gameObject);
		}

		static void Finish(Component c)
		{
			if (c.destroyed) return;
			if (c.awake) Call(c, "OnDestroy");
			c.destroyed = true;
			if (c.owned != null) foreach (var g in c.owned) Kill(g);
		}

		// Objects that survive a scene load: DontDestroyOnLoad roots, assets, and placeholders owned by a surviving component.
		internal static bool Survives(GameObject root)
		{
			return root.dontDestroy || root.asset || (root.owner != null && !root.owner.destroyed && Survives(root.owner.gameObject.Root));
		}

		internal static void UnloadScene()
		{
			foreach (var r in roots.ToArray()) if (!Survives(r)) Kill(r);
		}

		internal static MethodInfo Method(Type type, string name, int argc)
		{
			var key = Tuple.Create(type, name, argc);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (var t = type; t != null && found == null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && (argc < 0 || m.GetParameters().Length == argc)) { found = m; break; }
			return methods[key] = found;
		}

		internal static object Call(Component c, string name)
		{
			var m = Method(c.GetType(), name, 0);
			return m == null ? null : Invoke(m, c, null);
		}

		static object Invoke(MethodInfo m, object target, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return null;
		}

		static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// Coroutines: the first step runs at once; later steps once a frame after Update (WaitForEndOfFrame: at the end of the frame).
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (!Active(owner))
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, name = name };
			c.stack.Push(routine);
			coroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (var c in coroutines) if (c.owner == owner && which(c)) c.done = true;
		}

		static void Resume(Coroutine c)
		{
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.done = true; return; }
				if (c.done) return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) c.done = true;
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				c.wait = y;
				c.yieldFrame = frame;
				if (y is WaitForSeconds) c.resumeAt = Time.now + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			var w = c.wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || c.yieldFrame >= frame) return false;
			if (w is WaitForSeconds) return Time.now >= c.resumeAt - 1e-6;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			// Any other yielded value resumes on the next frame after Update; in Unity some
			// yields, such as WaitForFixedUpdate, wait for other points of the loop instead.
			return true;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (!Active(c.owner)) c.done = true;
				else if (Ready(c, endOfFrame)) Resume(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}
}
