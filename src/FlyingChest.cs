/*
 * A chest that flies a looping path over the scene while an untaken chest exists, plus a generator
 * for new chest contents. OnEnable resets the tween and position, takes the first untaken chest
 * and starts the flight, or destroys the object when none is left. Clicking opens the chest or
 * shows a teaser. Generate gives fixed rewards while fewer than two chests are taken and weighted
 * random ones after that.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

using DG.Tweening;
using SmartLocalization;

public class FlyingChest : Building {
	/// <summary>
	/// 14400 seconds, which is four hours.
	/// </summary>
	public  const int CHEST_REFRESH_TIME = 4 * 60 * 60;
	public  const int CHEST_FLY_START_LEVEL = 3;
	public  const int CHEST_LEVEL = 7;
	public  float FirstFlyTime = 20.0f;
	public  float CycleFlyTime = 20.0f;
	public  List <GameObject> Waypoints;
	private Vector3 _startPosition;
	private UserChest _chest;
	
	public new void Awake () {
		base.Awake ();
		_startPosition = transform.localPosition;
	}
	
	void OnEnable () {
		transform.DOKill();
		transform.localPosition = _startPosition;
		List <UserChest> chests = GameState.Instance.heroChests.list.Where((chest) => chest.is_taken == false).ToList();
		if (chests.Count > 0) {
			_chest = chests [0];
			Vector3[] path = new Vector3[Waypoints.Count];
			for (int i = 0; i < Waypoints.Count; i++)
				path [i] = transform.parent.InverseTransformPoint(Waypoints [i].transform.parent.TransformPoint(Waypoints [i].transform.localPosition));
			animateFly(path, FirstFlyTime);
		} else {
			Destroy(gameObject);
		}
	}
	
	public override void OnClick (bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
		int userLevel = GameState.Instance.getUserLevel();
		// CHEST_LEVEL is required to open; lower levels see the chest teaser, which names that
		// level.
		if (userLevel >= CHEST_LEVEL) {
			// The chest object is destroyed before the window opens, and the window gets the chest
			// picked in OnEnable.
			Destroy(gameObject);
			GameManager.instance.GUI.showWindow("BubbleChest", _chest, () => {});
		} else {
			GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_CHEST, () => {});
		}
	}
	
	/// <summary>
	/// Each lap ends by starting another one with CycleFlyTime, so only the first lap uses
	/// FirstFlyTime and the flight never stops by itself.
	/// </summary>
	private void animateFly(Vector3[] path, float time) {
		transform.DOLocalPath(path, time, PathType.CatmullRom, PathMode.Full3D, 100).SetEase(Ease.Linear).OnComplete(() => {
			animateFly (path, CycleFlyTime);
		});
	}
	
	public static UserChest Generate () {
		int userLevel = GameState.Instance.getUserLevel();
		int chestsTaken = GameState.Instance.heroChests.list.Count(heroChest => heroChest.is_taken);
		if (chestsTaken == 0) {
			return new UserChest() {
				item_id = ItemConfiguration.ITEM_DIAMONDS,
				item_count = 3,
				hard_paid = false,
				is_taken = false,
				is_skipped = false,
				time_created = Helpers.GetCurrentTime(),
				time_opened = -1
			};
		} else if (chestsTaken == 1) {
			return new UserChest() {
				item_id = ItemConfiguration.ITEM_DIAMONDS,
				item_count = 5,
				hard_paid = true,
				is_taken = false,
				is_skipped = false,
				time_created = Helpers.GetCurrentTime(),
				time_opened = -1
			};
		} else {
			// Below level 15 the roll is 0 to 79, which gives diamonds 25%, money 12.5% and a
			// building item 62.5%. From level 15 it is 0 to 99, which gives 20%, 10%, 50% and
			// ingots 20%.
			int rand = UnityEngine.Random.Range(0, userLevel >= 15 ? 100 : 80);
			if (rand < 20) {
				// Random.Range with ints excludes the upper bound, so this gives 4 or 5 diamonds.
				return new UserChest() {
					item_id = ItemConfiguration.ITEM_DIAMONDS,
					item_count = UnityEngine.Random.Range(4, 6),
					hard_paid = false,
					is_taken = false,
					is_skipped = false,
					time_created = Helpers.GetCurrentTime(),
					time_opened = -1
				};
			} else if (rand < 30) {
				return new UserChest() {
					item_id = ItemConfiguration.ITEM_MONEY,
					item_count = GameConfiguration.GetDailyReward(4).item_count,
					hard_paid = false,
					is_taken = false,
					is_skipped = false,
					time_created = Helpers.GetCurrentTime(),
					time_opened = -1
				};
			} else if (rand < 80) {
				int count = GameState.Instance.extensionsHolder.list.Count;
				// Brick, roof tiles and bolts appear three times each, so with only the base
				// twelve entries each of them has a 3 in 12 chance.
				List<int> allBuildingItems = new List<int>() { ItemConfiguration.ITEM_BRICK, ItemConfiguration.ITEM_BRICK, ItemConfiguration.ITEM_BRICK, ItemConfiguration.ITEM_ROOF_TILES, ItemConfiguration.ITEM_ROOF_TILES, ItemConfiguration.ITEM_ROOF_TILES, ItemConfiguration.ITEM_BOLT, ItemConfiguration.ITEM_BOLT, ItemConfiguration.ITEM_BOLT, ItemConfiguration.ITEM_ANGLE_IRON, ItemConfiguration.ITEM_NAILS, ItemConfiguration.ITEM_PAINT };
				// Owning more than five extensions adds three items and level 15 adds two more,
				// which lowers the others' odds: with both, a brick is 3 in 17.
				if (count > 5) {
					allBuildingItems.Add(ItemConfiguration.ITEM_GLOVES);
					allBuildingItems.Add(ItemConfiguration.ITEM_SEKATEORS);
					allBuildingItems.Add(ItemConfiguration.ITEM_GOGGLE);
				}
				if (userLevel >= 15) {
					allBuildingItems.Add(ItemConfiguration.ITEM_MINE_DYNAMITE);
					allBuildingItems.Add(ItemConfiguration.ITEM_MINE_SQUIB);
				}
				return new UserChest() {
					item_id = allBuildingItems[UnityEngine.Random.Range(0, allBuildingItems.Count)],
					item_count = 1,
					hard_paid = false,
					is_taken = false,
					is_skipped = false,
					time_created = Helpers.GetCurrentTime(),
					time_opened = -1
				};
			} else {
				// Only reachable from level 15, when the roll is 80 or higher.
				List<int> allBuildingItems = new List<int>() { ItemConfiguration.ITEM_IRON_INGOT, ItemConfiguration.ITEM_BRONZE_INGOT, ItemConfiguration.ITEM_SILVER_INGOT, ItemConfiguration.ITEM_GOLD_INGOT };
				return new UserChest() {
					item_id = allBuildingItems[UnityEngine.Random.Range(0, allBuildingItems.Count)],
					item_count = 1,
					hard_paid = false,
					is_taken = false,
					is_skipped = false,
					time_created = Helpers.GetCurrentTime(),
					time_opened = -1
				};
			}
		}
	}
}
