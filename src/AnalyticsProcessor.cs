/*
 * Forwards game events to Flurry, Facebook app events, GameAnalytics and AppMetrica through static
 * methods. Each Track method sends one game action to some or all of those services. Calls to
 * Flurry and Facebook go through SendFlurryAndFBEvent, which adds a snapshot of the player's
 * progress and balances, read from GameState.Instance, to every such event. InitFlurry opens the
 * Flurry session and sets the user id from the device identifier. No state is kept between calls
 * apart from the key constant.
 */
using System.Collections.Generic;
using Facebook.Unity;
using GameAnalyticsSDK;
using UnityEngine;
using Analytics;

public class AnalyticsProcessor
{
	/// <summary>
	/// Passed as both arguments of StartSession in InitFlurry.
	/// </summary>
	private const string FLURRY_API_KEY = "YOUR_FLURRY_API_KEY";

	public AnalyticsProcessor ()
	{
	}

	/// <summary>
	/// Enables Android Flurry logging, opens the session with the key, then tags the session with
	/// DeviceIdentifier.DeviceId.
	/// </summary>
	public static void InitFlurry ()
	{
		FlurryAndroid.SetLogEnabled (true);
		Flurry.Instance.StartSession (FLURRY_API_KEY, FLURRY_API_KEY);
		Flurry.Instance.LogUserID (DeviceIdentifier.DeviceId);
	}

	/// <summary>
	/// Builds eight base parameters from GameState and then merges any extra ones with
	/// Utilities.AddAllKVPFrom, so extras are added after the base keys. The same dictionary goes
	/// to Flurry and, copied, to Facebook, so both services get identical parameters.
	/// </summary>
	public static void SendFlurryAndFBEvent (string eventName, Dictionary<string, string> _addParams = null)
	{ 
		Dictionary<string, string> _params = new Dictionary<string, string> ();

		_params.Add ("level_num", GameState.Instance.getUserLevel (-1).ToString ());
		_params.Add ("tasks_finished_num", GameState.Instance.OrdersCompleteCount.ToString ());
		_params.Add ("boats_sent_num", GameState.Instance.BoatsSendCount.ToString ());
		_params.Add ("fields_num", GameState.Instance.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_PLANT).Count.ToString ());
		// bool.ToString gives "True" or "False"; a PaySum of 0 gives "False".
		_params.Add ("is_paid", (GameState.Instance.PaySum > 0).ToString ());
		_params.Add ("crystals_balance", GameState.Instance.getItemCount (ItemConfiguration.ITEM_DIAMONDS).ToString ());
		_params.Add ("coin_balance", GameState.Instance.getItemCount (ItemConfiguration.ITEM_MONEY).ToString ());
		_params.Add ("task_skipped_num", GameState.Instance.OrdersCanceledCount.ToString ());

		if (_addParams != null) {
			Utilities.AddAllKVPFrom (_params, _addParams);
		}

		Flurry.Instance.LogEvent (eventName, _params);


		// FB.LogAppEvent takes object values, so the string parameters are copied into a new
		// dictionary.
		var parameters = new Dictionary<string, object> ();
		foreach (KeyValuePair<string, string> entry in _params) {
			parameters.Add (entry.Key, entry.Value);
		}

