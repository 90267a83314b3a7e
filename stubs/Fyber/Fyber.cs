// Stand-in for the Fyber SDK (FyberPlugin): an ad is always available; a request answers AdAvailable at once, and starting an ad raises AdStarted, then AdFinished with status OK and "CLOSE_FINISHED" (watched to the end).
using System;
using UnityEngine;

namespace FyberPlugin
{
	public enum AdFormat { OFFER_WALL, REWARDED_VIDEO }
	public enum AdStatus { OK }

	public class RequestError
	{
		public string Description { get; internal set; }
	}

	public class AdResult
	{
		public AdFormat AdFormat { get; internal set; }
		public AdStatus Status { get; internal set; }
		public string Message { get; internal set; }
	}

	public class Ad
	{
		public AdFormat AdFormat { get; internal set; }
		public void Start() { FyberCallback.Play(this); }
	}

	public static class FyberCallback
	{
		public static event Action<Ad> AdAvailable;
		public static event Action<AdFormat> AdNotAvailable;
		public static event Action<RequestError> RequestFail;
		public static event Action<Ad> AdStarted;
		public static event Action<AdResult> AdFinished;
		public static event Action<string> NativeError;

		internal static void Offer(AdFormat format)
		{
			Debug.Log("[Fyber] " + format + " available");
			if (AdAvailable != null) AdAvailable(new Ad { AdFormat = format });
		}

		internal static void Play(Ad ad)
		{
			Debug.Log("[Fyber] " + ad.AdFormat + " shown to the end");
			if (AdStarted != null) AdStarted(ad);
			if (AdFinished != null) AdFinished(new AdResult { AdFormat = ad.AdFormat, Status = AdStatus.OK, Message = "CLOSE_FINISHED" });
		}
	}

	public sealed class Fyber
	{
		readonly string appId;
		Fyber(string appId) { this.appId = appId; }

		public static Fyber With(string appId) { return new Fyber(appId); }
		public void Start() { Debug.Log("[Fyber] started for app " + appId); }
	}

	public class VirtualCurrencyRequester
	{
		public static VirtualCurrencyRequester Create() { return new VirtualCurrencyRequester(); }
		public VirtualCurrencyRequester NotifyUserOnReward(bool notifyUser) { return this; }
	}

	public class RewardedVideoRequester
	{
		public static RewardedVideoRequester Create() { return new RewardedVideoRequester(); }
		// No toast is shown and no currency is paid out here, so both settings are taken as given.
		public RewardedVideoRequester NotifyUserOnCompletion(bool notifyUser) { return this; }
		public RewardedVideoRequester WithVirtualCurrencyRequester(VirtualCurrencyRequester requester) { return this; }
		public void Request() { FyberCallback.Offer(AdFormat.REWARDED_VIDEO); }
	}

	public class OfferWallRequester
	{
		public static OfferWallRequester Create() { return new OfferWallRequester(); }
		public void Request() { FyberCallback.Offer(AdFormat.OFFER_WALL); }
	}
}
