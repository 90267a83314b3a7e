// Stand-in for DOTween (DG.Tweening): tweens advance on PlayerLoop.Tick by Time.deltaTime, reach their end value after their duration, then run OnComplete; a sequence runs its parts in order.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public enum Ease { Unset, Linear, InQuad, OutQuad, InCubic, OutCubic }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

	public abstract class Tween
	{
		internal object target;
		internal Ease ease;
		internal TweenCallback onUpdate, onComplete;
		internal bool killed;

		// Advances by dt seconds; gives the time left over once finished (after OnComplete), or -1 while running.
		internal abstract float Step(float dt);

		protected float Finish(float left)
		{
			if (onComplete != null) onComplete();
			return left;
		}

		internal void Kill(bool complete)
		{
			DOTween.active.Remove(this);
			if (complete && !killed) Step(float.PositiveInfinity);
			killed = true;
		}
	}

	public class Tweener : Tween
	{
		readonly float duration;
		readonly Func<Action<float>> start;
		Action<float> apply;
		float elapsed;

		// start reads the start value when the tween first runs and gives the setter for an eased 0..1 position.
		internal Tweener(object target, float duration, Func<Action<float>> start)
		{
			this.target = target;
			this.duration = duration;
			this.start = start;
			DOTween.Add(this);
		}

		internal override float Step(float dt)
		{
			if (apply == null) apply = start();
			elapsed += dt;
			apply(Eased(duration > 0 ? Math.Min(elapsed / duration, 1f) : 1f));
			if (onUpdate != null) onUpdate();
			return elapsed < duration ? -1 : Finish(elapsed - duration);
		}

		float Eased(float t)
		{
			switch (ease)
			{
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return t * (2 - t);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: t = 1 - t; return 1 - t * t * t;
				default: return t;
			}
		}
	}

	public sealed class Sequence : Tween
	{
		internal readonly List<Tween> parts = new List<Tween>();
		int index;

		internal override float Step(float dt)
		{
			for (; index < parts.Count; index++)
			{
				dt = parts[index].Step(dt);
				if (dt < 0) break;
			}
			if (onUpdate != null) onUpdate();
			return dt < 0 ? -1 : Finish(dt);
		}
	}

	public static class DOTween
	{
		internal static readonly List<Tween> active = new List<Tween>();

		static DOTween() { PlayerLoop.Tick += Update; }

		internal static void Add(Tween t) { active.Add(t); }

		static void Update()
		{
			foreach (var t in active.ToArray())
			{
				if (t.killed) continue;
				try
				{
					// A tween whose target was destroyed stops without its callbacks.
					if (t.target is UnityEngine.Object o && o == null || t.Step(Time.deltaTime) >= 0) t.Kill(false);
				}
				catch (Exception e)
				{
					t.Kill(false);
					Debug.LogException(e);
				}
			}
		}

		public static Sequence Sequence()
		{
			var s = new Sequence();
			Add(s);
			return s;
		}

		// Kills the running tweens of this target; complete=true first sets their end values and runs OnComplete.
		public static int Kill(object target, bool complete = false)
		{
			var found = active.FindAll(t => ReferenceEquals(t.target, target));
			foreach (var t in found) t.Kill(complete);
			return found.Count;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

		// The tween leaves the running list and plays after the sequence's earlier parts.
		public static Sequence Append(this Sequence s, Tween t)
		{
			DOTween.active.Remove(t);
			s.parts.Add(t);
			return s;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
		{
			return new Tweener(t, duration, () =>
			{
				var from = t.localPosition;
				return p => t.localPosition = from + (endValue - from) * p;
			});
		}

		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
		{
			return new Tweener(t, duration, () =>
			{
				var from = t.localScale;
				return p => t.localScale = from + (endValue - from) * p;
			});
		}

		public static Tweener DOOrthoSize(this Camera c, float endValue, float duration)
		{
			return new Tweener(c, duration, () =>
			{
				var from = c.orthographicSize;
				return p => c.orthographicSize = from + (endValue - from) * p;
			});
		}

		// Moves from the current position through the waypoints, an equal share of the time for each leg.
		public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			return new Tweener(t, duration, () =>
			{
				var points = new List<Vector3> { t.localPosition };
				points.AddRange(path);
				return p =>
				{
					var x = p * (points.Count - 1);
					var i = Math.Min((int)x, points.Count - 2);
					t.localPosition = points[i] + (points[i + 1] - points[i]) * (x - i);
				};
			});
		}

		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
	}
}
