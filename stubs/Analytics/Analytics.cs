// Stand-in for the analytics SDKs (GameAnalyticsSDK, AppMetrica and AppMetricaPush, Flurry's Analytics namespace): each call writes one line to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAErrorSeverity { Critical }
	public enum GAProgressionStatus { Complete }
	public enum GAResourceFlowType { Source, Sink }

	public static class GameAnalytics
	{
		static void Log(string text) { Debug.Log("[GameAnalytics] " + text); }

		public static void Initialize() { Log("initialized"); }
		public static void NewDesignEvent(string eventName) { Log("design: " + eventName); }
		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) { Log("business: " + amount + " " + currency + ", " + itemType + " " + itemId + ", " + cartType); }
		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) { Log("resource " + flowType + ": " + amount + " " + currency + ", " + itemType + " " + itemId); }
		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) { Log("progression " + progressionStatus + ": " + progression01); }
		public static void NewErrorEvent(GAErrorSeverity severity, string message) { Log("error " + severity + ": " + message); }
	}
}

namespace Analytics
{
	public interface IAnalytics
	{
		void StartSession(string androidApiKey, string iosApiKey);
		void LogUserID(string userId);
		void LogEvent(string eventName, Dictionary<string, string> parameters);
	}

	public sealed class Flurry : IAnalytics
	{
		public static IAnalytics Instance { get; } = new Flurry();

		/// <summary>
		/// Both API keys are ignored and no session begins; the real Flurry SDK starts its session
		/// with the key of the running platform.
		/// </summary>
		public void StartSession(string androidApiKey, string iosApiKey) { Debug.Log("[Flurry] session started"); }
		public void LogUserID(string userId) { Debug.Log("[Flurry] user: " + userId); }
		public void LogEvent(string eventName, Dictionary<string, string> parameters) { Debug.Log("[Flurry] event: " + eventName + AppMetrica.Params(parameters)); }
	}

	public static class FlurryAndroid
	{
		public static void SetLogEnabled(bool enabled) { Debug.Log("[Flurry] log " + (enabled ? "on" : "off")); }
	}
}

public interface IYandexAppMetrica
{
	void ReportEvent(string message, Dictionary<string, object> parameters);
	void ReportError(string condition, string stackTrace);
}

public interface IYandexAppMetricaPush
{
	string Token { get; }
}

public sealed class AppMetrica : IYandexAppMetrica
{
	public static IYandexAppMetrica Instance { get; } = new AppMetrica();

	public void ReportEvent(string message, Dictionary<string, object> parameters) { Debug.Log("[AppMetrica] event: " + message + Params(parameters)); }
	/// <summary>
	/// The stack trace is left out of the log line; the real AppMetrica sends it along with the
	/// error.
	/// </summary>
	public void ReportError(string condition, string stackTrace) { Debug.Log("[AppMetrica] error: " + condition); }

	internal static string Params<T>(IDictionary<string, T> parameters)
	{
		return parameters == null ? "" : " (" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + ")";
	}
}

// No push service is reached here, so there is no device token.
public sealed class AppMetricaPush : IYandexAppMetricaPush
{
	public static IYandexAppMetricaPush Instance { get; } = new AppMetricaPush();
	public string Token { get { return null; } }
}
