using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The other side of FlyingIcon: what a payment took, shown as "-count" icons that rise from the payer
// and vanish. Every entry must be an ItemWithCount.
public class DecreasingIcon : MonoBehaviour
{
	const float ANIMATION_TIME = 1f;
	const float RISE = 100f;
	const float SPACING = 40f;

	public static void AnimateIcons<T>(List<T> items, Transform initiatorTransform)
	{
		Vector2 start = Helpers.ConvertLocalGUIPointInObjectToOtherObject(initiatorTransform.parent, initiatorTransform.localPosition, GameManager.instance.GUI.gameObject);
		for (int i = 0; i < items.Count; i++)
		{
			ItemWithCount item = items[i] as ItemWithCount;
			GameObject icon = Instantiate(Resources.Load("DecreasingIcon")) as GameObject;
			icon.transform.SetParent(GameManager.instance.GUI.transform, false);
			icon.transform.localPosition = start + new Vector2(0, i * SPACING);
			icon.transform.Find("Text").GetComponent<Text>().text = "-" + item.item_count;
			icon.GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(item.item_id).iconName];
			icon.transform.DOLocalMove(icon.transform.localPosition + new Vector3(0, RISE), ANIMATION_TIME).OnComplete(() => Destroy(icon));
		}
	}
}
