// Stand-in for the Spine runtime (Spine, Spine.Unity): keeps the animation set on each track; with no animation data each animation lasts one frame step, so a set animation reports Complete after one frame (a looping one at every loop). Skins and poses are not modelled.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
	public class TrackEntry
	{
		internal bool loop;
		internal float time;
		internal bool done;
	}

	public class Skeleton
	{
		internal object owner;
		// Skins, bones and slots are not modelled, so there is no skin to show and no pose to reset.
		public void SetSkin(string skinName) { }
		public void SetToSetupPose() { }
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public event TrackEntryDelegate Complete;
		public float TimeScale { get; set; } = 1;
		internal object owner;
		readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var e = new TrackEntry { loop = loop };
			tracks[trackIndex] = e;
			return e;
		}

		public void ClearTracks() { tracks.Clear(); }
		public void SetEmptyAnimations(float mixDuration) { tracks.Clear(); }

		// Advances the tracks by delta seconds; an animation set by a Complete handler starts counting on the next call.
		public void Update(float delta)
		{
			var length = PlayerLoop.Step;
			foreach (var e in tracks.Values.ToArray())
			{
				if (e.done) continue;
				e.time += delta * TimeScale;
				if (e.time < length) continue;
				e.time -= length;
				e.done = !e.loop;
				if (Complete != null) Complete(e);
			}
		}
	}
}

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		static readonly List<SkeletonRenderer> live = new List<SkeletonRenderer>();
		public float timeScale = 1;
		Spine.AnimationState animationState;
		Skeleton skel;

		static SkeletonRenderer() { PlayerLoop.Tick += Advance; }

		// Made on first use for this very component (a clone made by Instantiate gets its own).
		internal Spine.AnimationState State
		{
			get
			{
				if (animationState == null || animationState.owner != this)
				{
					animationState = new Spine.AnimationState { owner = this };
					live.Add(this);
				}
				return animationState;
			}
		}

		public Skeleton skeleton
		{
			get
			{
				if (skel == null || skel.owner != this) skel = new Skeleton { owner = this };
				return skel;
			}
		}

		// Active skeletons play on; destroyed ones are dropped.
		static void Advance()
		{
			live.RemoveAll(r => r == null);
			foreach (var r in live.ToArray())
			{
				try { if (r.isActiveAndEnabled) r.animationState.Update(Time.deltaTime * r.timeScale); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public Spine.AnimationState state { get { return State; } }
	}

	public class SkeletonGraphic : SkeletonRenderer
	{
		public Spine.AnimationState AnimationState { get { return State; } }
		public Skeleton Skeleton { get { return skeleton; } }
	}
}
