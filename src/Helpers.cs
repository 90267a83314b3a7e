using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Shared helpers: clock, prices, weighted picks, reflection over configuration rows, GUI and iso conversions.
public static class Helpers
{
	// Building type numbers (BuildingConfiguration.type); LevelUpWindow also compares the last three with group_type.
	public enum BuildingType
	{
		BUILDING_HOME = 1,
		BUILDING_THEATER = 3,
		BUILDING_ANIMAL = 5,
		BUILDING_FOR_ANIMALS = 5,
		BUILDING_HOTEL = 6,
		BUILDING_SLOT_TASK = 7
	}

	// Unix time in seconds, from the real clock.
	public static int GetCurrentTime()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public static long GetCurrentTimeInMilliseconds()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	// A local date and time as unix seconds, e.g. today's local midnight.
	public static int LocalTimeToUnixTime(DateTime localTime)
	{
		return (int)new DateTimeOffset(localTime).ToUnixTimeSeconds();
	}

	// 3725 gives "01:02:05"; hours run past 24 and a time already passed shows zero.
	public static string SecondsToHHMMSS(int seconds)
	{
		var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
		return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
	}

	// Crystals to finish early: the price of the speed_ups row with the highest min_sec not above the
	// seconds left, so the last row holds beyond its max_sec; nothing is left to pay below the first row.
	public static int GetSpeedUpCost(int secondsLeft)
	{
		var row = GameConfiguration.speedUpConfiguration.list.Where(speedUp => speedUp.min_sec <= secondsLeft).OrderBy(speedUp => speedUp.min_sec).LastOrDefault();
		return row == null ? 0 : row.cost;
	}

	// A crystal amount as a cost list of item 3.
	public static List<UserItem> CrystalsToCost(int crystals)
	{
		return new List<UserItem> { new UserItem(ItemConfiguration.ITEM_DIAMONDS, crystals) };
	}

	// Crystal value of the items together, rounded up: coins at the level's hc_to_sc coins a crystal,
	// any other item at its buy_price in crystals.
	public static int GetItemsCost(List<UserItem> items)
	{
		float coinsPerCrystal = LevelConfiguration.getCurrentLevelConfiguration().hc_to_sc;
		return Mathf.CeilToInt(items.Sum(item => item.item_id == ItemConfiguration.ITEM_MONEY
			? item.item_count / coinsPerCrystal
			: item.item_count * GameConfiguration.GetItem(item.item_id).buy_price));
	}

	// Picks an item with a chance proportional to its weight; null when no item weighs anything.
	public static T GetRandomByWeight<T>(List<T> items) where T : WeightedItem
	{
		float roll = UnityEngine.Random.Range(0f, items.Sum(item => Math.Max(0f, item.weight)));
		foreach (var item in items)
			if (item.weight > 0 && (roll -= item.weight) <= 0)
				return item;
		return null;
	}

	// Picks a key with a chance proportional to its weight; the default key when none weighs anything.
	public static TKey GetRandomByWeight<TKey, TWeight>(Dictionary<TKey, TWeight> weights)
	{
		float roll = UnityEngine.Random.Range(0f, weights.Values.Sum(weight => Math.Max(0f, Convert.ToSingle(weight))));
		foreach (var pair in weights)
		{
			float weight = Convert.ToSingle(pair.Value);
			if (weight > 0 && (roll -= weight) <= 0)
				return pair.Key;
		}
		return default(TKey);
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}

	// Rows whose public int field fieldName equals value, e.g. every order cost row with order_id 5.
	public static List<T> GetAllItemsWithFieldValueFromList<T>(List<T> list, string fieldName, int value)
	{
		var field = typeof(T).GetField(fieldName);
		return list.Where(row => Convert.ToInt32(field.GetValue(row)) == value).ToList();
	}

	public static int GetMaxFieldValueFromList<T>(List<T> list, string fieldName)
	{
		var field = typeof(T).GetField(fieldName);
		return list.Max(row => Convert.ToInt32(field.GetValue(row)));
	}