		// The valueToSum argument is 0, so only the event and its parameters count.
		FB.LogAppEvent (eventName, 0f, parameters);
	}

	public static void ReportError (string error, string stackTrace)
	{
		// GameAnalytics gets only the stack trace at Critical severity, while AppMetrica gets both
		// the message and the stack trace.
		GameAnalytics.NewErrorEvent (GAErrorSeverity.Critical, stackTrace);
		AppMetrica.Instance.ReportError (error, stackTrace);
	}

	/// <summary>
	/// Sends one purchase to three destinations; purchaise_num reads PayCount at call time, so
	/// whether it counts this purchase depends on when callers update GameState.
	/// </summary>
	public static void TrackPurchase (string currency, int amount, string itemType, string source, string packId)
	{
		// In GameAnalytics argument order, packId fills the item id and source fills the cart
		// type.
		GameAnalytics.NewBusinessEvent (currency, amount, itemType, packId, source);
		AppMetrica.Instance.ReportEvent ("Purchase", new Dictionary<string, object> (){ 
			{ "source", source }, 
			{ "currency", currency }, 
			{ "amount", amount }, 
			{ "packId", packId }
		});

		SendFlurryAndFBEvent ("purchaise", new Dictionary<string, string> () { {
				"purchaise_name",
				packId
			}, {
				"purchaise_num",
				GameState.Instance.PayCount.ToString ()
			}
		});
	}

	/// <summary>
	/// Reports the level below the current one as completed: if getUserLevel returns 5, the
	/// progression is "Level_4" and AppMetrica gets level 4.
	/// </summary>
	public static void TrackLevelUp ()
	{
		// Logs one unit of the "Level" resource gained from "LevelUpWindow".
		GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "Level", 1, "LevelUpWindow", "0");
		GameAnalytics.NewProgressionEvent (GAProgressionStatus.Complete, "Level_" + (GameState.Instance.getUserLevel (-1) - 1));
		AppMetrica.Instance.ReportEvent ("LevelUp", new Dictionary<string,object> (){ { "level", GameState.Instance.getUserLevel (-1) - 1 } });
		SendFlurryAndFBEvent ("level_up");
	}

	public static void TrackResourceIncrease (int itemId, int amount, string source, int sourceId)
	{
		// The GameAnalytics event is sent only when the item's image has an entry in
		// CustomGAVariables.ResourceTypes, which maps it to the resource name; AppMetrica is told
		// in every case.
		if (CustomGAVariables.ResourceTypes.ContainsKey (GameConfiguration.GetItem (itemId).image)) {
			GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, CustomGAVariables.ResourceTypes [GameConfiguration.GetItem (itemId).image], amount, source, "0");
		}
		AppMetrica.Instance.ReportEvent ("GotItem", new Dictionary<string,object> (){ 
			{ "item_id", itemId }, 
			{ "item_count", amount }, 
			{ "source", source }, 
			{ "sourceId", sourceId }
		});
	}

	public static void TrackResourceDecrease (int itemId, int amount, string source, string sourceId)
	{
		if (CustomGAVariables.ResourceTypes.ContainsKey (GameConfiguration.GetItem (itemId).image)) {
			// "Trash" and "Extension" become "Unknown" only inside this branch. Because source is
			// reassigned, AppMetrica's LostItem then also gets "Unknown"; unmapped items keep
			// their original source.
			switch (source) {
			case "Trash":
			case "Extension":
				source = "Unknown";
				break;
			}

			GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, CustomGAVariables.ResourceTypes [GameConfiguration.GetItem (itemId).image], amount, source, sourceId);
		}
		AppMetrica.Instance.ReportEvent ("LostItem", new Dictionary<string,object> (){ 
			{ "item_id", itemId }, 
			{ "item_count", amount }, 
			{ "source", source }, 
			{ "sourceId", sourceId }
		});
	}

	public static void TrackOrderSend (int orderPattern, int orderId)
	{
		// Pattern 3 and order 17 give the design id "OrderSend:3:17".
		GameAnalytics.NewDesignEvent ("OrderSend:" + orderPattern + ":" + orderId);
		AppMetrica.Instance.ReportEvent ("SendOrder", new Dictionary<string,object> (){ 
			{ "orderPattern", orderPattern }, 
			{ "orderId", orderId }
		});

		// Appending string.Empty leaves the ToString result unchanged.
		SendFlurryAndFBEvent ("order_completed", new Dictionary<string, string> () { {
				"order_class",
				orderPattern.ToString () + string.Empty
			}
		});
	}

	public static void TrackOrderCanceled (int orderPattern, int orderId)
	{
		GameAnalytics.NewDesignEvent ("OrderCanceled:" + orderPattern + ":" + orderId);
		AppMetrica.Instance.ReportEvent ("OrderCanceled", new Dictionary<string,object> (){
			{ "orderPattern", orderPattern }, 
			{ "orderId", orderId }
		});

		SendFlurryAndFBEvent ("order_canceled", new Dictionary<string, string> () { {
				"order_class",
				orderPattern.ToString () + string.Empty
			}
		});
	}

	public static void TrackBoatSend (int typeBoat)
	{
		SendFlurryAndFBEvent ("boat_sent", new Dictionary<string, string> () { { "type_boat", typeBoat.ToString () + string.Empty } });
	}

	public static void TrackAnimalBuy (int animalType, int animalNum)
	{
		SendFlurryAndFBEvent ("animal_buy", new Dictionary<string,string> () { { "animal_type", animalType.ToString () }, { "animal_num", animalNum.ToString () } });
	}

	public static void TrackBuildingStart (int buildType)
	{
		SendFlurryAndFBEvent ("building_start", new Dictionary<string,string> () { { "build_type", buildType.ToString () } });
	}

	public static void TrackBuildingBuilt (int buildType)
	{
		SendFlurryAndFBEvent ("building_built", new Dictionary<string,string> () { { "build_type", buildType.ToString () } });
	}

	public static void TrackBuildingUpgrade (int buildType, int numSlots)
	{
		SendFlurryAndFBEvent ("building_upgrade", new Dictionary<string,string> () { { "build_type", buildType.ToString () }, { "num_slots", numSlots.ToString () } });
	}

	public static void TrackExpansionBuy ()
	{
		// The expansion count is read when the call is made.
		SendFlurryAndFBEvent ("expansion_buy", new Dictionary<string,string> () { { "num_expansions", GameState.Instance.GetUserExtensionsReadyCount ().ToString () } });
	}

	public static void TrackSocialLogin (string socialType)
	{
		SendFlurryAndFBEvent ("social", new Dictionary<string, string> () { { "social_type", socialType } });
	}

	public static void TrackTutorialCompletion (string tutorialName)
	{
		// The tutorial name serves as the progression id and as Flurry/Facebook's step_number.
		GameAnalytics.NewProgressionEvent (GAProgressionStatus.Complete, tutorialName);
		AppMetrica.Instance.ReportEvent ("CompleteTutorial", new Dictionary<string,object> (){ { "name", tutorialName } });
		SendFlurryAndFBEvent ("tutorial", new Dictionary<string,string> () { { "step_number", tutorialName } });
	}

	public static void TrackBuildingClick (int buildingId)
	{
		GameAnalytics.NewDesignEvent ("BuildingClick:" + buildingId);
		AppMetrica.Instance.ReportEvent ("BuildingClick", new Dictionary<string,object> (){ { "id", buildingId } });
	}

	public static void TrackAnimalClick (int animalId)
	{
		GameAnalytics.NewDesignEvent ("AnimalClick:" + animalId);
		AppMetrica.Instance.ReportEvent ("AnimalClick", new Dictionary<string,object> (){ { "id", animalId } });
	}

	public static void TrackExtensionClick (int extensionId)
	{
		GameAnalytics.NewDesignEvent ("ExtensionClick:" + extensionId);
		AppMetrica.Instance.ReportEvent ("ExtensionClick", new Dictionary<string,object> (){ { "id", extensionId } });
	}

	public static void TrackGUIElementClick (string elementName)
	{
		GameAnalytics.NewDesignEvent ("ButtonClick:" + elementName);
		AppMetrica.Instance.ReportEvent ("ButtonClick", new Dictionary<string,object> (){ { "element", elementName } });
	}

	/// <summary>
	/// Every window open goes to GameAnalytics and AppMetrica; a shop_visit event with subname as
	/// currency_type is added only when subname is not null.
	/// </summary>
	public static void TrackWindowOpen (string windowName, string subname = null)
	{
		GameAnalytics.NewDesignEvent ("WindowOpen:" + windowName);
		AppMetrica.Instance.ReportEvent ("WindowOpen", new Dictionary<string,object> (){ { "name", windowName } });

		if (subname != null) {
			SendFlurryAndFBEvent ("shop_visit", new Dictionary<string,string> () { { "currency_type", subname } });
		}
	}

	public static void TrackWindowClose (string windowName)
	{
		GameAnalytics.NewDesignEvent ("WindowClose:" + windowName);
		AppMetrica.Instance.ReportEvent ("WindowClose", new Dictionary<string,object> (){ { "name", windowName } });
	}
}
