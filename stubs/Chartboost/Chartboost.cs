// Stand-in for the Chartboost SDK (ChartboostSDK): a rewarded video is always cached; showing one (when shouldDisplayRewardedVideo allows it) completes it as watched.
using System;
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		readonly string name;
		CBLocation(string name) { this.name = name; }

		public static readonly CBLocation Default = new CBLocation("Default");
		public static CBLocation locationFromName(string name) { return new CBLocation(name); }
		public override string ToString() { return name; }
	}

	public static class Chartboost
	{
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
		public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;

		public static void cacheRewardedVideo(CBLocation location) { Debug.Log("[Chartboost] rewarded video cached at " + location); }
		public static bool hasRewardedVideo(CBLocation location) { return true; }

		// The reward is the amount set up for the location in the Chartboost dashboard, of which there is none here.
		public static void showRewardedVideo(CBLocation location)
		{
			if (shouldDisplayRewardedVideo != null && !shouldDisplayRewardedVideo(location)) return;
			Debug.Log("[Chartboost] rewarded video watched at " + location);
			if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, 0);
		}
	}
}