	// The first valuable item (id of at least MINIMUM_VALUABLE_ITEM) among the rewards.
	public static int GetValuableItemId(List<TreeRewardConfiguration> rewards)
	{
		return rewards.First(reward => ItemConfiguration.isValuable(reward.item_id)).item_id;
	}

	// The 1-based hero of the first hero reputation item (ids 10 to 99) in the results: item 10 is hero 1.
	public static int GetHeroId(List<UserOrderResult> results)
	{
		return results.First(result => ItemConfiguration.isHeroReputation(result.item_id)).item_id - ItemConfiguration.ITEM_MIN_HERO_ID + 1;
	}

	// Depth first through the whole hierarchy below parent; Transform.Find answers when no descendant has the name.
	public static GameObject getChildByName(GameObject parent, string name)
	{
		return FindDescendant(parent.transform, name) ?? parent.transform.Find(name).gameObject;
	}

	static GameObject FindDescendant(Transform parent, string name)
	{
		foreach (Transform child in parent)
		{
			if (child.name == name)
				return child.gameObject;
			var found = FindDescendant(child, name);
			if (found != null)
				return found;
		}
		return null;
	}

	// Destroys the active children and keeps the inactive ones, which are the hidden templates.
	public static void RemoveAllInactiveChildren(GameObject parent)
	{
		foreach (Transform child in parent.transform)
			if (child.gameObject.activeSelf)
				UnityEngine.Object.Destroy(child.gameObject);
	}

	// True when the object or one of its parents has a name containing part.
	public static bool HasParentWithNameWhichContains(GameObject gameObject, string part)
	{
		for (var transform = gameObject.transform; transform != null; transform = transform.parent)
			if (transform.name.Contains(part))
				return true;
		return false;
	}

	// True when any touch is inside the element's rectangle.
	public static bool CheckIfGUIElementTouched(GameObject element)
	{
		for (int i = 0; i < Input.touchCount; i++)
			if (IsInside(element, Input.GetTouch(i).position))
				return true;
		return false;
	}

	// True when the first touch is inside the element's rectangle.
	public static bool CheckIfGUIElementTouchedFirst(GameObject element)
	{
		return Input.touchCount > 0 && IsInside(element, Input.GetTouch(0).position);
	}

	static bool IsInside(GameObject element, Vector2 screenPoint)
	{
		var rectTransform = element.transform as RectTransform;
		Vector2 localPoint;
		return RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, Camera.main, out localPoint)
			&& rectTransform.rect.Contains(localPoint);
	}

	// A point given in the local space of one transform, expressed in the local space of another object.
	public static Vector2 ConvertLocalGUIPointInObjectToOtherObject(Transform space, Vector3 localPoint, GameObject other)
	{
		return other.transform.InverseTransformPoint(space.TransformPoint(localPoint));
	}

	// The iso cell under a world point on the map (the grid layer's plane).
	public static Vector2 WorldToIso(Vector3 worldPoint)
	{
		return Grid.scrToIso(GameManager.instance.background.gridLayer.transform.InverseTransformPoint(worldPoint));
	}

	public static bool CoordsAreEqueal(float a, float b)
	{
		return Mathf.Abs(a - b) < 0.01f;
	}

	public static bool Vector2Equal(Vector3 a, Vector2 b)
	{
		return CoordsAreEqueal(a.x, b.x) && CoordsAreEqueal(a.y, b.y);
	}

	public static Color RedColor()
	{
		return new Color(1f, 0f, 0f);
	}

	public static void SetColor(Renderer renderer, Color color)
	{
		renderer.material.color = color;
	}

	// Also called as renderer.SetAlpha(alpha).
	public static void SetAlpha(this Renderer renderer, float alpha)
	{
		var color = renderer.material.color;
		color.a = alpha;
		renderer.material.color = color;
	}
}
