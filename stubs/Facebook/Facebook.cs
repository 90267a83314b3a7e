// Stand-in for the Facebook SDK (Facebook.Unity): Init succeeds; a login signs in the user id named by the GAME_FB_USER setting (cancelled when unset); Graph calls answer from that user and the friend ids in GAME_FB_FRIENDS; app events, invites and requests are written to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public enum HttpMethod { GET, POST }

	/// <summary>
	/// Results here carry only RawResult, unlike the Facebook SDK, whose results also expose Error,
	/// Cancelled and a parsed ResultDictionary.
	/// </summary>
	public interface IResult
	{
		string RawResult { get; }
	}
	public interface IGraphResult : IResult { }
	public interface ILoginResult : IResult { }
	public interface IAppRequestResult : IResult { }

	class Result : IGraphResult, ILoginResult, IAppRequestResult
	{
		public string RawResult { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; private set; }
		internal AccessToken(string userId) { UserId = userId; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			// onHideUnity is never called here, unlike the Facebook SDK, which calls it when its
			// own dialogs hide or show the game.
			IsInitialized = true;
			Debug.Log("[Facebook] initialized");
			if (onInitComplete != null) onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var user = StandIn.Setting("GAME_FB_USER", null);
			if (user != null) AccessToken.CurrentAccessToken = new AccessToken(user);
			Debug.Log(user == null ? "[Facebook] login cancelled" : "[Facebook] logged in as " + user);
			callback(user == null
				? new Result { RawResult = "{\"cancelled\":true}" }
				: new Result { RawResult = "{\"user_id\":\"" + user + "\"}" });
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			Debug.Log("[Facebook] logged out");
		}

		// Answers "/me/friends", "/?ids=a,b&fields=..." and "/me..." for the signed-in user.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
		{
			var user = AccessToken.CurrentAccessToken;
			var body = user == null ? null
				: query.StartsWith("/me/friends") ? "{\"data\":[" + string.Join(",", Friends().Select(id => "{\"id\":\"" + id + "\",\"name\":\"Player " + id + "\"}")) + "]}"
				: query.StartsWith("/?ids=") ? "{" + string.Join(",", query.Substring(6).Split('&')[0].Split(',').Select(id => "\"" + id + "\":" + Profile(id))) + "}"
				: query.StartsWith("/me") ? Profile(user.UserId)
				: null;
			Debug.Log("[Facebook] graph " + method + " " + query + (body == null ? ": refused" : ""));
			callback(body == null ? new Result { RawResult = "{\"error\":{\"message\":\"not answered\"}}" } : new Result { RawResult = body });
		}

		static IEnumerable<string> Friends() { return StandIn.Setting("GAME_FB_FRIENDS", "").Split(',').Select(id => id.Trim()).Where(id => id != ""); }

		static string Profile(string id)
		{
			return "{\"id\":\"" + id + "\",\"first_name\":\"Player " + id + "\",\"name\":\"Player " + id + "\",\"picture\":{\"data\":{\"url\":\"local://" + id + ".png\"}}}";
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			// No request is sent and no one answers it, so the result lists only the ids the call named.
			Debug.Log("[Facebook] app request: " + message);
			callback(new Result { RawResult = "{\"to\":[" + string.Join(",", (to ?? Enumerable.Empty<string>()).Select(id => "\"" + id + "\"")) + "]}" });
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("[Facebook] app event: " + logEvent + " " + valueToSum + (parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
		}
	}

	public static class Utilities
	{
		public static void AddAllKVPFrom<T1, T2>(this IDictionary<T1, T2> dest, IDictionary<T1, T2> source)
		{
			foreach (var p in source) dest[p.Key] = p.Value;
		}
	}
}
