/*
 * Spawns reward icons on the GUI for a list of item-count entries and flies each one from a source
 * transform to the on-screen element that matches its item kind. AnimateIcons creates each icon
 * from the "FlyingIcon" resource, fills in its label and sprite, and stores the item id and count
 * on the icon's own component. It then starts DoAnimation with the entry's list index, so icons
 * leave one after another. Each tween's completion callback notifies other GUI parts and destroys
 * the icon.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FlyingIcon : MonoBehaviour
{
	/// <summary>
	/// Seconds between successive icons: the icon at list index n waits 0.6 × n before moving, so
	/// index 2 starts after 1.2 s.
	/// </summary>
	public const float ANIMATION_DELAY = 0.6f;

	/// <summary>
	/// Set by AnimateIcons before the coroutine starts, and read by DoAnimation to choose the
	/// flight target and the completion work.
	/// </summary>
	private int _itemId;
	private int _itemCount;

	
	public static void AnimateIcons<T>(List<T> items, Transform initiatorTransform)
	{
		int itemNumber = 0;
		foreach (T item in items)
		{
			// Each element is treated as an ItemWithCount, whatever T is.
			ItemWithCount itemEntry = item as ItemWithCount;
			GameObject flyingIcon = Instantiate(Resources.Load("FlyingIcon")) as GameObject;
			
			flyingIcon.transform.SetParent (GameManager.instance.GUI.transform, false);
			// Converts the initiator's local position from its parent's space into the GUI's
			// space, so the icon appears over the initiator.
			flyingIcon.transform.localPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(initiatorTransform.parent, initiatorTransform.localPosition, GameManager.instance.GUI.gameObject);
			flyingIcon.transform.Find ("Text").GetComponent<Text> ().text = "+" + itemEntry.item_count;
			
			flyingIcon.GetComponent<Image> ().sprite = GameManager.instance.icons [GameConfiguration.GetItem (itemEntry.item_id).iconName];
			// The id and count must be stored before StartCoroutine, because DoAnimation reads
			// them once its wait ends.
			flyingIcon.GetComponent<FlyingIcon> ()._itemId = itemEntry.item_id;
			flyingIcon.GetComponent<FlyingIcon> ()._itemCount = itemEntry.item_count;
			flyingIcon.GetComponent<FlyingIcon> ().StartCoroutine ("DoAnimation",itemNumber);
			
			// Icons at or above MINIMUM_VALUABLE_ITEM are registered with FlyStorage. Hero ids,
			// checked inclusively, hide the count label and open the diary on hero index id −
			// ITEM_MIN_HERO_ID + 1, so the lowest hero id maps to 1. The second argument is
			// getItemCount minus the gained amount: if it returns 5 and item_count is 2, it passes
			// 3.
			if(itemEntry.item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
			{
				GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().AddIcon(flyingIcon, itemEntry.item_id, itemEntry.item_count);
			}
			else if (itemEntry.item_id >= ItemConfiguration.ITEM_MIN_HERO_ID && itemEntry.item_id <= ItemConfiguration.ITEM_MAX_HERO_ID) {
				flyingIcon.transform.Find ("Text").gameObject.SetActive (false);
				GameManager.instance.GUI.ShowDiaryHero (itemEntry.item_id - ItemConfiguration.ITEM_MIN_HERO_ID + 1, GameState.Instance.getItemCount (itemEntry.item_id, false) - itemEntry.item_count);
			}
			itemNumber++;
		}
	}
	
	public IEnumerator DoAnimation(int iconQueuePosition)
	{
		// Staggers the launch by list position: the first icon waits zero seconds and each later
		// one waits 0.6 s more.
		yield return new WaitForSeconds(ANIMATION_DELAY * iconQueuePosition);
		// Target by item id: experience flies to the exp bar, money to the coins counter, diamonds
		// to the crystals counter, hero ids to the diary button, and anything else to the service
		// buttons.
		if(this._itemId == ItemConfiguration.ITEM_EXP)
		{
			SoundPlayer.instance.PlayStarSound ();
			Transform expProgress = GameManager.instance.GUI.transform.Find("NormalMode/ExpProgress/Image");
			Vector2 finalPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(expProgress.parent, expProgress.localPosition, GameManager.instance.GUI.gameObject);
			Vector3[] path = new Vector3[2];
			// The path has two points, a waypoint offset from the current position and then the
			// target, joined by a Catmull-Rom curve. The offset is (+50, +100) here, (−50, +100)
			// for money and diamonds, (−50, −100) for heroes and (+50, +100) for the fallback.
			path[0] = new Vector3(transform.localPosition.x + 50, transform.localPosition.y + 100, 0);
			path[1] = new Vector3(finalPosition.x, finalPosition.y, 0);
			// Each flight takes 1.2 s and uses InCubic easing, so it starts slowly and speeds up
			// toward the target. The last argument is the curve's path resolution.
			transform.DOLocalPath(path, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D, 100)
				.SetEase(Ease.InCubic).OnComplete( ()=> 
				{
					// The exp bar is updated with the gained count only when the icon lands, not
					// when it spawns.
					GameManager.instance.GUI.UpdateExpBar(false, this._itemCount);
					// Every branch repeats this completion logic. Valuable items tell FlyStorage
					// before the object is destroyed, matching their registration in AnimateIcons,
					// and hero ids play the reputation animation for the same 1-based hero index.
					if(this._itemId >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
					{
						GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().BeforeDestroy(gameObject);
					}
					else if (this._itemId >= ItemConfiguration.ITEM_MIN_HERO_ID && this._itemId <= ItemConfiguration.ITEM_MAX_HERO_ID)
						GameManager.instance.GUI.AnimateHeroReputation (this._itemId - ItemConfiguration.ITEM_MIN_HERO_ID + 1);
					Destroy(gameObject);
				});
		}
		else if(this._itemId == ItemConfiguration.ITEM_MONEY)
		{
			Transform coinsCounter = GameManager.instance.GUI.transform.Find("NormalMode/CoinsCounter/Image");
			Vector2 finalPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(coinsCounter.parent, coinsCounter.localPosition, GameManager.instance.GUI.gameObject);
			Vector3[] path = new Vector3[2];
			path[0] = new Vector3(transform.localPosition.x - 50, transform.localPosition.y + 100, 0);
			path[1] = new Vector3(finalPosition.x, finalPosition.y, 0);
			transform.DOLocalPath(path, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D, 100)
				.SetEase(Ease.InCubic).OnComplete( ()=> 
				{
					if(this._itemId >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
					{
						GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().BeforeDestroy(gameObject);
					}
					else if (this._itemId >= ItemConfiguration.ITEM_MIN_HERO_ID && this._itemId <= ItemConfiguration.ITEM_MAX_HERO_ID)
						GameManager.instance.GUI.AnimateHeroReputation (this._itemId - ItemConfiguration.ITEM_MIN_HERO_ID + 1);
					Destroy(gameObject);
				});
		}
		else if(this._itemId == ItemConfiguration.ITEM_DIAMONDS)
		{
			Transform crystalCounter = GameManager.instance.GUI.transform.Find("NormalMode/CrystalsCounter/Image");
			Vector2 finalPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(crystalCounter.parent, crystalCounter.localPosition, GameManager.instance.GUI.gameObject);
			Vector3[] path = new Vector3[2];
			path[0] = new Vector3(transform.localPosition.x - 50, transform.localPosition.y + 100, 0);
			path[1] = new Vector3(finalPosition.x, finalPosition.y, 0);
			transform.DOLocalPath(path, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D, 100)
				.SetEase(Ease.InCubic).OnComplete( ()=> 
				{
					if(this._itemId >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
					{
						GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().BeforeDestroy(gameObject);
					}
					else if (this._itemId >= ItemConfiguration.ITEM_MIN_HERO_ID && this._itemId <= ItemConfiguration.ITEM_MAX_HERO_ID)
						GameManager.instance.GUI.AnimateHeroReputation (this._itemId - ItemConfiguration.ITEM_MIN_HERO_ID + 1);
					Destroy(gameObject);
				});
		}
		else if(this._itemId >= ItemConfiguration.ITEM_MIN_HERO_ID && this._itemId <= ItemConfiguration.ITEM_MAX_HERO_ID)
		{
			// Hero icons aim at the diary button, so they use its transform directly instead of a
			// path lookup.
			Transform bookButton = GameManager.instance.GUI.DiaryButton.transform;
			Vector2 finalPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(bookButton.parent, bookButton.localPosition, GameManager.instance.GUI.gameObject);
			Vector3[] path = new Vector3[2];
			path[0] = new Vector3(transform.localPosition.x - 50, transform.localPosition.y - 100, 0);
			path[1] = new Vector3(finalPosition.x, finalPosition.y, 0);
			transform.DOLocalPath(path, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D, 100)
				.SetEase(Ease.InCubic).OnComplete( ()=> 
				{
					if(this._itemId >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
					{
						GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().BeforeDestroy(gameObject);
					}
					else if (this._itemId >= ItemConfiguration.ITEM_MIN_HERO_ID && this._itemId <= ItemConfiguration.ITEM_MAX_HERO_ID)
						GameManager.instance.GUI.AnimateHeroReputation (this._itemId - ItemConfiguration.ITEM_MIN_HERO_ID + 1);
					Destroy(gameObject);
				});
		}
		else
		{
			// Fallback for any id not matched above.
			Transform serviceButtons = GameManager.instance.GUI.transform.Find("ServiceButtons");
			Vector2 finalPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(serviceButtons.parent, serviceButtons.localPosition, GameManager.instance.GUI.gameObject);
			Vector3[] path = new Vector3[2];
			path[0] = new Vector3(transform.localPosition.x + 50, transform.localPosition.y + 100, 0);
			path[1] = new Vector3(finalPosition.x, finalPosition.y, 0);
			transform.DOLocalPath(path, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D, 100)
				.SetEase(Ease.InCubic).OnComplete( ()=> 
				{
					if(this._itemId >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
					{
						GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().BeforeDestroy(gameObject);
					}
					else if (this._itemId >= ItemConfiguration.ITEM_MIN_HERO_ID && this._itemId <= ItemConfiguration.ITEM_MAX_HERO_ID)
						GameManager.instance.GUI.AnimateHeroReputation (this._itemId - ItemConfiguration.ITEM_MIN_HERO_ID + 1);
					Destroy(gameObject);
				});
		}
	}
}
