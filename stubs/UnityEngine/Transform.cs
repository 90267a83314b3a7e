// Stand-in for Unity's Transform, RectTransform and RectTransformUtility: parent/children, paths, plain positions (world = parent's world + local; scale and rotation are not composed).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion rotation { get; set; } = Quaternion.identity;
		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.position + localPosition; }
			set { localPosition = parentT == null ? value : value - parentT.position; }
		}
		public Vector3 TransformPoint(Vector3 p) { return position + p; }
		public Vector3 InverseTransformPoint(Vector3 p) { return p - position; }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT) return;
			var world = position;
			Siblings.Remove(parentT == null ? (object)gameObject : this);
			parentT = p;
			if (p == null) PlayerLoop.roots.Add(gameObject); else p.children.Add(this);
			if (worldPositionStays) position = world;
			PlayerLoop.Refresh(gameObject);
		}
		IList Siblings { get { return parentT == null ? (IList)PlayerLoop.roots : parentT.children; } }
		object Me { get { return parentT == null ? (object)gameObject : this; } }
		public void SetSiblingIndex(int index)
		{
			var list = Siblings;
			list.Remove(Me);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), Me);
		}
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		// Children are searched whether active or not; a part of the path that was not built gets a blank placeholder child.
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				var next = t.Child(part);
				if (next == null)
				{
					// Unity's Find returns null for a path that is not there; this stub builds the
					// missing child instead.
					next = new GameObject(part).transform;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t;
		}
		internal Transform Search(string path)
		{
			var t = this;
			foreach (var part in path.Split('/')) if ((t = t.Child(part)) == null) return null;
			return t;
		}
		Transform Child(string name)
		{
			foreach (var c in children) if (c.gameObject.name == name && !c.gameObject.destroyed) return c;
			return null;
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Edge { Left, Right, Top, Bottom }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Taken straight as the local position, with no anchors involved; Unity measures
		/// anchoredPosition from the anchor reference point.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Rect rect { get { var s = sizeDelta; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
		public void GetLocalCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin);
			corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax);
			corners[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
		}
		// Places the rectangle at an inset from one edge of the parent's rectangle, with the given size along that axis.
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			var p = parent as RectTransform;
			var pr = p != null ? p.rect : new Rect(0, 0, 0, 0);
			var lp = localPosition;
			if (edge == Edge.Left || edge == Edge.Right)
			{
				sizeDelta = new Vector2(size, sizeDelta.y);
				// Only size and local position change; Unity also moves the anchors onto that
				// edge.
				lp.x = edge == Edge.Left ? pr.xMin + inset + size * pivot.x : pr.xMax - inset - size * (1 - pivot.x);
			}
			else
			{
				sizeDelta = new Vector2(sizeDelta.x, size);
				lp.y = edge == Edge.Bottom ? pr.yMin + inset + size * pivot.y : pr.yMax - inset - size * (1 - pivot.y);
			}
			localPosition = lp;
		}
	}

	public static class RectTransformUtility
	{
		static Vector3 World(Vector3 screen, Camera cam) { return cam == null ? screen : cam.ScreenToWorldPoint(screen); }
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(World(screenPoint, cam));
			// Always true here; Unity returns false when the screen point cannot reach the
			// rectangle's plane.
			return true;
		}
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = World(screenPoint, cam);
			worldPoint.z = rect.position.z;
			return true;
		}
	}
}
